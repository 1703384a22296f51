/*
 * Battery indicator in the top menu: a row of charge sprites whose count can change at runtime,
 * background sprites sized to fit that row, and a drain animation. SetMaxCharges rebuilds the row
 * and layout. SetCharges colors the filled charges. DrainCharge plays a floating "-n" label, a
 * swoosh and the icon color and size tweens, then recolors through SetCharges.
 */
using UnityEngine;

public class BatteryStatus : MonoBehaviour {

	public UISprite[] bg_t_;
	public UISprite background_;
	public UISprite icon_;
	public UISprite swoosh_;
	public UISprite[] charges_;
	
	public PositionFadeText drain_label_;
	
	public Transform settings_bt_;
	
	/// <summary>
	/// Tweens on the icon, fetched in Awake; either may be missing, so DrainCharge checks them for
	/// null.
	/// </summary>
	TweenColor icon_color_;
	TweenResize icon_scaler_;
	
	//------------------------------------------------------------------------------
	void Awake() {
		icon_color_ = icon_.GetComponent<TweenColor>();
		icon_scaler_ = icon_.GetComponent<TweenResize>();
	}

	//------------------------------------------------------------------------------
	public void SetMaxCharges(int num_charges) {
		int max_charges = charges_.Length;
		// An equal count changes nothing; a smaller count destroys the surplus sprites, and a
		// larger one adds copies of the first sprite.
		if (num_charges == max_charges) return;
		
		if (num_charges < max_charges) {
			for (int i = num_charges; i < max_charges; i++) {
				if (charges_[i] != null) {
					Destroy(charges_[i].gameObject);
				}
			}
			System.Array.Resize(ref charges_, num_charges);
		} else if (num_charges > max_charges) {
			// resize
			System.Array.Resize(ref charges_, num_charges);			
			
			Transform template = charges_[0].transform;
			for (int i = max_charges; i < num_charges; i++) {
				// Each new sprite clones charges_[0], shares its parent and scale, and sits 8
				// units per index to its right, e.g. index 4 at +32 in x.
				charges_[i] = Instantiate(charges_[0]) as UISprite;
				charges_[i].name = "Charge" + i;
				charges_[i].transform.parent = template.parent;
				charges_[i].transform.localPosition = template.localPosition + new Vector3(8*i, 0, 0);
				charges_[i].transform.localScale = template.localScale;
			}
		}
		
		// Background width grows 10 per charge: 5 charges give 106, the second sprite is 2 wider,
		// and the optional third is 2 narrower.
		int sprite_width = 56+10*num_charges;
		bg_t_[0].width = sprite_width;
		bg_t_[1].width = sprite_width+2;
		if (bg_t_.Length >= 3) {
			bg_t_[2].width = sprite_width-2;
		}
		
		if (settings_bt_ != null) {
			// The settings button follows the background width: 5 charges put it at x = 822.
			settings_bt_.localPosition = new Vector3(716+sprite_width, settings_bt_.localPosition.y, 0);
		}
	}
	
	//------------------------------------------------------------------------------
	public void SetCharges(int num_charges) {
		// The background turns red when no charge is left.
		background_.color = num_charges > 0 ? UIUtils.COLOR_LBLUE : UIUtils.COLOR_RB_RED;
		for (int i = 0; i < charges_.Length; i++) {
			// For 3 charges out of 5, sprites 0 to 2 are white and 3 to 4 are blue.
			charges_[i].color = num_charges > i ? Color.white : UIUtils.COLOR_RB_BLUE;
		}
	}
	
	//------------------------------------------------------------------------------
	public void DrainCharge(int charges_left, int drain_charges) {
		// The label starts under the last remaining charge; an index out of range, e.g. -1 for 0
		// charges left, falls back to the first sprite.
		int index = charges_left - 1;
		if (index < 0 || index >= charges_.Length) {
			index = 0;
		}
		
		Vector3 start_pos = charges_[index].transform.localPosition;
		start_pos.y -= 25.0f;
		Vector3 target_pos = start_pos;
		// The label starts 25 units below that sprite and moves 50 further down and 20 to the
		// right.
		target_pos.y -= 50.0f;
		target_pos.x += 20.0f;
		
		drain_label_.SetTweenStart(start_pos);
		drain_label_.SetTweenTarget(target_pos);
		drain_label_.Init("-" + drain_charges, true);

		NGUITools.SetActive(swoosh_.gameObject, true);
		
		if (icon_color_ != null) {
			icon_color_.enabled = true;
		}
		if (icon_scaler_ != null) {
			icon_scaler_.enabled = true;
		}
		
		SetCharges(charges_left);
	}
}
