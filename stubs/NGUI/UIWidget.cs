// Stand-in for NGUI: the widget classes (UIRect with anchors, UIWidget, UILabel, UISprite, UITexture, UIPanel, UIRoot, NGUIText).
// Plain holders of text, colour, size, depth and alpha; nothing is drawn and anchors are not laid out.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of widgets and panels: the four anchors that tie its sides to other transforms.
/// </summary>
public abstract class UIRect : MonoBehaviour
{
	/// <summary>
	/// One side's anchor: the target transform, where on it (0..1) and an offset in pixels.
	/// </summary>
	[Serializable]
	public class AnchorPoint
	{
		public Transform target;
		public float relative;
		public int absolute;

		public AnchorPoint()
		{
		}

		public AnchorPoint(float relative)
		{
			this.relative = relative;
		}
	}

	public AnchorPoint leftAnchor = new AnchorPoint(0f);
	public AnchorPoint rightAnchor = new AnchorPoint(1f);
	public AnchorPoint bottomAnchor = new AnchorPoint(0f);
	public AnchorPoint topAnchor = new AnchorPoint(1f);

	public abstract float alpha { get; set; }
}

/// <summary>
/// A rectangle of the UI: colour, alpha, size and depth.
/// </summary>
public class UIWidget : UIRect
{
	public Color color = Color.white;
	public int depth;
	[SerializeField] protected int mWidth = 100;
	[SerializeField] protected int mHeight = 100;

	public override float alpha
	{
		get { return color.a; }
		set { color.a = value; }
	}

	public int width
	{
		get { return mWidth; }
		set { mWidth = value; }
	}

	public int height
	{
		get { return mHeight; }
		set { mHeight = value; }
	}

	public Vector2 localSize { get { return new Vector2(mWidth, mHeight); } }

	/// <summary>
	/// Local corners (left, bottom, right, top) around the centre pivot.
	/// </summary>
	public virtual Vector4 drawingDimensions
	{
		get { return new Vector4(-mWidth * 0.5f, -mHeight * 0.5f, mWidth * 0.5f, mHeight * 0.5f); }
	}

	[SerializeField] protected Texture mTexture;

	public virtual Texture mainTexture
	{
		get { return mTexture; }
		set { mTexture = value; }
	}

	public void SetDimensions(int w, int h)
	{
		mWidth = w;
		mHeight = h;
	}
}

/// <summary>
/// Text layout values of NGUI labels.
/// </summary>
public static class NGUIText
{
	/// <summary>
	/// Horizontal alignment of label text.
	/// </summary>
	public enum Alignment
	{
		Automatic, Left, Center, Right, Justified
	}
}

/// <summary>
/// A text widget.
/// </summary>
public class UILabel : UIWidget
{
	/// <summary>
	/// What a label does when its text does not fit.
	/// </summary>
	public enum Overflow
	{
		ShrinkContent, ClampContent, ResizeFreely, ResizeHeight
	}

	[SerializeField] private string mText = "";
	public int fontSize = 16;
	public Overflow overflowMethod;
	public NGUIText.Alignment alignment;

	public string text
	{
		get { return mText; }
		set { mText = value ?? ""; }
	}
}

/// <summary>
/// A widget drawing a named sprite of an atlas.
/// </summary>
public class UISprite : UIWidget
{
	public string spriteName = "";
}

/// <summary>
/// A widget drawing a whole texture (or the uvRect part of it).
/// </summary>
public class UITexture : UIWidget
{
	public Rect uvRect = new Rect(0f, 0f, 1f, 1f);
	public Shader shader;
}

/// <summary>
/// A group of widgets drawn together, with its own alpha and clip region.
/// </summary>
public class UIPanel : UIRect
{
	[SerializeField] private float mAlpha = 1f;
	public Vector4 baseClipRegion;

	public override float alpha
	{
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); }
	}
}

/// <summary>
/// The top of a UI hierarchy; every enabled root is in `list`.
/// </summary>
public class UIRoot : MonoBehaviour
{
	public static List<UIRoot> list = new List<UIRoot>();

	public float pixelSizeAdjustment { get { return 1f; } }

	protected virtual void OnEnable()
	{
		list.Add(this);
	}

	protected virtual void OnDisable()
	{
		list.Remove(this);
	}
}
