// Stand-in for the NGUI library's UIButton, UIProgressBar, UIPlaySound and UIGrid (see README).
using System.Collections.Generic;
using UnityEngine;

public class UIButton : MonoBehaviour
{
	public Color hover = new Color(225f / 255f, 200f / 255f, 150f / 255f);
	public Color pressed = new Color(183f / 255f, 163f / 255f, 123f / 255f);
	public Color disabledColor = Color.grey;
	public List<EventDelegate> onClick = new List<EventDelegate>();
	public GameObject tweenTarget;
	[SerializeField] Sprite mNormalSprite2D;
	[SerializeField] bool mDisabled;
	Color mDefaultColor;
	bool mInit;

	/// <summary>
	/// Kept as a serialized flag here; NGUI's UIButton derives it from whether the button's
	/// collider is enabled.
	/// </summary>
	public bool isEnabled
	{
		get { return enabled && !mDisabled; }
		set
		{
			if (mDisabled == !value) return;
			mDisabled = !value;
			UpdateColor(true);
		}
	}

	public Color defaultColor
	{
		get
		{
			Init();
			return mDefaultColor;
		}
		set
		{
			Init();
			mDefaultColor = value;
		}
	}

	public Sprite normalSprite2D
	{
		get { return mNormalSprite2D; }
		set
		{
			mNormalSprite2D = value;
			UI2DSprite sprite = (tweenTarget != null ? tweenTarget : gameObject).GetComponent<UI2DSprite>();
			if (sprite != null) sprite.sprite2D = value;
		}
	}

	void Init()
	{
		if (mInit) return;
		mInit = true;
		UIWidget w = GetComponent<UIWidget>();
		mDefaultColor = w != null ? w.color : Color.white;
	}

	/// <summary>
	/// instant is ignored and the colour switches at once; NGUI tweens the colour over a duration
	/// unless instant is true.
	/// </summary>
	public void UpdateColor(bool instant)
	{
		Init();
		UIWidget w = GetComponent<UIWidget>();
		if (w != null) w.color = isEnabled ? mDefaultColor : disabledColor;
	}

	void OnClick()
	{
		if (isEnabled) EventDelegate.Execute(onClick);
	}
}

public class UIProgressBar : MonoBehaviour
{
	[SerializeField] float mValue = 1f;

	public float value { get { return mValue; } set { mValue = Mathf.Clamp01(value); } }
}

public class UIPlaySound : MonoBehaviour
{
	public float pitch = 1f;
}

public class UIGrid : MonoBehaviour
{
	public enum Arrangement { Horizontal }

	public Arrangement arrangement;
	public int maxPerLine;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool hideInactive = true;
	public bool repositionNow;

	void Update()
	{
		if (!repositionNow) return;
		repositionNow = false;
		Reposition();
	}

	public void Reposition()
	{
		int x = 0, y = 0;
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform t = transform.GetChild(i);
			if (hideInactive && !t.gameObject.activeSelf) continue;
			float z = t.localPosition.z;
			t.localPosition = new Vector3(cellWidth * x, -cellHeight * y, z);
			if (++x >= maxPerLine && maxPerLine > 0)
			{
				x = 0;
				y++;
			}
		}
	}
}
