/*
 * Evaluates script expressions and offers helpers for colors, hex strings, JSON, reflection and
 * textures. Calculator scans a string into tagged tokens ("NUM:", "VAR:", "MET:", "OPE:"),
 * evaluating bracketed groups and '&'-prefixed names as it goes. getValueCal then evaluates the
 * token list by splitting it, level by level, at the lowest-precedence operator. Assignments write
 * the static variables dictionary that getVariable reads, and "MET:" tokens are invoked by
 * reflection on the nested Math class.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using System;
using System.Text;
using System.IO;
using System.Globalization;
using System.Security.Cryptography;

namespace ANovel
{
	public static class ANUtility
	{
		public static Texture2D nullTex;
		/// <summary>
		/// COMMA stands for the decimal point '.' and ENTITY for '&amp;'; getCharType checks digits
		/// first with char.IsNumber and maps every character not listed, letters, '_' and ','
		/// included, to CHAR.
		/// </summary>
		public enum CHARTYPE{NUBMBER, OPERATOR, CHAR, COMMA, ENTITY, OPEN, CLOSE}
		public static CHARTYPE getCharType(char c)
		{
			if(char.IsNumber(c))return CHARTYPE.NUBMBER;
			else if(c == '+' || c == '-' || c == '*' || c == '/' || c == '|' || c == '=' || c == '!' || c == '<' || c == '>' || c == '%' || c == '\\')return CHARTYPE.OPERATOR;
			else if(c == '(')return CHARTYPE.OPEN;
			else if(c == ')')return CHARTYPE.CLOSE;
			else if(c == '.')return CHARTYPE.COMMA;
			else if(c == '&')return CHARTYPE.ENTITY;
			return CHARTYPE.CHAR;
		}
		//変数
		public static Dictionary<string,float> variables = new Dictionary<string,float>();
		//Math.max(1,2)のようにANUtility.Mathのメソッドを呼ぶ
		public static float getMethodValue(string data)
		{
			int open = data.IndexOf("(");
			// The method name is the text between the last '.' before the first '(' and that '(';
			// with no '.', LastIndexOf gives -1 and the name starts at 0, so "Math.max(1,2)" and
			// "max(1,2)" both call max and return 2, while empty argument pieces are skipped so
			// "Math.random()" invokes with none.
			string name = data.Substring(data.LastIndexOf(".", open) + 1, open - data.LastIndexOf(".", open) - 1);
			List<object> args = new List<object>();
			foreach(string arg in data.Substring(open + 1, data.LastIndexOf(")") - open - 1).Split(','))
			{
				if(arg != string.Empty)args.Add(Calculator(arg, true));
			}
			return (float)typeof(Math).GetMethod(name).Invoke(null, args.ToArray());
		}
		public static void setVariable(string data, float value)
		{
			variables[data] = value;
		}
		public static float getVariable(string data)
		{
			bool resultBool;
			// The words true and false, in any case, read as 1 and 0 before the dictionary is
			// checked; names never assigned read as 0.
			if(bool.TryParse(data, out resultBool))
			{
				
				if(resultBool)return 1;
				else return 0;
			}
			float value;
			if(variables.TryGetValue(data, out value))return value;
			return 0;
		}
		/// <summary>
		/// Spaces are removed first, then each token is stored with a four-character tag that
		/// getValueCal strips. Example: "1+2*3" becomes NUM:1, OPE:+, NUM:2, OPE:*, NUM:3 and
		/// evaluates to 7. With entity false, any letter throws FormatException, which TAGData's
		/// setters catch.
		/// </summary>
		public static float Calculator(string data, bool entity=false)
		{
			data = data.Replace(" ", string.Empty);
			List<string> datas = new List<string>();
			string tstr = string.Empty;
			for(int i=0; i<data.Length;)
			{
				char c = data[i];
				switch(getCharType(c))
				{
				// Letters start a name only in entity mode, which is set by the argument or by a
				// preceding '&'. The name runs until '(', an operator, '&' or the end of the
				// string. The character that stops it is left unread for the outer loop to
				// tokenize.
				case CHARTYPE.CHAR:
					if(entity)
					{
						tstr += c;
						i++;
						for(;i<data.Length;i++)
						{
							c = data[i];
							CHARTYPE ct2 = getCharType(c);
							if(ct2 == CHARTYPE.OPEN)
							{
								// A call token takes everything up to the first ')' after '(' and
								// becomes "MET:" for getMethodValue. Other names become "VAR:"
								// tokens, which getValueCal looks up or assigns.
								int temp = data.IndexOf(")",i);
								tstr += data.Substring(i, temp-i+1);
								i = temp+1;
								datas.Add("MET:" + tstr);
								tstr = string.Empty;
								break;
							}
							else if(ct2 == CHARTYPE.OPERATOR)
							{
								datas.Add("VAR:" + tstr);
								tstr = string.Empty;
								break;
							}
							else if(ct2 == CHARTYPE.ENTITY)
							{
								datas.Add("VAR:" + tstr);
								tstr = string.Empty;
								break;
							}
							tstr += c;
						}
						if(tstr != string.Empty)datas.Add("VAR:" + tstr);
						tstr = string.Empty;
					}
					else
					{
						throw new FormatException();
					}
					break;
				// A number may hold one '.', and a '.' must be followed by a digit unless the
				// string ends there: "1.5" is one token, while "1.2.3" and "3.+1" throw
				// FormatException.
				case CHARTYPE.NUBMBER:
					tstr += c;
					bool comma = false;
					bool ccomma = false;
					i++;
					for(;i<data.Length;i++)
					{
						c = data[i];
						CHARTYPE ct2 = getCharType(c);
						if(ct2 == CHARTYPE.NUBMBER)
						{
							ccomma = false;
							tstr += c;
						}
						else if(ct2 == CHARTYPE.COMMA)
						{
							if(comma)
							{
								throw new FormatException();
							}
							ccomma = true;
							comma = true;
							tstr += c;
						}
						else
						{
							if(ccomma)
							{
								throw new FormatException();
							}
							break;
						}
					}
					datas.Add("NUM:" + tstr);
					tstr = string.Empty;
					break;
				// Brackets are matched by depth, their inside is evaluated recursively and the
				// result is put in as a number, so "(1+2)*3" yields NUM:3, OPE:*, NUM:3, which is
				// 9. The extra increment afterwards skips the closing ')'.
				case CHARTYPE.OPEN:
					int bra = 1;
					i++;
					for(; i<data.Length; i++)
					{
						c = data[i];
						CHARTYPE ct2 = getCharType(c);
						if(ct2 == CHARTYPE.CLOSE)
						{
							bra--;
							if(bra == 0)break;
						}
						else if(ct2 == CHARTYPE.OPEN)
						{
							bra++;
						}
						tstr += c;
					}
					datas.Add("NUM:" + Calculator(tstr, entity).ToString(CultureInfo.InvariantCulture));
					i++;
					tstr = string.Empty;
					break;
				// Consecutive operator characters merge into one token such as "<=", "==", "!=" or
				// "||". A '-' after an operator starts its own token as a sign: "2*-3" gives
				// OPE:*, OPE:-, NUM:3.
				case CHARTYPE.OPERATOR:
					tstr = string.Empty + c;
					i++;
					for(; i<data.Length;i++)
					{
						c = data[i];
						CHARTYPE ct2 = getCharType(c);
						//演算子の後の-は符号
						if(ct2 != CHARTYPE.OPERATOR || c == '-')
						{
							break;
						}
						tstr += c;
					}
					datas.Add("OPE:" + tstr);
					tstr = string.Empty;
					break;
				// '&' turns on entity mode. "&&" becomes the logical-and token and leaves the mode
				// on, and "&(...)" evaluates the group with names allowed. "&name" collects up to
				// the next operator and evaluates it at once, so the variable or call is replaced
				// by its number.
				case CHARTYPE.ENTITY:
					entity = true;
					i++;
					c = data[i];
					CHARTYPE ct = getCharType(c);
					if(ct == CHARTYPE.ENTITY)
					{
						datas.Add("OPE:&&");
						i++;
					}
					else if(ct==CHARTYPE.OPEN)
					{
						int bra2 = 1;
						i++;
						for(; i<data.Length; i++)
						{
							c = data[i];
							CHARTYPE ct2 = getCharType(c);
							if(ct2 == CHARTYPE.CLOSE)
							{
								bra2--;
								if(bra2 == 0)break;
							}
							else if(ct2 == CHARTYPE.OPEN)
							{
								bra2++;
							}
							tstr += c;
						}
						datas.Add("NUM:" + Calculator(tstr, true).ToString(CultureInfo.InvariantCulture));
						i++;
						entity = false;
					}
					else if(ct==CHARTYPE.CHAR)
					{
						for(;i<data.Length;i++)
						{
							c = data[i];
							CHARTYPE ct2 = getCharType(c);
							if(ct2 == CHARTYPE.OPERATOR)
							{
								datas.Add("NUM:" + Calculator(tstr, true).ToString(CultureInfo.InvariantCulture));
								break;
							}
							tstr += c;
						}
						if(data.Length == i)
						{
							datas.Add("NUM:" + Calculator(tstr, true).ToString(CultureInfo.InvariantCulture));
						}
						entity = false;
					}
					tstr = string.Empty;
					break;
				case CHARTYPE.CLOSE:
					throw new FormatException();
				}
			}
			return getValueCal(datas, 0, datas.Count-1);
		}
		/// <summary>
		/// Evaluates the inclusive token range [min, max] by splitting at operators, trying levels
		/// from lowest precedence: ||, &amp;&amp;, ==/!=, relational, assignment, +/-, then * / \
		/// %, then prefix !. An empty range (min &gt; max) gives 0. Logical levels count a side as
		/// true only when it is exactly 1, so "2||0" gives 0.
		/// </summary>
		public static float getValueCal(List<string> data, int min, int max)
		{
			string temp = string.Empty;
			foreach(string t in data)
			{
				// The gate string joins every token of the whole list, not only the current range.
				// A gate can therefore pass while the scan of [min, max) finds no operator, and
				// control falls through to the next level.
				temp += t.Substring(4) + " ";
			}
			if(temp.Contains("||"))
			{
				for(int i=min; i<max; i++)
				{
					if(data[i].Substring(0,3) == "OPE" && data[i].Substring(4) == "||")
					{
						bool left = getValueCal(data, min, i-1)==1;
						bool right = getValueCal(data, i+1, max)==1;
						if(left || right)return 1;
						return 0;
					}
				}
			}
			if(temp.Contains("&&"))
			{
				for(int i=min; i<max; i++)
				{
					if(data[i].Substring(0,3) == "OPE" && data[i].Substring(4) == "&&")
					{
						bool left = getValueCal(data, min, i-1)==1;
						bool right = getValueCal(data, i+1, max)==1;
						if(left && right)return 1;
						return 0;
					}
				}
			}
			if(temp.Contains("==") || temp.Contains("!="))
			{
				for(int i=min; i<max; i++)
				{
					if(data[i].Substring(0,3) == "OPE")
					{
						string op = data[i].Substring(4);
						if(op == "==")
						{
							float left = getValueCal(data, min, i-1);
							float right = getValueCal(data, i+1, max);
							if(left == right)
								return 1;
							return 0;
						}
						else if(op == "!=")
						{
							float left = getValueCal(data, min, i-1);
							float right = getValueCal(data, i+1, max);
							if(left != right)
								return 1;
							return 0;
						}
					}
				}
			}
			if(temp.Contains("<") || temp.Contains(">"))
			{
				for(int i=min; i<max; i++)
				{
					if(data[i].Substring(0,3) == "OPE")
					{
						string op = data[i].Substring(4);
						if(op == "<" || op == "<=" || op == ">" || op == ">=")
						{
							float left = getValueCal(data, min, i-1);
							float right = getValueCal(data, i+1, max);
							bool result = false;
							switch(op)
							{
							case "<":
								result = left < right;
								break;
							case "<=":
								result = left <= right;
								break;
							case ">":
								result = left > right;
								break;
							case ">=":
								result = left >= right;
								break;
							}
							if(result)return 1;
							return 0;
						}
					}
				}
			}
			if(temp.Contains("="))
			{
				for(int i=min; i<max; i++)
				{
					if(data[i].Substring(0,3) == "OPE")
					{
						string op = string.Empty + data[i][4];
						// Assignment needs a "VAR:" token directly before the '=' token; the right
						// side is evaluated, stored with setVariable and returned. In entity mode
						// "a=2+3" sets a to 5 and yields 5.
						if("=" == op && data[i-1].Substring(0,3) == "VAR")
						{
							string varName = data[i-1].Substring(4);
							float value = getValueCal(data, i+1, max);
							setVariable(varName, value);
							return value;
						}
					}
				}
			}
			// Splitting at the rightmost '+' or '-' makes these operators left-associative:
			// "8-2-1" is (8-2)-1 = 5. A '-' that follows another operator is skipped, but one at
			// the start of the range has an empty left side worth 0, so "2*-3" becomes 2 * (0-3) =
			// -6.
			for(int i=max-1; i>=min; i--)
			{
				if(data[i].Substring(0,3) == "OPE")
				{
					string op = string.Empty + data[i][4];
					if("+-".Contains(op) && (i == min || data[i-1].Substring(0,3) != "OPE"))
					{
						float left = getValueCal(data, min, i - 1);
						float right = getValueCal(data, i + 1, max);
						switch(op)
						{
						case "+":
							return left + right;
						case "-":
							return left - right;
						}
					}
				}
			}
			for(int i=max-1; i>=min; i--)
			{
				if(data[i].Substring(0,3) == "OPE")
				{
					string op = string.Empty + data[i][4];
					if("*/\\%".Contains(op))
					{
						float left = getValueCal(data, min, i - 1);
						float right = getValueCal(data, i + 1, max);
						switch(op)
						{
						case "*":
							return left * right;
						case "/":
							return left / right;
						case "%":
							return left % right;
						case "\\":
							// '\' is integer division, truncated toward zero by the int cast, so
							// 7\2 gives 3; '%' keeps the float remainder, so 7.5%2 gives 1.5.
							return (int)(left / right);
						}
					}
				}
			}
			for(int i=min; i<max; i++)
			{
				if(data[i].Substring(0,3) == "OPE")
				{
					string op = data[i].Substring(4);
					// Only a token that is exactly "!" negates. It yields 1 when the rest of the
					// range is not exactly 1, so "!0" and "!2" both give 1.
					if(op == "!")
					{
						bool result = getValueCal(data, i+1, max)!=1;
						if(result)return 1;
						return 0;
					}
				}
			}
			// A single token is a leaf: numbers parse with InvariantCulture, names go to
			// getVariable and calls go to getMethodValue.
			if(min == max)
			{
				string val = data[min].Substring(4);
				switch(data[min].Substring(0,3))
				{
				case "NUM":
					return float.Parse(val, CultureInfo.InvariantCulture);
				case "VAR":
					return getVariable(val);
				case "MET":
					return getMethodValue(val);
				}
			}
			return 0;
		}
		
		/// <summary>
		/// UnityEngineのMathをラップしたクラスです ()(){}.<
		/// </summary>
		public static class Math
		{
			public static float abs(float f){return Mathf.Abs(f);}
			public static float acos(float f){return Mathf.Acos(f);}
			public static float asin(float f){return Mathf.Asin(f);}
			public static float atan(float f){return Mathf.Atan(f);}
			public static float atan2(float y, float x){return Mathf.Atan2(y,x);}
			public static float ceil(float f){return Mathf.Ceil(f);}
			public static float floor(float f){return Mathf.Floor(f);}
			public static float exp(float power){return Mathf.Exp(power);}
			public static float log(float f, float p){return Mathf.Log(f, p);}
			public static float max(float a, float b){return Mathf.Max(a, b);}
			public static float min(float a, float b){return Mathf.Min(a, b);}
			public static float random(){return UnityEngine.Random.value;}
			public static float pow(float f, float p){return Mathf.Pow(f, p);}
			public static float round(float f){return Mathf.Round(f);}
			public static float sin(float f){return Mathf.Sin(f);}
			public static float cos(float f){return Mathf.Cos(f);}
			public static float tan(float f){return Mathf.Tan(f);}
			public static float sqrt(float f){return Mathf.Sqrt(f);}
			public static float E{get{return Mathf.Exp(1);}}
			public static float LN10{get{return Mathf.Log(10);}}
			public static float LN2{get{return Mathf.Log(2);}}
			public static float LOG10E{get{return Mathf.Log10(E);}}
			public static float LOG2E{get{return Mathf.Log(E, 2);}}
			public static float PI{get{return Mathf.PI;}}
			public static float SQRT1_2{get{return Mathf.Sqrt(.5f);}}
			public static float SQRT2{get{return Mathf.Sqrt(2);}}
		}
		
		/// <summary>
		/// UnityEngineのColorをHex値で取得する。
		/// </summary>
		/// <returns>
		/// The hex color.
		/// </returns>
		/// <param name='color'>
		/// Color.
		/// </param>
		public static string getHexColor(Color color)
		{
			// Each channel is scaled to 0-255, truncated and padded to two uppercase hex digits,
			// and alpha is dropped. Example: Color(1, 0.5, 0) gives 255, 127, 0 and "0xFF7F00".
			string r,g,b;
			r = intToHex((int)(color.r*255));
			g = intToHex((int)(color.g*255));
			b = intToHex((int)(color.b*255));
			if(r.Length<2)r = "0" + r;
			if(g.Length<2)g = "0" + g;
			if(b.Length<2)b = "0" + b;
			
			return "0x" + r + g + b;
		}
		
		/// <summary>
		/// "0xHHHHHH"のような16進数カラーコードの文字形からUnityCoreColorに変換する。
		/// </summary>
		/// <returns>
		/// The color.
		/// </returns>
		/// <param name='color'>
		/// Color.
		/// </param>
		public static Color getColor(string color)
		{
			Color ret = Color.white;
			if(color != null && color != string.Empty && color.IndexOf("0x") != -1 && color.Length == 8)
			{
				ret = new Color(stringToHex(color.Substring(2, 2))/255.0f,
				                stringToHex(color.Substring(4, 2))/255.0f,
				                stringToHex(color.Substring(6, 2))/255.0f);
			}
			else if(color != null && color != string.Empty && color.IndexOf("0x") != -1 && color.Length == 10)
			{
				float alpha =  stringToHex(color.Substring(2, 2))/255.0f;
				// The ten-character "0xAARRGGBB" form is blended over white by its alpha, with
				// each channel becoming 1 - (1 - c) * a. So "0x80FF0000", where a ≈ 0.502, gives
				// the opaque color (1, 0.498, 0.498).
				float r = (1.0f - stringToHex(color.Substring(4, 2))/255.0f) * alpha;
				float g = (1.0f - stringToHex(color.Substring(6, 2))/255.0f) * alpha;
				float b = (1.0f - stringToHex(color.Substring(8, 2))/255.0f) * alpha;
				ret = new Color(1-r, 1-g, 1-b);
			}
			else
			{
				// Any other string, null and empty included, is matched against fixed color names;
				// unknown names fall back to white.
				switch(color)
				{
				case "black":
					ret = Color.black;
					break;
				case "blue":
					ret = Color.blue;
					break;
				case "clear":
					ret = Color.clear;
					break;
				case "cyan":
					ret = Color.cyan;
					break;
				case "gray":
					ret = Color.gray;
					break;
				case "green":
					ret = Color.green;
					break;
				case "grey":
					ret = Color.grey;
					break;
				case "magenta":
					ret = Color.magenta;
					break;
				case "red":
					ret = Color.red;
					break;
				case "white":
					ret = Color.white;
					break;
				case "yellow":
					ret = Color.yellow;
					break;
				default:
					ret = Color.white;
					break;
				}
			}
			return ret;
		}
		
		/// <summary>
		/// RFC4627に沿ったJSON文字列を文字列リストに変換する.
		/// </summary>
		/// <returns>
		/// The value in the list.
		/// </returns>
		/// <param name='json'>
		/// String
		/// </param>
		public static List<string> getJsonList(string json)
		{
			return JsonMapper.ToObject<List<string>>(json);
		}

		public static TAGData getJsonTAGData(string json)
		{
			return JsonMapper.ToObject<TAGData>(json);
		}

		public static StoreData getJsonStoreData(string json)
		{
			return JsonMapper.ToObject<StoreData>(json);
		}
		
		/// <summary>
		/// 末尾のヌル文字を除いた文字列を取得
		/// </summary>
		public static string getFixText(byte[] bytes)
		{
			
			StreamReader reader = new StreamReader(new MemoryStream(bytes), new UTF8Encoding(false));
			string str = reader.ReadToEnd();
			int i;
			// Scans back past trailing '\0' characters, such as zero padding left by decryption; a
			// string of nothing but nulls becomes empty.
			for(i=str.Length-1; i>=0 && str[i]==(char)0; i--){}
			return str.Substring(0, i+1);
		}
		
		/// <summary>
		/// Both this and getProperty look up a public field, not a property, by name through
		/// reflection.
		/// </summary>
		public static void setProperty(object layer, string propName, object value)
		{
			layer.GetType().GetField(propName).SetValue(layer, value);
		}
		
		public static object getProperty(object layer, string propName)
		{
			return layer.GetType().GetField(propName).GetValue(layer);
		}

		/// <summary>
		/// A null texture is replaced by one shared 2x2 fully transparent white texture, made on
		/// first use, so callers always get something to draw.
		/// </summary>
		public static Texture2D texPaser(Texture2D tex)
		{
			if(tex==null)
			{
				if(nullTex == null)
				{
					nullTex = new Texture2D(2,2);
					for(int x=0;x<nullTex.width;x++)
					{
						for(int y=0;y<nullTex.height;y++)
						{
							nullTex.SetPixel(x,y,new Color(1,1,1,0));
						}
					}
					nullTex.Apply();
				}
				return nullTex;
			}
			return tex;
		}

		public static bool texNull(Texture2D tex)
		{
			if(tex!=null)
			{
				if(nullTex == null)
				{
					nullTex = new Texture2D(2,2);
					for(int x=0;x<nullTex.width;x++)
					{
						for(int y=0;y<nullTex.height;y++)
						{
							nullTex.SetPixel(x,y,new Color(1,1,1,0));
						}
					}
					nullTex.Apply();
				}
				// Returns true for null or for the shared placeholder; the placeholder is made
				// here too, so the comparison is against the same instance texPaser hands out.
				return nullTex.Equals(tex);
			}
			return true;
		}
		
		/// <summary>
		/// 追行禁止時の初めの文字
		/// </summary>
		/// <returns>行頭禁約束の文字列</returns>
		public static string wwFollowing
		{
			get
			{
				return wwFollowingWeak + "%),:;]}｡｣ﾞﾟ。，、．：；゛゜ヽヾゝゞ々’”）〕］｝〉》」』】°′″℃￠％‰";
			}
		}
		/// <summary>
		/// ない方がマシな追行禁止文字列
		/// </summary>
		public static string wwFollowingWeak
		{
			get
			{
				return "!.?､･ｧｨｩｪｫｬｭｮｯｰ・？！ーぁぃぅぇぉっゃゅょゎァィゥェォッャュョヮヵヶ";
			}
		}
		/// <summary>
		/// 行末禁則の文字
		/// </summary>
		public static string wwLeading
		{
			get{
				return "\\$([{｢‘“（〔［｛〈《「『【￥＄￡";
			}
		}
		
		/// <summary>
		/// 16進数文字列を整数へ.
		/// </summary>
		/// <returns>
		/// Int.
		/// </returns>
		/// <param name='num'>
		/// Hexadecimal String.
		/// </param>
		public static int stringToHex(string num)
		{
			int ret = 0;
			for(int i=0; i<num.Length; i++)
			{
				// Digits are read from the last character, with position i weighted 16^i, and
				// characters that are not hex digits count as 0. Example: "7F" gives 15 + 7*16 =
				// 127.
				string t = num[num.Length-1-i]+string.Empty;
				int keta = 0;
				if(!int.TryParse(t, out keta))
				{
					switch(t)
					{
					case "A":
					case "a":
						keta = 10;
						break;
					case "B":
					case "b":
						keta = 11;
						break;
					case "C":
					case "c":
						keta = 12;
						break;
					case "D":
					case "d":
						keta = 13;
						break;
					case "E":
					case "e":
						keta = 14;
						break;
					case "F":
					case "f":
						keta = 15;
						break;
					default:
						keta = 0;
						break;
					}
				}
				
				if(i == 0)ret += keta;
				else ret += (int)Mathf.Pow(16, i)*keta;
			}
			return ret;
		}
		
		/// <summary>
		/// 整数を16進数文字列へ
		/// </summary>
		/// <returns>
		/// Hex string.
		/// </returns>
		/// <param name='num'>
		/// Int.
		/// </param>
		public static string intToHex(int num)
		{
			string ret = string.Empty;
			string[] hex = {"A", "B", "C", "D", "E", "F"};
			while(num!=0)
			{
				// Each step puts the remainder modulo 16 in front, so 127 yields "F" then "7",
				// giving "7F"; zero produces no digits and becomes "0" below.
				int n = num%16;
				num /= 16;
				if(n<10)
				{
					ret = n + ret;
				}
				else
				{
					ret = hex[n-10] + ret;
				}
			}
			
			if(ret == string.Empty)ret = "0";
			return ret;
		}
	}
}
