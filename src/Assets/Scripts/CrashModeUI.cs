/*
 * Crash-mode HUD holding labels for the total and current points.
 */
using UnityEngine;

public class CrashModeUI : GameModeUI
{
	public UILabel total_points_;
	public UILabel current_points_;
}
