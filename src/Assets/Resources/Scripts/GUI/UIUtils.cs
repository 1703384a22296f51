/*
 * Static UI helpers: preset colours, a blinking-label effect, coroutines that load an image from a
 * URL or a local file into one or several UITextures, and a lookup from event type to a background
 * name.
 */
using UnityEngine;
using System.Collections;

public class UIUtils : object
{
	
	public static Color COLOR_LBLUE			= new Color( 0.1254902f, 0.5647059f, 0.8117647f	); //(32,144,207)		LBlue
	public static Color COLOR_GREY_BLUE 	= new Color( 0.19607843f, 0.27450982f, 0.3529412f); //(50,70,90)		GreyBlue
	public static Color COLOR_RB_BLUE		= new Color( 0.00000000f, 0.07843137f, 0.21176471f); //(0,20,54)		RBBlue
	public static Color COLOR_RB_YELLOW 	= new Color( 0.96862745f, 0.80392160f, 0.08235294f); //(247,205,21)	RBY
	public static Color COLOR_RB_RED		= new Color( 0.85882354f, 0.00000000f, 0.25490198f); //(219,0,65)		RBR
	public static Color COLOR_BUTTON_PRESSED= new Color( 0.5882353f , 0.5882353f , 0.5882353f); //(150,150,150)		Button pressed
	public static Color COLOR_CUP_MODE		= new Color( 0.13725491f, 0.27450982f, 0.5019608f); //(35,70,128)		Dark blue
	public static Color COLOR_RIVALS_MODE	= new Color( 0.3764706f, 0f, 0.07058824f); //(96,0,18)		Bordeaux
	public static Color COLOR_ELIMINATION_MODE = new Color( 0.5686275f, 0.1764706f, 0f); //(145,45,0)			Dark orange
	
	/// <summary>
	/// Tints the label and adds a TweenAlpha that ping-pongs towards 0.2 and back every 0.7 seconds
	/// with ease-in-out. Each call adds another such component.
	/// </summary>
	public static void convertToBlinkingText( UILabel label, Color blink_color )
	{
		label.color = blink_color;
		
		TweenAlpha alpha		= label.gameObject.AddComponent<TweenAlpha>();
        alpha.duration			= 0.7f;
		alpha.to				= 0.2f;
		alpha.method			= UITweener.Method.EaseInOut;
		alpha.style				= UITweener.Style.PingPong;
	}

	
	public static IEnumerator setExternalImageToUITexture(string path, UITexture ui_texture, bool local_source)
	{
		if (ui_texture != null) {
			
			if (local_source)
				path = "file://" + path;
			
			WWW www = new WWW(path);
			yield return www;
			
			Texture2D tex = null;
			
			// check for errors
			if ( www.error == null || www.error.Length <= 0)
			{
				// A null or empty error string counts as success. On failure the texture keeps its
				// current image and only the download is disposed.
				Vector3 size = ui_texture.transform.localScale;
				tex = ui_texture.mainTexture as Texture2D;
				// The texture size comes from the UITexture's local scale truncated to int, so a
				// scale of (128.7, 64, 1) gives 128x64. An existing Texture2D of exactly that size
				// is reused; otherwise a new ARGB32 texture without mipmaps is created.
				if (tex == null || tex.height != (int)size.y || tex.width != (int)size.x)
				{
					tex = new Texture2D((int)size.x, (int)size.y, TextureFormat.ARGB32, false);
				}
				
				www.LoadImageIntoTexture(tex);
				ui_texture.mainTexture = null; // Force the new texture to be assigned
				ui_texture.mainTexture = tex;
			}
			
			if(www != null)
				www.Dispose();
			
			tex = null;
			www = null;
		}
		else
			StaticDbg.__LOG("ui_texture == null");
		
	}
	
	
	
	
	/// <summary>
	/// Downloads the same way as the single-texture version. The size and any reused texture come
	/// from element 0 only, and the one loaded Texture2D is then shared by every element.
	/// </summary>
	public static IEnumerator setExternalImageToUITexture(string path, UITexture[] ui_textures, bool local_source)
	{
		if (ui_textures[0] != null) {
 		
			if (local_source)
				path = "file://" + path;
			
			WWW www = new WWW(path);
			yield return www;
			
			Texture2D tex = null;
			
			// check for errors
			if (www.error == null || www.error.Length <= 0)
			{
				Vector3 size = ui_textures[0].transform.localScale;
				tex = ui_textures[0].mainTexture as Texture2D;
				if (tex == null || tex.height != (int)size.y || tex.width != (int)size.x)
				{
					tex = new Texture2D((int)size.x, (int)size.y, TextureFormat.ARGB32, false);
				}
				
				www.LoadImageIntoTexture(tex);
				for ( int i = 0; i < ui_textures.Length; i++ )
				{
					ui_textures[i].mainTexture = null; // Force the new texture to be assigned
					ui_textures[i].mainTexture = tex;
				}
			}
			
			if(www != null)
				www.Dispose();
			
			tex = null;
			www = null;
		}
		else
			StaticDbg.__LOG("ui_texture == null");
		
	}

	/// <summary>
	/// Rally and V8 series each map to their own background name; every other event type falls back
	/// to the light-blue one.
	/// </summary>
	public static string getModeColour(EventTypes mode_type)
	{
		switch(mode_type)
		{
		case EventTypes.RALLY_SERIES:			return "bg_orange";
		case EventTypes.V8_SERIES:				return "bg_red";
		default: 								return "bg_light_blue";
		}
	}
}
