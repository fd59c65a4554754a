using UnityEngine;
using System.Collections.Generic;
using LitJson;

namespace ANovel
{
	/// <summary>
	/// 中身をobjectとして保持できるDictionaryのサブクラスです。
	/// ストア型から型を指定して値を取得できる機能が付いています。
	/// </summary>
	public class StoreData : Dictionary<string, object>
	{
		public StoreData()
		{
		}
		
		/// <summary>
		/// The get int.
		/// </summary>
		/// <returns>
		/// The int.
		/// </returns>
		/// <param name='key'>
		/// Key.
		/// </param>
		public int getInt(string key){return (int)this[key];}
		
		/// <summary>
		/// The get float.
		/// </summary>
		/// <returns>
		/// The float.
		/// </returns>
		/// <param name='key'>
		/// Key.
		/// </param>
		public float getFloat(string key){return (float)(double)this[key];}
		
		/// <summary>
		/// The get bool.
		/// </summary>
		/// <returns>
		/// The bool.
		/// </returns>
		/// <param name='key'>
		/// Key.
		/// </param>
		public bool getBool(string key){return (bool)this[key];}
		
		/// <summary>
		/// The get string.
		/// </summary>
		/// <returns>
		/// The string.
		/// </returns>
		/// <param name='key'>
		/// Key.
		/// </param>
		public string getString(string key){return (string)this[key];}
		
		/// <summary>
		/// Tos the string.
		/// </summary>
		/// <returns>
		/// The string.
		/// </returns>
		public override string ToString()
		{
			return JsonMapper.ToJson(this);
		}
	}
}
