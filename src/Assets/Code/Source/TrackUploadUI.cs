/*
 * Shows the track being uploaded, clearing any old message, and later a coloured status message
 * for the upload.
 */
using UnityEngine;

public class TrackUploadUI : MonoBehaviour
{
	public UILabel trackname_label_;
	public UILabel message_label_;

	public void Set(string trackname)
	{
		trackname_label_.text = trackname;
		message_label_.text = string.Empty;
	}

	public void ShowUploadMessage(string message, Color color)
	{
		message_label_.text = message;
		message_label_.color = color;
	}
}
