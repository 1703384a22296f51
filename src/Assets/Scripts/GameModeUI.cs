/*
 * Base HUD shared by the mode screens, holding an info popup and a performance label.
 */
using UnityEngine;

public class GameModeUI : MonoBehaviour
{
    public InfoPopup popup_;
    public UILabel performance_desc_;
}
