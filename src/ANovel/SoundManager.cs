/*
 * Audio channels whose state can be saved and restored, plus the manager that creates them.
 * AudioBase remembers the file it opened and a fade multiplier clamped to 0..1. BGM and SE each
 * set the source volume as the product of their own volume, the fade and the matching
 * system-config volume. SoundManager adds one BGM and a fixed number of SE components, starts
 * one-shot effects that are destroyed once they stop, and saves every channel as a JSON list with
 * BGM first and the SEs after it. restore reads that list back by position.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace ANovel{
	public class AudioBase : ANAudio
	{
		/// <summary>
		/// Set only by a successful open and cleared by stop, so store records the file that is
		/// actually loaded.
		/// </summary>
		string playFile = string.Empty;
		float fadeVolume_t = 1;
		public AudioBase()
		{

		}

		public override void play (string storage)
		{
			base.play (storage);
		}

		public void play (string storage,float volume)
		{
			base.play (storage);
			this.volume = volume;
		}

		public override void stop ()
		{
			base.stop ();
			playFile = string.Empty;
		}

		public override bool open (string key)
		{
			if(base.open (key)){
				playFile = key;
				return true;
			}
			return false;
			
		}

		/// <summary>
		/// Clamped to 0..1: 1.5 is stored as 1 and -0.2 as 0.
		/// </summary>
		public float fadeVolume{
			get{
				return fadeVolume_t;
			}
			set{
				if(value < 0.0f){
					fadeVolume_t = 0;
				}else if(value > 1){
					fadeVolume_t = 1;
				}else{
					fadeVolume_t = value;
				}
			}
		}

		public virtual string store(List<string> rl)
		{
			Dictionary<string,object> dic = new Dictionary<string, object>();
			dic["STATE"] = STATE.ToString();
			dic["volume"] = (double)volume;
			// For any state other than STOP or STAND, the file, sample position, loop flag and
			// flags are saved, and the file is also appended to rl so the caller can preload it.
			if(STATE != MODE.STOP && STATE != MODE.STAND){
				dic["playFile"] = playFile;
				rl.Add(playFile);
				dic["timeSamples"] = audioSource.timeSamples;
				dic["loop"] = loop;
				dic["flags"] = LitJson.JsonMapper.ToJson(flags);
			}
			return LitJson.JsonMapper.ToJson(dic);
		}

		public virtual void restore(Dictionary<string,object> dic)
		{
			// stop runs first so the old playback and playFile are cleared before the saved state
			// is applied.
			stop();
			STATE = (MODE)Enum.Parse(STATE.GetType(), (string)dic["STATE"],true);

			if(STATE != MODE.STOP && STATE != MODE.STAND){
				// Only looping channels are resumed; a one-off sound saved mid-play comes back as
				// STOP.
				if((bool)dic["loop"]){
					play((string)dic["playFile"],(float)(double)dic["volume"]);
					loop = true;
					flags = LitJson.JsonMapper.ToObject<int[]>((string)dic["flags"]);
					// A paused channel is started, paused at once and then moved to its saved
					// sample position.
					if((string)dic["STATE"] == MODE.PAUSE.ToString()){
						pause();
						audioSource.timeSamples = (int)dic["timeSamples"];
					}
				
				}else{
					STATE = MODE.STOP;
				}
			}
		}
	}
	
	public class BGM : AudioBase
	{
		public BGM(){

		}

		public override void setVolume ()
		{
			// Example: a volume of 0.8, a fade of 0.5 and a bgmVolume of 1 give 0.4.
			audioSource.volume = volume * fadeVolume * ANSystemConfig.bgmVolume;
		}
	}

	public class SE : AudioBase
	{
		public SE(){

		}

		
		public override void setVolume ()
		{
			audioSource.volume = volume * fadeVolume * ANSystemConfig.seVolume;
		}
	}
	
	/// <summary>
	/// 単発SEクラス、再生が終了したら削除が必要
	/// </summary>
	public class OneShotSE : SE
	{
		public OneShotSE(){

		}

		public void del(){
			// Removes both components, but the caller must also drop the object from oneShot;
			// deleteCheck does this through RemoveAll.
			GameObject.Destroy(audioSource);
			GameObject.Destroy(this);
		}
	}

	/// <summary>
	/// サウンドマネージャ（BGMとSE作成）
	/// </summary>
	public class SoundManager:MonoBehaviour
	{
		//ＢＧＭは一つのみ
		public BGM bgm;
		//ＳＥは数定義しておくための
		public List<SE> se = new List<SE>();
		public List<OneShotSE> oneShot = new List<OneShotSE>();

		public SoundManager()
		{

		}

		/// <summary>
		/// バッファーの作成
		/// </summary>
		/// <param name="num">Number.</param>
		public void creatSoundBuffer(int num){
			//ＢＧＭバッファーは1つのみ
			bgm = gameObject.AddComponent<BGM>();
			bgm.TriggerName = "BGM";
			
			//ＳＥバッファーは指定数
			for(int i=0;i<num;i++){
				se.Add(gameObject.AddComponent<SE>());
				se[i].TriggerName = "SE"+i;
			}
		}

		void Update(){
			// Every frame, finished one-shots are destroyed and removed from the list.
			oneShot.RemoveAll(deleteCheck);
		}

		public void addOneShotSE(string name){
			addOneShotSE (name,1);
		}

		public void addOneShotSE(string name,float volume){
			OneShotSE sound = gameObject.AddComponent<OneShotSE>();
			// Looping is turned off so the sound ends and Update can remove it.
			sound.loop = false;
			sound.play(name,volume);
			sound.TriggerName = "SHOTSE";
			oneShot.Add(sound);
		}

		bool deleteCheck(OneShotSE se){
			if(!se.audioSource.isPlaying){
				se.del();
				return true;
			}
			return false;
		}

		public void oneShotClear(){
			// Destroys from a copy, then empties the list.
			OneShotSE[] se = oneShot.ToArray();
			for (int i = 0; i < se.Length; i++) {
				se[i].del();
			}
			oneShot.Clear();
		}

		public string store(List<string> rl){
			List<string> list = new List<string>();
			// BGM goes at index 0 and SE i at index i+1; restore relies on this layout.
			list.Add(bgm.store(rl));
			for (int i = 0; i < se.Count; i++) {
				list.Add(se[i].store(rl));
			}
			return LitJson.JsonMapper.ToJson(list);
		}

		public void restore(List<string> dic){
			// dic must hold at least se.Count+1 entries laid out as store wrote them; pending
			// one-shots are dropped first.
			oneShotClear();
			bgm.restore(LitJson.JsonMapper.ToObject<Dictionary<string,object>>(dic[0]));
			for (int i = 0; i < se.Count; i++) {
				se[i].restore(LitJson.JsonMapper.ToObject<Dictionary<string,object>>(dic[i+1]));
			}
		}
	}

}
