// Stand-in for the UniRate plug-in (asks the player to rate the app): never rated or declined;
// the prompt is accepted and not shown.
using UnityEngine;

public class UniRate : MonoBehaviour
{
	static UniRate instance_;

	public bool promptAgainForEachNewVersion;

	public static UniRate Instance
	{
		get
		{
			if (instance_ == null)
			{
				GameObject go = new GameObject("UniRate");
				DontDestroyOnLoad(go);
				instance_ = go.AddComponent<UniRate>();
			}
			return instance_;
		}
	}

	public bool ratedThisVersion { get { return false; } }
	public bool declinedThisVersion { get { return false; } }

	public void PromptIfNetworkAvailable()
	{
	}
}
