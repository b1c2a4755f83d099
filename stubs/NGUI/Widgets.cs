// Stand-in for NGUI's UILabel, UIBasicSprite, UISprite and UITexture: they keep the label's text and
// font size, the sprite's name and the texture with its UV rect; nothing is drawn.
using UnityEngine;

public class UILabel : UIWidget
{
	[SerializeField] protected string mText = "";
	[SerializeField] protected int mFontSize = 16;

	/// <summary>The shown text; null is kept as an empty text.</summary>
	public string text
	{
		get { return mText; }
		set { mText = value ?? ""; }
	}

	public int fontSize
	{
		get { return mFontSize; }
		set { mFontSize = Mathf.Max(value, 0); }
	}

	/// <summary>Shows the selection of the popup whose onChange is running (a popup's onChange in the scene).</summary>
	public void SetCurrentSelection()
	{
		if (UIPopupList.current != null) text = UIPopupList.current.value;
	}
}

public abstract class UIBasicSprite : UIWidget
{
}

public class UISprite : UIBasicSprite
{
	[SerializeField] protected string mSpriteName;

	public string spriteName
	{
		get { return mSpriteName; }
		set { mSpriteName = value; }
	}
}

public class UITexture : UIBasicSprite
{
	[SerializeField] protected Texture mTexture;
	[SerializeField] protected Rect mRect = new Rect(0f, 0f, 1f, 1f);

	public Texture mainTexture
	{
		get { return mTexture; }
		set { mTexture = value; }
	}

	public Rect uvRect
	{
		get { return mRect; }
		set { mRect = value; }
	}
}
