/*
 * Answers the ANInputManager queries by polling Unity mouse and keyboard input. update must run
 * each frame before the queries, since it captures the scroll value that wheelDelta and onLogMode
 * read.
 */
using UnityEngine;
using ANovel;

/// <summary>
/// キー、マウス入力のクラス
/// どの入力に対しても同一の応答を保障する
/// </summary>
public class MouseInput : ANInputManager
{
	private float wheel = 0;
	public MouseInput()
	{
	}
	
	public void update(bool menuVisible)
	{
		wheel = Input.GetAxis("Mouse ScrollWheel");
	}

	public bool next()
	{
		return Input.GetMouseButtonDown(0);
	}
	public bool allSkip()
	{
		return Input.GetKey(KeyCode.LeftShift)||Input.GetKey(KeyCode.RightShift);
	}

	/// <summary>
	/// The wheel delta.
	/// </summary>
	/// <returns>
	/// The delta.
	/// </returns>
	public float wheelDelta()
	{
		float ret = wheel;
		// Clearing the value means each scroll reading is returned only once; the next update
		// overwrites it anyway.
		wheel = 0;
		return ret;
	}
	/// <summary>
	/// The right button both opens and leaves the menu, so a single press reports true to both
	/// queries.
	/// </summary>
	public bool onMenuMode(){return Input.GetMouseButtonDown(1);}
	public bool returnMenu(){return Input.GetMouseButtonDown(1);}
	/// <summary>
	/// A scroll reading below -0.5 also opens the log. It uses the value stored by update, not a
	/// fresh poll.
	/// </summary>
	public bool onLogMode(){return Input.GetKeyDown(KeyCode.H) || wheel < -0.5f;}
	public bool onSaveMode(){return Input.GetKeyDown(KeyCode.S);}
	public bool onLoadMode(){return Input.GetKeyDown(KeyCode.L);}
	public bool onConfigMode(){return Input.GetKeyDown(KeyCode.C);}
	public bool onSkipMode(){return Input.GetKeyDown(KeyCode.F);}
	public bool onAutoMode(){return Input.GetKeyDown(KeyCode.A);}
}
