/*
 * Styles a grid of mode cards. The title is localized from the GameObject's own name, the
 * background sprite comes from the mode colour, and the decoration sprite and its horizontal
 * offset depend on the event type.
 */
using UnityEngine;

public class ModeGridDescriptor : MonoBehaviour 
{
	public GameObject 	mode_prefab_;	
	public UILabel 		name_;
	public UISprite 	grid_bg_;
	public UISprite 	grid_deco_;
	
	public void Init( EventTypes mode_type )
	{
		name_.text = Localization.Get(base.gameObject.name);
		grid_bg_.spriteName = UIUtils.getModeColour( mode_type );
		
		switch ( mode_type )
		{
		case EventTypes.RALLY_SERIES:
			grid_deco_.spriteName = "main_zier_rally";
			grid_deco_.transform.localPosition = new Vector3(grid_deco_.transform.localPosition.x + 47.0f, grid_deco_.transform.localPosition.y, 0.0f);
			break;
			
		case EventTypes.V8_SERIES:
			grid_deco_.spriteName = "main_zier_v8";
			grid_deco_.transform.localPosition = new Vector3(grid_deco_.transform.localPosition.x + 20.0f, grid_deco_.transform.localPosition.y, 0.0f);
			break;
			
		default:
			grid_deco_.spriteName = "main_zier_formel";
			break;
		}
		
		// scale the background grid
		int   num_modes		= base.gameObject.GetComponentsInChildren<ModeDescriptor>().Length;
		// Height grows by 146 per card plus 34 padding, capped at three cards: one card gives 180,
		// and three or more give 472.
		if ( num_modes > 3 ) num_modes = 3;
		float bg_height		= 34 + (num_modes)*146;
		
		grid_bg_.transform.localScale = new Vector3( grid_bg_.transform.localScale.x, bg_height, 0.0f);
	}  
}
