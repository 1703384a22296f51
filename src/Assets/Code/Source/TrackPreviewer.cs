/*
 * Set puts a track (name, label and preview) in a slot, and Clear empties it; both hide the create
 * and buy overlays. ShowCreateSlot and ShowBuySlot turn one overlay on and the other off, leaving
 * the preview as it is.
 */
using UnityEngine;

// one slot of the track browser; its object is named after the shown track (or "Track_<slot>" when empty)
public class TrackPreviewer : MonoBehaviour
{
	public UILabel name_label_;
	public UITexture preview_;
	public Transform create_slot_;
	public Transform buy_slot_;

	public void Set(string trackname, byte[] image_data)
	{
		name = trackname;
		name_label_.text = trackname;

		Texture2D image = null;
		if(image_data != null)
		{
			// The 2x2 size is only a start, since LoadImage resizes the texture to the decoded
			// image.
			image = new Texture2D(2, 2);
			image.LoadImage(image_data);
		}
		preview_.mainTexture = image;

		NGUITools.SetActive(preview_.gameObject, true);
		NGUITools.SetActive(create_slot_.gameObject, false);
		NGUITools.SetActive(buy_slot_.gameObject, false);
	}

	public void ShowCreateSlot()
	{
		NGUITools.SetActive(create_slot_.gameObject, true);
		NGUITools.SetActive(buy_slot_.gameObject, false);
	}

	public void ShowBuySlot()
	{
		NGUITools.SetActive(buy_slot_.gameObject, true);
		NGUITools.SetActive(create_slot_.gameObject, false);
	}

	public void Clear(int slot_id)
	{
		name = "Track_" + slot_id;
		name_label_.text = string.Empty;
		preview_.mainTexture = null;

		NGUITools.SetActive(preview_.gameObject, false);
		NGUITools.SetActive(create_slot_.gameObject, false);
		NGUITools.SetActive(buy_slot_.gameObject, false);
	}
}
