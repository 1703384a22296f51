/*
 * Shows a track's name, owner and preview; with no image data the preview is cleared, otherwise
 * the bytes load into a new texture.
 */
using UnityEngine;

public class TrackOverviewUI : MonoBehaviour
{
	public UILabel trackname_label_;
	public UILabel username_label_;
	public UITexture preview_;

	public void Set(string trackname, string username, byte[] image_data)
	{
		trackname_label_.text = trackname;
		username_label_.text = username;

		Texture2D image = null;
		if(image_data != null)
		{
			image = new Texture2D(2, 2);
			image.LoadImage(image_data);
		}
		preview_.mainTexture = image;
	}
}
