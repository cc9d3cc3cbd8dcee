// Stand-in for NGUI's widgets (UIRect, UIWidget, sprites, textures, labels, atlases, fonts) as plain state with no drawing.
using System.Collections.Generic;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	public abstract float alpha { get; set; }
}

public class UIWidget : UIRect
{
	public Color color = Color.white;
	public int depth = 0;
	/// <summary>
	/// Width and height are plain fields in this stub, so nothing clamps them to minWidth, unlike
	/// the width and height setters in NGUI.
	/// </summary>
	public int width = 100;
	public int height = 100;

	public override float alpha { get { return color.a; } set { Color c = color; c.a = value; color = c; } }
	public Vector2 localSize { get { return new Vector2(width, height); } }
	public virtual int minWidth { get { return 2; } }
}

public class UIBasicSprite : UIWidget
{
	public enum FillDirection { Horizontal, Vertical }

	public FillDirection fillDirection = FillDirection.Horizontal;
	public float fillAmount = 1f;
}

public class UISprite : UIBasicSprite
{
	public UIAtlas atlas;
	public string spriteName;

	public void MakePixelPerfect()
	{
		UISpriteData sd = atlas != null ? atlas.GetSprite(spriteName) : null;
		if (sd == null) return;
		width = sd.width;
		height = sd.height;
	}
}

public class UITexture : UIBasicSprite
{
	public Texture mainTexture;
	public Shader shader;
}

public class UILabel : UIWidget
{
	public enum Effect { None, Shadow, Outline }

	public string text = "";
	public UIFont bitmapFont;
	public Effect effectStyle = Effect.None;
	public int fontSize = 16;

	// Without glyph metrics each character is taken as half the font size wide.
	public Vector2 printedSize
	{
		get
		{
			if (string.IsNullOrEmpty(text)) return Vector2.zero;
			string[] lines = text.Split('\n');
			int longest = 0;
			foreach (string l in lines) longest = Mathf.Max(longest, l.Length);
			return new Vector2(longest * fontSize * 0.5f, lines.Length * fontSize);
		}
	}
}

public class UISpriteData
{
	public string name;
	public int x, y, width, height;
}

public class UIAtlas : MonoBehaviour
{
	public List<UISpriteData> spriteList = new List<UISpriteData>();
	public float pixelSize = 1f;
	public UIAtlas replacement;

	public UISpriteData GetSprite(string name)
	{
		if (replacement != null) return replacement.GetSprite(name);
		return spriteList.Find(s => s.name == name);
	}
}

public class UIFont : MonoBehaviour
{
	public UIAtlas atlas;
	public UIFont replacement;
}
