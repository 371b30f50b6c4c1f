// Stand-in for the NGUI library's UIRect, UIWidget, UILabel, UI2DSprite, UITexture and NGUIText (see README).
using System;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	[Serializable]
	public class AnchorPoint
	{
		/// <summary>
		/// Stores nothing here; NGUI's AnchorPoint records the relative and absolute offsets.
		/// </summary>
		public void Set(float relative, float absolute)
		{
		}
	}

	public AnchorPoint bottomAnchor = new AnchorPoint();
	public abstract float alpha { get; set; }
	public Transform cachedTransform { get { return transform; } }

	public virtual void ParentHasChanged() { }
}

public class UIWidget : UIRect
{
	public enum Pivot { Left = 3, Center }

	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected Pivot mPivot = Pivot.Center;
	[SerializeField] protected int mWidth = 100;
	[SerializeField] protected int mHeight = 100;
	[SerializeField] protected int mDepth;

	public Color color { get { return mColor; } set { mColor = value; } }
	public override float alpha { get { return mColor.a; } set { mColor.a = value; } }
	public Pivot pivot { get { return mPivot; } set { mPivot = value; } }
	public int width { get { return mWidth; } set { mWidth = Mathf.Max(value, 2); } }
	public int height { get { return mHeight; } set { mHeight = Mathf.Max(value, 2); } }
	public int depth { get { return mDepth; } set { mDepth = value; } }

	public Vector3 localCenter
	{
		get
		{
			int p = (int)mPivot;
			return new Vector3((0.5f - (p % 3) * 0.5f) * mWidth, ((p / 3) * 0.5f - 0.5f) * mHeight, 0f);
		}
	}
}

public class UILabel : UIWidget
{
	[SerializeField] protected string mText = "";
	[SerializeField] protected NGUIText.Alignment mAlignment = NGUIText.Alignment.Automatic;
	public Color gradientTop = Color.white;
	public Color gradientBottom = new Color(0.7f, 0.7f, 0.7f);

	public string text { get { return mText; } set { mText = value ?? ""; } }
	public NGUIText.Alignment alignment { get { return mAlignment; } set { mAlignment = value; } }
}

public class UI2DSprite : UIWidget
{
	[SerializeField] protected Sprite mSprite;

	public Sprite sprite2D { get { return mSprite; } set { mSprite = value; } }
}

public class UITexture : UIWidget
{
	[SerializeField] protected Texture mTexture;

	public Texture mainTexture { get { return mTexture; } set { mTexture = value; } }
}

public static class NGUIText
{
	public enum Alignment { Automatic, Left }
}
