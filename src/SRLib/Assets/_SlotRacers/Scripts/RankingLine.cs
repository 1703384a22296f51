/*
 * One row of a ranking list. Set writes the rank, the name cut to 20 characters and the result,
 * then manages the picture. With a picture path it loads an online texture into pic_ and hides the
 * default copy. Without one it shows that copy instead, if it exists. setHighlighted shows the
 * highlight object and colours all three labels.
 */
using UnityEngine;

public class RankingLine : MonoBehaviour
{
	public UILabel rank_;
	public UILabel name_;
	public UILabel result_;
	public UITexture pic_;
	public GameObject highlight_;
	
	private GameObject defaupic_; //This is a copy of the popup pic_ prefab with default texture

	public void Set (string rank, string name, string result, string pic_path, bool set_highlighted)
	{
		rank_.text = rank;
		name_.text = Utils.TruncateString(name, 20); //Players on facebook will likely display their entire name with first & last names. We want to cap to display space we have.
		result_.text = result;

		if(!gameObject.activeSelf)
		{
			NGUITools.SetActive(gameObject, true);		
		}


		// The highlighted row always uses the texture key "PlayerSmall"; other rows use the name
		// plus "Small".
		string texture_name = set_highlighted ? "PlayerSmall" : name + "Small";
		if(!string.IsNullOrEmpty(pic_path))
		{
			// A load starts only when the manager is not already using this texture on pic_. A
			// highlighted row's texture lasts for the scene.
			if(!ComponentSingleton<ExternalTextureManager>.Instance.UsesTexture(texture_name, pic_))
			{
				// The copy is made before the load replaces the texture, so it keeps the default
				// picture. It is created only once.
				if(defaupic_ == null)
	    		{
	    			defaupic_ = (GameObject)Instantiate(pic_.gameObject);
	    			Utils.SetChild(defaupic_, pic_.transform.parent, true);
	    		}	 
			
				ComponentSingleton<ExternalTextureManager>.Instance.LoadOnlineTexture( texture_name, "http://graph.facebook.com/" + pic_path + "/picture?width=46&height=46", pic_);
				ComponentSingleton<ExternalTextureManager>.Instance.SetTextureLifeTime(texture_name, set_highlighted ? TextureLifetime.SCENE : TextureLifetime.DEFAULT);
			}  

			NGUITools.SetActive(pic_.gameObject, true);
			if(defaupic_ != null)
			{
				NGUITools.SetActive(defaupic_, false);
			}  			
		}
		else
		{
			// If no copy has been made yet, pic_ is left as it is.
			if(defaupic_ != null)
			{
				NGUITools.SetActive(defaupic_, true);
				NGUITools.SetActive(pic_.gameObject, false);
			}
		}
		

		setHighlighted(set_highlighted);
	}
	
	private void setHighlighted(bool flag)
	{
		NGUITools.SetActive(highlight_, flag);
		Color text_color = flag ? Color.white : UIUtils.COLOR_RB_BLUE;
		rank_.color = text_color;
		name_.color = text_color;
		result_.color = text_color;
	}
}
