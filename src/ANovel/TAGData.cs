/*
 * Holds a tag's attributes as strings and converts them on request. Each typed setter tries a
 * plain parse first, then evaluates the text with ANUtility.Calculator, and a FormatException
 * counts as failure. The ref variants leave the caller's variable untouched when the key is
 * missing or cannot be parsed. The out variants assign the given default instead, which is 0 or
 * false when omitted.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;
using LitJson;

namespace ANovel
{
	/// <summary>
	/// 中身をstringとして保持できるDictionaryのサブクラスです。
	/// ストア型から型を指定して値を取得できる機能が付いています。
	/// </summary>
	public class TAGData : Dictionary<string, string>
	{
		public TAGData()
		{
			
		}
		
		public bool setInt(string key, ref int value)
		{
			if(ContainsKey(key))
			{
				int res;
				if(int.TryParse(this[key], out res))
				{
					value = res;
					return true;
				}
				try
				{
					// The cast truncates the result toward zero, so "7/2" gives 3. Names are not
					// allowed here because entity mode is off, so they throw and the setter
					// returns false.
					res = (int)ANUtility.Calculator(this[key]);
					value = res;
					return true;
				}
				catch(System.FormatException e)
				{
					return false;
				}
			}
			return false;
		}
		
		public bool setIntValue(string key, out int value)
		{
			return setIntValue(key, out value, 0);
		}
		
		public bool setIntValue(string key, out int value, int init)
		{
			if(ContainsKey(key))
			{
				int res;
				if(int.TryParse(this[key], out res))
				{
					value = res;
					return true;
				}
				try
				{
					res = (int)ANUtility.Calculator(this[key]);
					value = res;
					return true;
				}
				catch(System.FormatException e)
				{
				}
			}
			value = init;
			return false;
		}


		public bool setFloat(string key, ref float value)
		{
			if(ContainsKey(key))
			{
				float res;
				// Invariant culture with thousands separators allowed, so "1,000.5" parses as
				// 1000.5 whatever the device locale.
				if(float.TryParse(this[key], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out res))
				{
					value = res;
					return true;
				}
				try
				{
					res = ANUtility.Calculator(this[key]);
					value = res;
					return true;
				}
				catch(System.FormatException e)
				{
					return false;
				}
			}
			return false;
		}
		
		public bool setFloatValue(string key, out float value)
		{
			return setFloatValue(key, out value, 0);
		}
		
		public bool setFloatValue(string key, out float value, float init)
		{
			if(ContainsKey(key))
			{
				float res;
				if(float.TryParse(this[key], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out res))
				{
					value = res;
					return true;
				}
				try
				{
					res = ANUtility.Calculator(this[key]);
					value = res;
					return true;
				}
				catch(System.FormatException e)
				{
				}
			}
			value = init;
			return false;
		}

		
		public bool setBool(string key, ref bool value)
		{
			if(ContainsKey(key))
			{
				bool res;
				if(bool.TryParse(this[key], out res))
				{
					value = res;
					return true;
				}
				try
				{
					// Names are allowed here, and the result counts as true only when it equals
					// exactly 1, so "a==b" works but "2" reads as false.
					res = ANUtility.Calculator(this[key], true)==1.0?true:false;
					value = res;
					return true;
				}
				catch(System.FormatException e)
				{
					return false;
				}
			}
			return false;
		}
		
		public bool setBoolValue(string key, out bool value)
		{
			return setBoolValue(key, out value, false);
		}
		
		public bool setBoolValue(string key, out bool value, bool init)
		{
			if(ContainsKey(key))
			{
				bool res;
				if(bool.TryParse(this[key], out res))
				{
					value = res;
					return true;
				}
				try
				{
					res = ANUtility.Calculator(this[key], true)==1.0?true:false;
					value = res;
					return true;
				}
				catch(System.FormatException e)
				{
				}
			}
			value = init;
			return false;
		}
		
		/// <summary>
		/// Copies the raw text with no parsing or evaluation.
		/// </summary>
		public bool setString(string key, ref string value)
		{
			if(ContainsKey(key))
			{
				value = this[key];
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Serializes the attributes as a JSON object through LitJson.
		/// </summary>
		public override string ToString()
		{
			return JsonMapper.ToJson(this);
		}
	}
}
