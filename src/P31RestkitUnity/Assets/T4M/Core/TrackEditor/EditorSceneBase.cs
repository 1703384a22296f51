/*
 * Drives the track editor scene: on start it registers the editor game states and enters
 * "TrackBrowser", clears all states on teardown, and on Android sends the assigned back button's
 * message when Escape is pressed.
 */
using UnityEngine;

public class EditorSceneBase : MonoBehaviour
{
    public UIButtonMessage back_button_;

    private void Start()
	{       
        setupGamestates();
        SingletonManager.GameStateManager.changeState("TrackBrowser");
	}    

    private void OnDestroy()
    {
        // Both singletons are checked because either may already be destroyed during scene
        // teardown.
        if(SingletonManager.Instance && SingletonManager.GameStateManager)
            SingletonManager.GameStateManager.clearStates();
    }


	// Update is called once per frame
	private void Update () 
	{
        if(Application.platform == RuntimePlatform.Android && back_button_ != null && Input.GetKeyDown(KeyCode.Escape))
        {
            back_button_.target.SendMessage(back_button_.functionName);
            return;
        }
	}

    private void setupGamestates()
    {
        SingletonManager.GameStateManager.createEditorStates();
    }
}
