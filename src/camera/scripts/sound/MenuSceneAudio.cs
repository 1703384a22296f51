/*
 * A ScriptableObject asset holding the menu interface sound clips in a serializable
 * InterfaceSound.
 */
using System;
using UnityEngine;

public class MenuSceneAudio : ScriptableObject
{
	public InterfaceSound interface_ = new InterfaceSound();
}

[Serializable]
public class InterfaceSound
{
	public AudioClip[] upgrade_vehicle_;

	public AudioClip[] add_powerup_;

	public AudioClip buy_upgrade_;

	public AudioClip add_diamonds_loop_;

	public AudioClip purchase_diamonds_;
}
