// Stand-in for the CameraFade script (fades the screen to a colour): nothing is drawn here, so a fade
// is over at once and its finish callback, if any, is called right away.
using System;
using UnityEngine;

public class CameraFade : MonoBehaviour
{
	public static void StartAlphaFade(Color newScreenOverlayColor, bool isFadeIn, float fadeDuration, float fadeDelay, Action OnFadeFinish = null)
	{
		if (OnFadeFinish != null)
			OnFadeFinish();
	}
}
