// Stand-in for NGUI: widgets (UIWidget, UILabel, UISprite, UITexture), UIAtlas, UIPanel and UIRoot; they keep what is set on them.
using System.Collections.Generic;
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public Color color = Color.white;
	public int depth;
	public int width = 100;
	public int height = 100;

	public float alpha
	{
		get { return color.a; }
		set { color.a = value; }
	}

	public Transform cachedTransform { get { return transform; } }

	// Nothing to measure in the stand-in: the size stays as set.
	public virtual void MakePixelPerfect()
	{
	}
}

public class UILabel : UIWidget
{
	// The stand-in's estimate of the glyph height, for printedSize.
	const int font_size_ = 16;

	string text_ = "";

	public string text
	{
		get { return text_; }
		set { text_ = value ?? ""; }
	}

	// Estimated: half a font size per character, one font size per line.
	public Vector2 printedSize
	{
		get
		{
			string[] lines = text_.Split('\n');
			int longest = 0;
			foreach (string line in lines)
				longest = Mathf.Max(longest, line.Length);
			return new Vector2(longest * font_size_ * 0.5f, lines.Length * font_size_);
		}
	}
}

public class UISprite : UIWidget
{
	public UIAtlas atlas;
	public string spriteName;
}

public class UITexture : UIWidget
{
	public Texture mainTexture;
	public Material material;
}

public class UIAtlas : MonoBehaviour
{
}

public class UIPanel : MonoBehaviour
{
	float alpha_ = 1f;

	public int depth;
	public Vector2 clipOffset;

	public float alpha
	{
		get { return alpha_; }
		set { alpha_ = Mathf.Clamp01(value); }
	}
}

public class UIRoot : MonoBehaviour
{
	public enum Scaling
	{
		Flexible,
		Constrained,
		ConstrainedOnMobiles,
	}

	public static List<UIRoot> list = new List<UIRoot>();

	public Scaling scalingStyle = Scaling.Flexible;
	public int manualHeight = 720;

	// The height of the UI in virtual pixels: the screen's when flexible, else the chosen one.
	public int activeHeight { get { return scalingStyle == Scaling.Flexible ? Screen.height : manualHeight; } }

	void OnEnable()
	{
		list.Add(this);
	}

	void OnDisable()
	{
		list.Remove(this);
	}
}
