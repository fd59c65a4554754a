/*
 * Turns the number of touching fingers each frame into a small gesture state machine that the
 * reader polls for its input. update must run every frame before the queries; it moves NOW between
 * states and tracks swipe momentum in move. The queries read that state: allSkip is true while
 * three fingers are down, wheelDelta and onLogMode read the vertical momentum, and next and
 * onAutoMode return a flag once and then clear it. END marks a cancelled gesture and is left only
 * when every finger lifts or three fingers touch.
 */
using UnityEngine;
using ANovel;

public class MobileInput:ANInputManager
{
	enum STATE{
		END,
		ZERO,
		ONE,
		ONEMOVE,
		TWO,
		TWOMOVE,
		THREE,
	}

	STATE NOW;

	bool autoMode;
	float tapTime;

	Vector2 move = Vector2.zero;

	public MobileInput()
	{
		NOW = STATE.ZERO;
	}

	public void update(bool menuVisible)
	{
		// An open menu cancels any gesture in progress, so a touch that begins over the menu
		// cannot count as a tap or swipe after the menu closes.
		if(menuVisible){
			NOW = STATE.END;
			return;
		}

		//触れている指の数のswitch文だよん。
		switch(Input.touchCount){
		case 0:

			//指一本タッチタップ時
			if(NOW == STATE.ONE){
			}

			//うしろに指二本だったらオート
			else if(NOW == STATE.TWO){
				// Auto mode fires only when two still fingers lift together, because any movement
				// drops the state to END first; onAutoMode then reports it once.
				autoMode = true;
			}
			
			//スワイプ継続中に指一本離されたら徐々にとまる
			if(Mathf.Abs(move.x)>0.01f || Mathf.Abs(move.y)>0.01f)move -= move * Time.deltaTime;

			NOW = STATE.ZERO;
			break;

		case 1:
			switch(NOW){
			case STATE.ONE:

				//シングルタップ
				if(Input.touches[0].phase == TouchPhase.Moved){
					float range = Vector2.Distance(Vector2.zero,Input.touches[0].deltaPosition);
					//遊びを作っておく
					if(range>2){
						NOW = STATE.ONEMOVE;
						move = Input.touches[0].deltaPosition;
					}
				}else{
					//タップしてる時間
					tapTime += Input.touches[0].deltaTime;
				}
				break;

			// First frame of a new touch: the tap timer restarts and one-finger tracking begins.
			case STATE.ZERO:
				tapTime = 0;
				NOW = STATE.ONE;
				break;
			// Dropping to one finger after a multi-finger touch cancels the gesture, so lifting
			// fingers one at a time never triggers auto mode.
			case STATE.TWO:
			case STATE.TWOMOVE:
			case STATE.THREE:
				NOW = STATE.END;
				break;

			case STATE.ONEMOVE:
				move = Input.touches[0].deltaPosition;
				break;

			}
			break;

		case 2:
			//すでに二本指状態だと
			if(NOW == STATE.TWO){

				//片指が離れてたら終了
				if(Input.touches[0].phase == TouchPhase.Moved || Input.touches[1].phase == TouchPhase.Moved){
					NOW = STATE.END;
				}
			}else if(NOW == STATE.ONE || NOW == STATE.ZERO){
				NOW = STATE.TWO;
			}else if(NOW == STATE.THREE){
				NOW = STATE.END;
			}

			// Multi-finger touches clear the momentum so a swipe cannot carry over into them.
			move = Vector2.zero;

			break;
		case 3:
			// Skip stays active only for the frames in which exactly three fingers are down.
			NOW = STATE.THREE;
			move = Vector2.zero;
			break;
		default:
			NOW = STATE.END;
			break;
		}
	}
	//じょじょに移動速度を停止

	/*--------------------------------------*/
	public bool next(){
		// Consumes the shared clickPanel flag, so each click advances only once even if next is
		// polled again.
		bool ret = ANovelController.clickPanel;
		ANovelController.clickPanel = false;
		return ret;
	}

	public bool allSkip()
	{
		return NOW == STATE.THREE;
	}

	public float wheelDelta(){

		return move.y;
	}

	/*-------------------------------------*/
	
	//メニュー画面かどうか
	public bool onMenuMode()
	{
		return false;
	}
	public bool returnMenu()
	{
		return false;
	}

	//ログ表示画面かどうか
	public bool onLogMode()
	{
		// Opens the log only after all fingers have lifted and the remaining upward momentum is
		// over 30; clearing move makes one swipe open it only once.
		if(NOW == STATE.ZERO && move.y > 30){
			move = Vector2.zero;
			return true;
		}

		return false;
	}

	//セーブ画面かどうか
	public bool onSaveMode()
	{
		return false;
	}
	
	//ロード画面かどうか
	public bool onLoadMode()
	{
		return false;
	}
	
	//コンフィグ画面かどうか
	public bool onConfigMode()
	{
		return false;
	}
	
	//スキップ中かどうか
	public bool onSkipMode()
	{
		return false;
	}
	
	//オート中かどうか
	public bool onAutoMode()
	{
		// Read-and-clear: one two-finger tap yields exactly one true.
		bool ret = autoMode;
		autoMode = false;
		return ret;
	}
}
