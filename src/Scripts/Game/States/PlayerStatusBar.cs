/*
 * Top-bar player card showing the name truncated to 24 characters, the level, an XP bar and either
 * a downloaded profile picture or a default one.
 */
using UnityEngine;

public class PlayerStatusBar : MonoBehaviour
{
	public UILabel name_;
	public UILabel level_;
	public UITexture player_pic_;
	public UITexture default_pic_;
	public UISprite bg_;
	public UISprite fg_;
	
	public void Init( string name, int level, float xp_percent)
	{
		name_.text = name.TruncateString(24);
		level_.text = level.ToString();

		// The bar is the background width times xp_percent minus 3, floored at 1: width 200 at 0.5
		// gives 97, and 0 gives 1.
		int newWidth = (int)(bg_.width * xp_percent)-3;
		if (newWidth <= 0) newWidth = 1;
		fg_.width = newWidth;
	}		
	
	public void UpdateUsername( string name )
	{
		name_.text = name.TruncateString( 24 );
	}
	
	public void LoadPlayerFBPicture( string fb_id )
	{
		NGUITools.SetActive(player_pic_.gameObject, 	fb_id != string.Empty);
		NGUITools.SetActive(default_pic_.gameObject, fb_id == string.Empty);
		
		// The download starts only when "PlayerSmall" is not already used by this widget, and the
		// texture's lifetime is set to KEEP_FOREVER.
		if ( fb_id != string.Empty && !ExternalTextureManager.Instance.UsesTexture("PlayerSmall", player_pic_) )
		{
			ExternalTextureManager.Instance.LoadOnlineTexture("PlayerSmall", "http://graph.facebook.com/"+fb_id+"/picture?width=46&height=46", player_pic_);
			ExternalTextureManager.Instance.SetTextureLifeTime("PlayerSmall", TextureLifetime.KEEP_FOREVER);
		}
	}
	
	public void ResetPlayerPicture()
	{
		NGUITools.SetActive(player_pic_.gameObject, false);
		NGUITools.SetActive(default_pic_.gameObject, true);
	}
	
}
