/*
 * Turns action tag parameters into an ActionSequense for one layer. A tag can name a definition in
 * the environment's actions table, which is one object or an array of steps; strings in the array
 * name further definitions. A tag can also name a static method of ActionMethod. The parser copies
 * the parameters into dictionaries, then hands each one to addActions or invokes the matching
 * module. Each module rewrites tag keys such as x, zoom or vibration into value, cycle, offset or
 * accel, then attaches MoveAction, SinAction, RandomAction and similar types to named layer
 * properties.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using LitJson;
namespace ANovel.EX
{
	/// <summary>
	/// Modules share one three-parameter signature, which creatAction's reflection lookup requires.
	/// They edit elm in place before each addAction call.
	/// </summary>
	public static class ActionMethod{
		public static void
		LayerNormalZoomModule(EXLayer target,ActionSequense info,Dictionary<string,object> elm)
		{
			// When present, zoom becomes the one value used for both zoomx and zoomy.
			if(elm.ContainsKey("zoom"))
			{
				elm["value"] = elm["zoom"];
			}
			info.addAction(target,"zoomx",typeof(MoveAction),elm);
			info.addAction(target,"zoomy",typeof(MoveAction),elm);
		}

		public static void LayerToRotateModule(EXLayer target,ActionSequense info,Dictionary<string,object> elm)
		{
			// rotate takes precedence over angle, and either is turned into an invariant-culture
			// string.
			if(elm.ContainsKey("rotate"))
			{
				elm["value"] = Convert.ToString(elm["rotate"], CultureInfo.InvariantCulture);
			}
			else if(elm.ContainsKey("angle"))
			{
				elm["value"] = Convert.ToString(elm["angle"], CultureInfo.InvariantCulture);
			}
			info.addAction(target,"rotate",typeof(MoveAction),elm);
		}
		
		public static void LayerFadeToModeModule(EXLayer target,ActionSequense info,Dictionary<string,object> elm)
		{
			// opacity must be present; a missing key throws KeyNotFoundException.
			elm["value"] = elm["opacity"];
			info.addAction(target,"opacity",typeof(MoveAction),elm);
		}
		public static void LayerMoveModule(EXLayer target,ActionSequense info,Dictionary<string,object> elm)
		{
			LayerMoveModule(target,info,elm,"0");
		}
		public static void LayerMoveModule(EXLayer target,ActionSequense info,Dictionary<string,object> elm,string accel)
		{
			// The same elm serves both axes, with value reassigned before each addAction. A
			// missing x or y gives the string "@" for that axis, and accel always overwrites any
			// accel from the tag.
			elm["accel"] = accel;
			if(elm.ContainsKey("x"))
			{
				elm["value"] = elm["x"];
			}
			else
			{
				elm["value"] = "@";
			}
			info.addAction(target,"left",typeof(MoveAction),elm);
			if(elm.ContainsKey("y"))
			{
				elm["value"] = elm["y"];
			}
			else
			{
				elm["value"] = "@";
			}
			info.addAction(target,"top",typeof(MoveAction),elm);
		}
		/// <summary>
		/// The normal, accel and decel variants differ only in the accel string: "0", "1" and "-1".
		/// </summary>
		public static void LayerNormalMoveModule(EXLayer target,ActionSequense info,Dictionary<string,object> elm)
		{
			LayerMoveModule(target,info,elm,"0");
		}
		public static void LayerAccelMoveModule(EXLayer target,ActionSequense info,Dictionary<string,object> elm)
		{
			LayerMoveModule(target,info,elm,"1");
		}
		public static void LayerDecelMoveModule(EXLayer target,ActionSequense info,Dictionary<string,object> elm)
		{
			LayerMoveModule(target,info,elm,"-1");
		}
		
		
		public static void LayerParabolaMoveModule(EXLayer target,ActionSequense info,Dictionary<string,object> elm)
		{
			info.addAction(target,"left",typeof(ParabolaMoveAction),elm);
			info.delAction(target,"top");
		}
		
		//《ふるふるシェイク》
		public static void LayerVibrateActionModule(EXLayer target,ActionSequense info,Dictionary<string,object> elm)
		{
			// vibration is halved, so "10" becomes "5", and the result is used for both left and
			// top.
			if(elm.ContainsKey("vibration"))
			{
				elm["vibration"] = (float.Parse((string)elm["vibration"], CultureInfo.InvariantCulture) / 2.0f).ToString(CultureInfo.InvariantCulture);
			}
			info.addAction(target,"left",typeof(RandomAction),elm);
			info.addAction(target,"top",typeof(RandomAction),elm);
		}
		
		public static void LayerJumpActionModule(EXLayer target,ActionSequense info,Dictionary<string,object> elm)
		{
			info.delAction(target,"left");
			info.addAction(target,"top",typeof(SinAction),elm);
		}
		public static void LayerJumpOnceActionModule(EXLayer target,ActionSequense info,Dictionary<string,object> elm)
		{
			info.delAction(target,"left");
			// One jump lasts half a cycle, so cycle "1000" gives time "500". vibration is only
			// reparsed: "10" stays "10", but a non-numeric value throws.
			if(elm.ContainsKey("cycle"))
			{
				elm["time"] = (float.Parse((string)elm["cycle"], CultureInfo.InvariantCulture) / 2.0f).ToString(CultureInfo.InvariantCulture);
			}
			if(elm.ContainsKey("vibration"))
			{
				elm["vibration"] = (float.Parse((string)elm["vibration"], CultureInfo.InvariantCulture)).ToString(CultureInfo.InvariantCulture);
			}
			
			info.addAction(target,"top",typeof(SinAction),elm);
		}
		
		public static void LayerWaveActionModule(EXLayer target,ActionSequense info,Dictionary<string,object> elm)
		{
			info.addAction(target,"left",typeof(SinAction),elm);
			info.delAction(target,"top");
		}
		public static void LayerWaveOnceActionModule(EXLayer target,ActionSequense info,Dictionary<string,object> elm)
		{
			if(elm.ContainsKey("cycle"))
			{
				elm["time"] = (float.Parse((string)elm["cycle"], CultureInfo.InvariantCulture) / 2.0f).ToString(CultureInfo.InvariantCulture);
			}
			if(elm.ContainsKey("vibration"))
			{
				// vibration is negated, so "10" becomes "-10"; the wave runs on left and top is
				// deleted.
				elm["vibration"] = (-float.Parse((string)elm["vibration"], CultureInfo.InvariantCulture)).ToString(CultureInfo.InvariantCulture);
			}
			info.addAction(target,"left",typeof(SinAction),elm);
			info.delAction(target,"top");
		}
		
		public static void LayerFallActionModule(EXLayer target,ActionSequense info,Dictionary<string,object> elm)
		{
			// falltime replaces time when given; horizontal motion is removed and FallAction
			// drives top.
			if(elm.ContainsKey("falltime"))
			{
				elm["time"] = elm["falltime"];
			}
			info.delAction(target,"left");
			info.addAction(target,"top",typeof(FallAction),elm);
		}

		public static void LayerVRotateZoomModule(EXLayer target,ActionSequense info,Dictionary<string,object> elm)
		{
			// zoomx gets a SinAction with vibration "@" and offset "-@", and zoomy is deleted.
			// cycle copies time, or is "0" when time is absent.
			elm["vibration"] = "@";
			elm["offset"] = "-@";
			if(elm.ContainsKey("time"))
			{
				elm["cycle"] = elm["time"];
			}
			else
			{
				elm["cycle"] = "0";
			}
			info.addAction(target,"zoomx",typeof(SinAction),elm);
			info.delAction(target,"zoomy");
		}
		
		/// <summary>
		/// Mirror of the vertical version: zoomy is animated and zoomx is deleted.
		/// </summary>
		public static void LayerHRotateZoomModule(EXLayer target,ActionSequense info,Dictionary<string,object> elm)
		{
			elm["vibration"] = "@";
			elm["offset"] = "-@";
			if(elm.ContainsKey("time"))
			{
				elm["cycle"] = elm["time"];
			}
			else
			{
				elm["cycle"] = "0";
			}
			info.addAction(target,"zoomy",typeof(SinAction),elm);
			info.delAction(target,"zoomx");
		}
		
		public static void LayerHeartBeatZoomModule(EXLayer target,ActionSequense info,Dictionary<string,object> elm)
		{
			// time is doubled into cycle, and zoom is taken relative to 100. So time "300" and
			// zoom "120" give cycle "600" and vibration "20".
			if(elm.ContainsKey("time"))
			{
				elm["cycle"] = (Convert.ToSingle(elm["time"], CultureInfo.InvariantCulture) * 2.0f).ToString(CultureInfo.InvariantCulture);
			}
			if(elm.ContainsKey("zoom"))
			{
				elm["vibration"] = (Convert.ToSingle(elm["zoom"], CultureInfo.InvariantCulture) - 100.0f).ToString(CultureInfo.InvariantCulture);
			}
			info.addAction(target,"zoomx",typeof(SinAction),elm);
			info.addAction(target,"zoomy",typeof(SinAction),elm);
		}
		
		public static void LayerVibrateZoomModule(EXLayer target,ActionSequense info,Dictionary<string,object> elm)
		{
			if(elm.ContainsKey("vibration"))
			{
				elm["vibration"] = (float.Parse((string)elm["vibration"], CultureInfo.InvariantCulture) / 2.0f).ToString(CultureInfo.InvariantCulture);
			}
			info.addAction(target,"zoomx",typeof(RandomAction),elm);
			info.addAction(target,"zoomy",typeof(RandomAction),elm);
		}
		
		public static void LayerNormalRotateModule(EXLayer target,ActionSequense info,Dictionary<string,object> elm)
		{
			// angvel becomes a cycle length of 360 / angvel * 1000, so angvel "90" gives cycle
			// "4000" and angvel "0" gives "Infinity". vibration is always "360" with offtime "0".
			if(elm.ContainsKey("angvel"))
			{
				elm["cycle"] = (360.0f / float.Parse((string)elm["angvel"], CultureInfo.InvariantCulture) * 1000.0f).ToString(CultureInfo.InvariantCulture);
			}
			elm["vibration"] = "360";
			elm["offtime"] = "0";
			info.addAction(target,"rotate",typeof(TriangleAction),elm);
		}
		
		public static void LayerVibrateRotateModule(EXLayer target,ActionSequense info,Dictionary<string,object> elm)
		{
			if(elm.ContainsKey("vibration"))
			{
				elm["vibration"] = (float.Parse((string)elm["vibration"], CultureInfo.InvariantCulture) / 2.0f).ToString(CultureInfo.InvariantCulture);
			}
			info.addAction(target,"rotate",typeof(RandomAction),elm);
		}
		
		public static void LayerFalldownRotateModule(EXLayer target,ActionSequense info,Dictionary<string,object> elm)
		{
			// angle is appended to "@+", so angle 30 gives value "@+30"; without angle, value is
			// "@". accel is fixed at "1".
			if(elm.ContainsKey("angle"))
			{
				elm["value"] = "@+" + Convert.ToSingle(elm["angle"], CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
			}
			else
			{
				elm["value"] = "@";
			}
			UnityEngine.Debug.Log(elm["value"]);
			elm["accel"] = "1";
			info.addAction(target,"rotate",typeof(MoveAction),elm);
		}
		public static void LayerBlinkModeModule(EXLayer target,ActionSequense info,Dictionary<string,object> elm)
		{
			// showtime and hidetime map onto ontime and offtime. vibration and offset are both
			// fixed at "0.5" for the SquareAction on visible.
			if(elm.ContainsKey("showtime"))
			{
				elm["ontime"] = elm["showtime"];
			}
			if(elm.ContainsKey("hidetime"))
			{
				elm["offtime"] = elm["hidetime"];
			}
			elm["vibration"] = "0.5";
			elm["offset"] = "0.5";
			info.addAction(target,"visible",typeof(SquareAction),elm);
		}
		
		public static void LayerFadeModeModule(EXLayer target,ActionSequense info,Dictionary<string,object> elm)
		{
			// intime and outtime map onto ontime and offtime for the TriangleAction on opacity.
			if(elm.ContainsKey("intime"))
			{
				elm["ontime"] = elm["intime"];
			}
			if(elm.ContainsKey("outtime"))
			{
				elm["offtime"] = elm["outtime"];
			}
			
			elm["vibration"] = "@";
			elm["offset"] = "-@";
			info.addAction(target,"opacity",typeof(TriangleAction),elm);
		}
		
		public static void LayerQuakeActionModule(EXLayer target,ActionSequense info,Dictionary<string,object> elm)
		{
			// vibration sets both axes, and xvibration or yvibration overrides one axis each. With
			// none of these keys, both stay empty strings.
			string vibx = string.Empty;
			string viby = string.Empty;
			if(elm.ContainsKey("vibration"))
			{
				vibx = viby = (string)elm["vibration"];
			}
			if(elm.ContainsKey("xvibration"))
			{
				vibx = (string)elm["xvibration"];
			}
			if(elm.ContainsKey("yvibration"))
			{
				viby = (string)elm["yvibration"];
			}
			// elm's vibration is reassigned between the camerax and cameray calls so each axis is
			// given its own amplitude.
			elm["vibration"] = vibx;
			info.addAction(target,"camerax",typeof(RandomAction),elm);
			elm["vibration"] = viby;
			info.addAction(target,"cameray",typeof(RandomAction),elm);
		}
		
	}
	public class EXLayerActionParser
	{
		/// <summary>
		/// Tag keys copied into a module's parameters when the action is chosen by name or module
		/// rather than by a definition.
		/// </summary>
		static string[] actionParam = {
			"time","delay","nowait","start","startx","starty","x","y","toptime","vibration",
			"xvibration","yvibration","waittime","cycle","distance","falltime","zoom","angvel",
			"angle","showtime","rotate","hidetime","intime","outtime","opacity"
		};
		static Dictionary<string, JsonData> actions_t;
		/// <summary>
		/// Taken from EXLayerManager.envInfo on first use and cached; a later replacement of that
		/// table is not picked up.
		/// </summary>
		static Dictionary<string, JsonData> actions{
			get{
				if(actions_t == null){
					actions_t = EXLayerManager.envInfo.actions;
				}
				return actions_t;
			}
		}
		
		static JsonData getActionData(string key)
		{
			if(actions.ContainsKey(key))
			{
				return actions[key];
			}
			return null;
		}
		/// <summary>
		/// Lookup order: the action key, with no fallback if it names nothing; then name, if it
		/// names a definition; then any tag key that names one. In that loop the last match in key
		/// order wins.
		/// </summary>
		static JsonData getActionData(Dictionary<string,string> param)
		{
			JsonData res = null;
			if(param.ContainsKey("action"))
			{
				res = getActionData(param["action"]);
			}
			else if(param.ContainsKey("name")&&actions.ContainsKey(param["name"]))
			{
				res = actions[param["name"]];
			}
			else
			{
				foreach (var key in param.Keys) {
					if(actions.ContainsKey(key))
					{
						res = actions[key];
					}
				}
			}
			return res;
		}
		
		/// <summary>
		/// Flattens a step array. Strings are looked up as definition names, objects are copied
		/// with their own time, and nested arrays are expanded in place with no time. Entries that
		/// resolve to nothing are skipped, and over carries the tag's parameters into every step.
		/// </summary>
		static List<Dictionary<string, object>> copyActionInfoList(List<JsonData> act, float? time, Dictionary<string,string> over)
		{
			List<Dictionary<string, object>> res = new List<Dictionary<string, object>>();
			for(int i = 0;i < act.Count;i++)
			{
				JsonData t = act[i];
				if(t.IsString)
				{
					t = getActionData((string)t);
				}
				if(t != null && t.IsObject)
				{
					// Only an int or double time is kept; any other type leaves itemTime null.
					var itemTime = default(float?);
					foreach (var key in t.Keys) {
						if(key == "time")
						{
							if(t["time"].IsInt)
							{
								itemTime = (int)t["time"];
							}
							else if(t["time"].IsDouble)
							{
								itemTime = (float)(double)t["time"];
							}
						}
					}
					res.Add(copyActionInfo(t,itemTime,over));
				}
				else if(t != null && t.IsArray)
				{
					foreach(var tr in copyActionInfoList(JsonMapper.ToObject<List<JsonData>>(t.ToJson()),null,over))
					{
						res.Add(tr);
					}
				}
			}
			return res;
		}
		/// <summary>
		/// Module steps have every value turned into a string so the modules' casts and parses
		/// work, though a passed time is stored as a boxed float. Other steps keep their JSON
		/// types, nested objects become dictionaries, and a fixed set of tag keys is copied in.
		/// </summary>
		static Dictionary<string, object> copyActionInfo(JsonData act, float? time, Dictionary<string,string> over)
		{
			Dictionary<string, object> res = new Dictionary<string, object>();
			var p = JsonMapper.ToObject<Dictionary<string,object>>(act.ToJson());
			if(p.ContainsKey("module") || p.ContainsKey("moduleName"))
			{
				foreach (var param in p) {
					res[param.Key] = Convert.ToString(param.Value, CultureInfo.InvariantCulture);
				}
				if(time != null)
				{
					res["time"] = time;
				}
				if(over != null)
				{
					foreach(var param in over)
					{
						// Tag values replace only keys the definition already has: a definition
						// with x "100" plus a tag with x "200" and y "50" ends with x "200" and no
						// y.
						if(res.ContainsKey(param.Key))
						{
							res[param.Key] = param.Value;
						}
					}
				}
				return res;
			}
			foreach (var key in act.Keys) {
				JsonData value = act[key];
				if(value.IsObject)
				{
					res[key] = JsonMapper.ToObject<Dictionary<string,object>>(value.ToJson());
					continue;
				}
				switch(value.GetJsonType ())
				{
				case JsonType.Int:
					res[key] = (int)value;
					break;
				case JsonType.Boolean:
					res[key] = (bool)value;
					break;
				case JsonType.Double:
					res[key] = (float)(double)value;
					break;
				case JsonType.String:
					res[key] = (string)value;
					break;
				case JsonType.Long:
					res[key] = (long)value;
					break;
				}
			}
			// Here time is stored as a string, and a tag time applied afterwards still wins.
			if(time != null)
			{
				res["time"] = Convert.ToString(time, CultureInfo.InvariantCulture);
			}
			if(over != null)
			{
				if(over.ContainsKey("time"))
				{
					res["time"] = over["time"];
				}
				if(over.ContainsKey("delay"))
				{
					res["delay"] = over["delay"];
				}
				if(over.ContainsKey("spline"))
				{
					res["spline"] = over["spline"];
				}
				if(over.ContainsKey("accel"))
				{
					res["accel"] = over["accel"];
				}
				if(over.ContainsKey("nowait"))
				{
					res["nowait"] = over["nowait"];
				}
				if(over.ContainsKey("starttime"))
				{
					res["starttime"] = over["starttime"];
				}
			}
			return res;
		}
		
		/// <summary>
		/// Returns null only when no definition matched and neither name nor module was given. A
		/// name or module with no matching method leaves an empty actInfo, which goes to
		/// addActions.
		/// </summary>
		public static ActionSequense creatAction(EXLayer target,System.Collections.Generic.Dictionary<string,string> param)
		{
			Dictionary<string, object> actInfo = null;
			List<Dictionary<string, object>> actInfoList = null;
			JsonData act = getActionData(param);
			if(act != null)
			{
				if(act.GetJsonType () == JsonType.Array)
				{
					actInfoList = copyActionInfoList(JsonMapper.ToObject<List<JsonData>>(act.ToJson()),null,param);
				}
				else
				{
					var time = default(float?);
					foreach (string key in act.Keys) {
						if(key == "time")
						{
							if(act["time"].IsInt)
							{
								time = (int)act["time"];
							}
							else if(act["time"].IsDouble)
							{
								time = (float)(double)act["time"];
							}
						}
					}
					actInfo = copyActionInfo(act,time,param);
				}
			}
			else if(param.ContainsKey("name") || param.ContainsKey("module"))
			{
				actInfo = new Dictionary<string, object>();
				MethodInfo method = null;
				// name is tried first, and module only when name finds no method. The explicit
				// Type array selects the three-parameter overload, so LayerMoveModule's
				// four-parameter form is never chosen.
				if(param.ContainsKey("name"))
				{
					method = typeof(ActionMethod).GetMethod(param["name"],new Type[]{typeof(EXLayer),typeof(ActionSequense),typeof(Dictionary<string,object>)});
				}
				if(method == null && param.ContainsKey("module"))
				{
					method = typeof(ActionMethod).GetMethod(param["module"],new Type[]{typeof(EXLayer),typeof(ActionSequense),typeof(Dictionary<string,object>)});
				}
				if(method != null)
				{
					actInfo["module"] = method.Name;
					foreach(var key in actionParam)
					{
						if(param.ContainsKey(key))
						{
							actInfo[key] = param[key];
						}
					}
					if(param.ContainsKey("time"))
					{
						actInfo["time"] = param["time"];
					}
					if(param.ContainsKey("delay"))
					{
						actInfo["delay"] = param["delay"];
					}
					if(param.ContainsKey("nowait"))
					{
						actInfo["nowait"] = param["nowait"];
					}
				}
			}
			ActionSequense res = new ActionSequense();
			if(actInfo != null && actInfoList == null)
			{
				if(actInfo.ContainsKey("module"))
				{
					var m = typeof(ActionMethod).GetMethod((string)actInfo["module"],new Type[]{typeof(EXLayer),typeof(ActionSequense),typeof(Dictionary<string,object>)});
					if(m != null)
					{
						// A module name that matches no method still returns the sequence, with
						// nothing added.
						m.Invoke(null,new object[]{target,res,actInfo});
					}
					return res;
				}
				else
				{
					res.addActions(target,actInfo);
					return res;
				}
			}
			else if(actInfo == null && actInfoList != null)
			{
				foreach(var item in actInfoList)
				{
					if(item.ContainsKey("module"))
					{
						var m = typeof(ActionMethod).GetMethod((string)item["module"],new Type[]{typeof(EXLayer),typeof(ActionSequense),typeof(Dictionary<string,object>)});
						if(m != null)
						{
							m.Invoke(null,new object[]{target,res,item});
						}
					}
					else
					{
						res.addActions(target,item);
					}
					// next is called after every entry, module or not, including the last one.
					res.next();
				}
				return res;
			}
			return null;
		}
	}
}
