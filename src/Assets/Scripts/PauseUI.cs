using UnityEngine;

// menu shown while the race is paused
public class PauseUI : MonoBehaviour
{
    public UIEventTrigger resume_bt_;
    public UIEventTrigger restart_bt_;
    public UIEventTrigger exit_bt_;

    public void Show()
    {
        NGUITools.SetActive(gameObject, true);
    }

    public void Hide()
    {
        NGUITools.SetActive(gameObject, false);
    }
}
