/*
 * Lays out the store's product entries in a row. CreateProductList counts active, visible products
 * and resizes the descriptor array to that count. It reuses entry 0 as a template, cloning it for
 * the rest, and fills each entry through StoreDescriptor. RemoveProductList destroys the clones
 * and keeps only the template, so it must run before the list is built again.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class StoreUI : PositionTweenedPanel
{
	// descriptors
	public StoreDescriptor	premium_clip_;
	
	public StoreDescriptor[]	premium_entries_;					// store entries

	public UIAtlas[] store_atlas_;
	
	public String[] icons_;

	/// <summary>
	/// Remembered from Show; CreateProductList uses it to choose the first entry's position.
	/// </summary>
	bool clip_available_;
	
	/// <summary>
	/// show the ui
	/// </summary>
	public void Show(bool clip_available)
	{
		NGUITools.SetActive(gameObject, true);
		
		NGUITools.SetActive( premium_clip_.gameObject, clip_available );
		
		clip_available_ = clip_available;
	}
	
	/// <summary>
	/// hide the ui
	/// </summary>
	public void Hide()
	{
		NGUITools.SetActive( gameObject, false );
	}
	
	/// <summary>
	/// create product descriptors
	/// </summary>
	public void CreateProductList(List<InAppProduct> products)
	{
		if (products == null)
			return;
		
		int valid = 0;
		for (int i = 0; i < products.Count; ++i)
		{
			if (!products[i].Active || products[i].hidden_)
				continue;

			valid++;
		}

		// With no visible product, the previous entries stay as they are.
		if (valid <= 0)
			return;
		
		if ( premium_entries_.Length != valid )
		{
			Array.Resize( ref premium_entries_, valid );
		}
		
		Transform entry_transform = premium_entries_[0].transform;
		// Example: five entries without a clip start at -480 and, 250 apart, land at -480, -230,
		// 20, 270 and 520; four start at -390, and three or fewer at -220.
		float start_pos = clip_available_ || valid <= 3 ? -220 : (valid > 4 ? -480 : -390);
		int idx = 0;
		GameObject entry = premium_entries_[0].gameObject;
		
		for (int i = 0; i < products.Count; ++i)
		{
			if( idx >= premium_entries_.Length ) break;

			if (! products[i].Active || products[i].hidden_)
				continue;

			if (idx == 0)
			{
				entry_transform.localPosition = new Vector3(start_pos, 0, 0);
			}
			else
			{
				// Array.Resize left the new slots empty, so each one is filled with a clone of the
				// template placed under the same parent.
				premium_entries_[idx] = Instantiate( premium_entries_[0] ) as StoreDescriptor;
				
				entry = premium_entries_[idx].gameObject;
				Utils.SetChild(entry, entry_transform.parent);
				premium_entries_[idx].transform.localPosition = new Vector3(start_pos + idx * 250, 0, 0);
			}
	
			premium_entries_[idx].Init (products[i]);

			if(products[i].product_type_ == InAppProduct.ProductType.COMBO_PACKAGE)
			{
				premium_entries_[idx].SetWelcomePackage(products[i].identifier_, store_atlas_[1]);
			}
			else
			{
				// Premium packages use atlas 0 and the rest atlas 1; an icon_type_ past the end of
				// icons_ falls back to icons_[0].
				premium_entries_[idx].SetIcon( 	products[i].product_type_ == InAppProduct.ProductType.PREMIUM_PACKAGE ? 
												store_atlas_[0]: store_atlas_[1],
												products[i].icon_type_ < icons_.Length ? icons_[products[i].icon_type_]: icons_[0]);
			}
			
			// The object name becomes the lookup key that Store.OnBuySelected reads back.
			entry.name = products[i].name;
			idx++;
		}
	}
	
	/// <summary>
	/// remove the product descriptors
	/// </summary>
	public void RemoveProductList()
	{
		if (premium_entries_ == null)
			return;
		
		for (int i = 1; i < premium_entries_.Length; i++)
		{
			Destroy(premium_entries_[i].gameObject);
			premium_entries_[i] = null;
		}
		Array.Resize( ref premium_entries_, 1 );
	}
}
