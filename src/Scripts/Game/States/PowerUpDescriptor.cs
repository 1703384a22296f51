/*
 * Row widget for one power-up in a shop list. InitPowerUp sets the texts, price and icon, and
 * UpdatePowerUp recolours the row and switches to the icon variant with a "_1" suffix when the
 * power-up is equipped.
 */
using UnityEngine;

public class PowerUpDescriptor : MonoBehaviour 
{
	public UILabel 		name_;
	public UILabel 		price_;
	public UILabel 		num_loads_;
	public UILabel 		desc_;
	public UILabel 		free_label_;
	public UISprite 	background_;
	public UISprite 	price_icon_;
	public UISprite 	num_left_icon_;
	public UISprite		powerup_icon_;	
	public UISprite 	loads_bg_;
	public UISprite 	price_bg_;
	public GameObject 	buy_button_;
	private string		icon_name_;
	
	public void InitPowerUp(string name, string desc, string icon_name, int price, int premiumprice, bool is_permanent)
	{
		name_.text = name;
		desc_.text = desc;
		// A premium price takes precedence: premiumprice 5 with price 100 shows 5, with the
		// premium currency icon.
		price_.text = premiumprice > 0 ? premiumprice.GetFormattedNumber() : price.GetFormattedNumber();
			
		if ( price > 0 || premiumprice > 0 )
		{
			price_icon_.spriteName = premiumprice > 0 ? "PRIM_CURRENCY_TOP" : "STD_CURRENCY_TOP";
			price_icon_.MakePixelPerfect();
		}
		
		powerup_icon_.spriteName = icon_name;
		icon_name_ = icon_name;
		
		// Free means both prices are zero; the price and its icon then hide, and the free label
		// shows on a yellow badge.
		ShowFreeLabel( price == 0 && premiumprice == 0 );
	}
	
	public void UpdatePowerUp( bool equipped, string desc )
	{
		num_loads_.text = desc;
		// Alpha is saved and restored because the colour assignments overwrite it, so only the
		// tint changes.
		float a = background_.alpha;
		if ( equipped )
		{
			loads_bg_.color				= UIUtils.COLOR_LBLUE;
			background_.color 			= UIUtils.COLOR_LBLUE;
			num_loads_.color			= Color.white;
			num_left_icon_.color		= Color.white;
			powerup_icon_.spriteName	= icon_name_+"_1";			
		}
		else
		{
			loads_bg_.color 			= Color.white;
			background_.color 			= UIUtils.COLOR_RB_BLUE;
			num_loads_.color 			= UIUtils.COLOR_RB_RED;
			num_left_icon_.color		= UIUtils.COLOR_RB_RED;
			powerup_icon_.spriteName	= icon_name_;			
		}
		
		background_.alpha = a;
	}
	
	public void ShowFreeLabel( bool flag )
	{
		// Rows without a free label skip this, and their price stays visible.
		if ( null == free_label_ ) return;
		
		price_bg_.color = flag ? UIUtils.COLOR_RB_YELLOW : UIUtils.COLOR_RB_RED;
		NGUITools.SetActive(price_.gameObject, !flag);
		NGUITools.SetActive(price_icon_.gameObject, !flag);
		NGUITools.SetActive(free_label_.gameObject, flag);
	}
}
