/*
 * Fills one store entry from an InAppProduct. Init sets the name, price, amount, type icon, border
 * colour and offer text, and chooses which buy button shows. StoreUI then calls either SetIcon or,
 * for combo packages, SetWelcomePackage, which adds the vehicle, cash and diamond contents of the
 * welcome or xmas promotion. Entries are cloned from one template, so Init resets the border
 * height that SetWelcomePackage may raise.
 */
using UnityEngine;

/// <summary>
/// Description for products of the store & menu ui
/// </summary>
public class StoreDescriptor : MonoBehaviour
{
	public UILabel		name_;						// product name
	public UILabel		amount_;					// product amount (diamonts/keys/car/parts)
	public UILabel 		price_;						// real cash price for the pack

	public UILabel		conversion_price_;			// conversion price
	public UILabel		special_offer_;				// special offer text

	public UILabel[]	welcome_package_;			// welcome/xmas package additional contents
	
	public UISprite		amount_icon_;				// sprite for the amount
	public UISprite		type_icon_;					// sprite for the type (premium (gold)/standard(silver))
	public UISprite		top_border_;				// top border sprite for the pack
	public UISprite		bottom_border_;				// bottom border sprite for the pack

	public GameObject[]		button_type_;			// normal buy button or conversion button according to product type


	/// <summary>
	/// Init description with the given product
	/// </summary>
	public void Init(InAppProduct product)
	{
		int amount = product.amount_;
		
		name_.text			= product.name_;
		price_.text 		= product.FormatedPrice;
		amount_.text		= Utils.GetFormattedNumber( amount );
		if(product.product_type_ == InAppProduct.ProductType.PREMIUM_PACKAGE)
		{
			// Premium package amounts get an "x" suffix after the formatted number.
			amount_.text += "x";
		}
		
		// The whole amount group is hidden for products with an amount of zero or less.
		NGUITools.SetActive(amount_.transform.parent.gameObject, amount > 0);
	
		if(welcome_package_ != null && welcome_package_.Length > 0)
		{
			NGUITools.SetActive( welcome_package_[0].transform.parent.gameObject, (product.product_type_ == InAppProduct.ProductType.COMBO_PACKAGE) );
		}
		
		// Only currency products get the standard icon; premium and combo packages both get the
		// premium one.
		type_icon_.spriteName 	= product.product_type_ == InAppProduct.ProductType.CURRENCY ? "STD_CURRENCY_TOP" : "PRIM_CURRENCY_TOP";
		top_border_.color		= product.product_type_ == InAppProduct.ProductType.COMBO_PACKAGE ? UIUtils.COLOR_RB_RED : UIUtils.COLOR_RB_BLUE;
		bottom_border_.height	= 218;
		
		setButtonType( product );
		SetOfferDescription( product.percent_reduced_ );
	}
	
	/// <summary>
	/// set offer text
	/// </summary>
	public void SetOfferDescription(int percent_off)
	{	
		// For zero or negative percentages the offer group is hidden and its text is left as it
		// was.
		NGUITools.SetActive(special_offer_.transform.parent.gameObject, percent_off > 0);
		
		if(percent_off <= 0)
			return;
		
		string text = Localization.Get("LB_PRICE_OFF");
		// The localized text's "%1" placeholder receives the percent value.
		text = text.Replace("%1",percent_off.ToString());
		special_offer_.text = text;
	}
	
	/// <summary>
	/// sets the amount icon
	/// </summary>
	public void SetIcon(UIAtlas atlas, string spritename)
	{
		amount_icon_.atlas = atlas;
		amount_icon_.spriteName = spritename;
		// The bike combo icon is drawn 400 high, all others 430.
		amount_icon_.height = spritename == "STORE_COMBO_bike" ? 400 : 430;
	}
	
	/// <summary>
	/// create description for the welcome/xmas package
	/// </summary>
	public void SetWelcomePackage(string package_id, UIAtlas atlas)
	{
		GameState state = SingletonManager.GameStateManager.getState("PromotionState");
		if(state == null) 
			return;
		
		PromotionDescription promo = ((PromotionState)state).promotion_;
		
		int cash 			= 0;
		int premium 		= 0;
		int percentage 		= 0;
		string veh_name 	= string.Empty;
		
		// Any identifier containing "xmas" uses the xmas promotion fields; every other id uses the
		// welcome fields.
		if (package_id.Contains("xmas"))
		{
			VehicleDescription veh 		= SingletonManager.MenuScene.GetVehicleDescription( promo.xmas_vehicle_);
			if(veh) veh_name = veh.name_;
			
			cash 		= promo.xmas_cash_;
			premium 	= promo.xmas_premium_;
			// The reduction is stored as a fraction and rounded up: 0.25 becomes 25, 0.333 becomes
			// 34.
			percentage 	= Mathf.CeilToInt(promo.xmas_reduc_ * 100.0f);	
			
			SetIcon(atlas, "STORE_COMBO_winter");
		}
		else
		{
			VehicleDescription veh 		= SingletonManager.MenuScene.GetVehicleDescription( promo.welcome_vehicle_ );
			if(veh) veh_name = veh.name_;
			
			cash 		= promo.welcome_cash_;
			premium 	= promo.welcome_premium_;
			percentage 	= Mathf.CeilToInt(promo.welcome_reduc_ * 100.0f);	
			
			SetIcon(atlas, "STORE_COMBO_bike");
		}
		
		SetOfferDescription(percentage);
		
		// Needs at least three labels, in this order: vehicle, cash and premium.
		welcome_package_[0].text = veh_name != string.Empty ? "+" + veh_name : string.Empty;
		
		if(cash > 0)
		{
			welcome_package_[1].text = Utils.GetFormattedNumber(cash);
		}else
		{
			// A zero amount hides that row's parent group.
			NGUITools.SetActive(welcome_package_[1].transform.parent.gameObject, false);
		}
		
		if(premium > 0)
		{
			welcome_package_[2].text = Utils.GetFormattedNumber(premium);
		}else
		{
			NGUITools.SetActive(welcome_package_[2].transform.parent.gameObject, false);
		}
		
		// The bottom border grows to 245 when a vehicle line is shown.
		bottom_border_.height = (veh_name != string.Empty ? 245 : 218);
	}
	
	void setButtonType(InAppProduct product)
	{
		// Needs both buttons: index 0 is the normal buy button, index 1 the diamond conversion
		// button.
		if (button_type_ == null || button_type_.Length <= 1 || SingletonManager.GameConfig == null)
			return;

		if (product.product_type_ == InAppProduct.ProductType.CURRENCY)
		{
			NGUITools.SetActive(button_type_[0], false);
			NGUITools.SetActive(button_type_[1], true);

			int cash_diamond_ratio_ = 1;
			if (SingletonManager.GameConfig != null)
				cash_diamond_ratio_ = SingletonManager.GameConfig.cash_diamond_ratio_;

			// Same formula as Store.buyProduct: 5000 cash at ratio 100 with 20 percent off shows
			// 40 with the "x" suffix, from ceil(50 × 0.8).
			int conversion_price = Mathf.CeilToInt((float)product.amount_ / cash_diamond_ratio_);
			if (product.percent_reduced_ > 0)
			{
				conversion_price = Mathf.CeilToInt( conversion_price * ((100 - product.percent_reduced_) / 100.0f) );
			}

			conversion_price_.text	=  Utils.GetFormattedNumber( conversion_price ) + "x";
		}
		else
		{
			NGUITools.SetActive(button_type_[1], false);
			NGUITools.SetActive(button_type_[0], true);
		}
	}
}
