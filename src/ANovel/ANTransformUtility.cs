/*
 * Adds pivot, origin, size and position helpers to a GameObject's RectTransform, which is looked
 * up on first use and cached. Origin is the pivot written as a pixel offset from the image centre,
 * with y growing downward. setPivot turns an origin into a normalised pivot and passes it to
 * setNativePivot, which by default shifts anchoredPosition so the image does not move on screen.
 * setPos places the image using that origin offset.
 */
using UnityEngine;

namespace ANovel{
/// <summary>
///  Transformコンポーネントに対して操作の補助になる
///  プロパティを付加するクラス
/// </summary>
public class ANTransformUtility
{
	private GameObject target;

	public ANTransformUtility(GameObject target)
	{
		this.target = target;
	}
	
	/// <summary>
	/// Cached on first access; target must carry a RectTransform or rt stays null.
	/// </summary>
	private RectTransform rt_t;
	public RectTransform rt{
		get{
			if(rt_t == null){
				rt_t = target.GetComponent<RectTransform>();
			}
			return rt_t;
		}
	}
	private Transform tf_t;
	Transform tf{
		get{
			if(tf_t == null){
				tf_t = target.GetComponent<Transform>();
			}
			return tf_t;
		}
	}
	
	//RecTransfromのpivotがnativeで変更されるとanchoreposに影響がでるので
	//変更したらchangeフラグをたてposを調整してくれるsetter
	//変更しない場合はフラグともどしてね
	public void setNativePivot(Vector2 pivot,bool change=true)
	{
		// Changing the pivot moves a RectTransform on screen, so the position is shifted by the
		// pivot change times the size. Example: with a size of 200x100 and a pivot x going from
		// 0.5 to 0, delta.x = -0.5*200 = -100. With change=false the image visibly jumps.
		if(change){
			Vector2 delta = new Vector2();
			delta.x = (pivot.x - rt.pivot.x) *rt.sizeDelta.x;
			delta.y = (pivot.y - rt.pivot.y) *rt.sizeDelta.y;
			rt.anchoredPosition += delta;
		}
		rt.pivot = pivot;
	}
	
	//中心からどれくらいはずしてパイボットをきめるか。最初は画像中央の値。
	//だいたい画像幅*0.5の位置になれば0,画像高さに0.5になれば0　になる
	//（左上に0,0　右下にsizeDelta）
	public void setPivot(Vector2 origin,bool change = true)
	{
		// Example: size 200x100 and origin (50,20) give pivot_x = (100+50)/200 = 0.75 and pivot_y
		// = (50-20)/100 = 0.3; y is subtracted because origin counts downward while pivot counts
		// upward. Both sizes must be non-zero.
		float pivot_x = (sizeDelta.x/2 + origin.x) / sizeDelta.x;
		float pivot_y = (sizeDelta.y/2 - origin.y) / sizeDelta.y;
		setNativePivot(new Vector2(pivot_x,pivot_y),change);
	}

	public Vector2 pivot{
		set{
			rt.pivot = value;
		}
		get{
			return rt.pivot;
		}
	}
	public Vector2 origin{
		set{
			setPivot(value);
		}
		get{
			// Inverse of setPivot: a pivot of (0.75,0.3) on a 200x100 image gives back (50,20).
			return new Vector2((rt.pivot.x-0.5f) * sizeDelta.x,(0.5f-rt.pivot.y) *sizeDelta.y);
		}
	}


	//画像の大きさ
	public Vector2 sizeDelta
	{
		set{
			setSizeDelta(value);
		}
		get{
			return rt.sizeDelta;
		}
	}

	public void setSizeDelta(Vector2 size)
	{
		rt.sizeDelta = size;
	}

	//指定した座標へ移動
	public Vector2 anchoredPosition{
		set{
			setAnchoredPosition(value);
		}
		get{
			return rt.anchoredPosition;
		}
	}
	
	public void setAnchoredPosition(Vector2 pos)
	{
		rt.anchoredPosition = pos;
	}
	
	//指定した座標へ移動
	public Vector3 anchoredPosition3D{
		set{
			// Goes to the Vector3 overload, so z is written as well.
			setAnchoredPosition(value);
		}
		get{
			return rt.anchoredPosition3D;
		}
	}

	public void setAnchoredPosition(Vector3 pos)
	{
		rt.anchoredPosition3D = pos;
	}

	//　原点からのオフセットで場所を指定
	public void setPos(Vector2 pos)
	{
		// Adds the current origin offset; with origin (50,20), pos (0,0) becomes an
		// anchoredPosition of (50,20).
		anchoredPosition = pos + origin;
	}
}
}
