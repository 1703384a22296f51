// Sound: the game plays its music and effects through its own sound managers (the JukeboxPlayer, SoundTools
// and the AudioMixer) on the engine's AudioSources; the volumes the player sets in the options are applied,
// and the effects pause with the race while the music goes on.
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class SoundTests : EngineTests
{
	public override void Dispose()
	{
		base.Dispose();
		// Listener volume and pause are global, so they are reset for the tests that follow.
		AudioListener.volume = 1f;
		AudioListener.pause = false;
	}

	// the source the jukebox plays its music on
	static AudioSource music()
	{
		return SingletonManager.JukeboxPlayer.GetComponent<AudioSource>();
	}

	// the effects that SoundTools plays by name
	static AudioSource[] effects(string name)
	{
		// Sources without a clip are skipped before the name is compared.
		return SingletonManager.SoundTools.GetComponents<AudioSource>().Where(s => s.clip != null && s.clip.name == name).ToArray();
	}

	[Fact]
	public void TheMenuPlaysItsMusicAtTheSavedVolume()
	{
		// Set on the save before the restart. The music volume asserted after the restart shows
		// this value is kept.
		SingletonManager.SaveGame.music_volume_ = 0.6f;
		GameSteps.PlayedTheTutorial();

		Assert.Equal("DailyChallengeState", GameSteps.Restart().name);
		GameSteps.Run(1);

		AudioSource source = music();
		Assert.True(source.isPlaying);
		string[] menu_music = Directory.GetFiles(Path.Combine(Scenes.RESOURCES, "music", "Epidemic"));
		// Clip names carry no extension, so the folder's file names are compared without theirs.
		Assert.Contains(source.clip.name, menu_music.Select(Path.GetFileNameWithoutExtension));
		Assert.Equal(0.6f, source.volume, 3);
		Assert.Empty(EngineLoop.exceptions_);
	}

	[Fact]
	public void TheVolumesSetInTheOptionsAreApplied()
	{
		GameSteps.PlayedTheTutorial();
		GameSteps.Restart();
		Assert.True(GameSteps.ToMainMenu());
		GameSteps.Press("OptionsButton");
		Assert.True(GameSteps.RunUntilIn("Options"));
		OptionsUI ui = ((Options)Scenes.ActiveState()).ui_;

		// the effects' volume is the listener's; the music does not follow it
		ui.soundfx_slider_.value = 0.5f;
		GameSteps.Run(1);
		Assert.Equal(0.5f, AudioListener.volume, 3);
		// The music ignores the listener volume, so the effects slider leaves it at 1.
		Assert.True(music().ignoreListenerVolume);
		Assert.Equal(1f, music().volume, 3);

		// the box to enter a code opens with its sound
		GameSteps.Press("CodeButton");
		// Exactly one source plays the sound, and it follows the listener volume.
		Assert.Single(effects("show_info_box"), s => s.isPlaying && !s.ignoreListenerVolume);

		ui.music_slider_.value = 0.3f;
		GameSteps.Run(1);
		Assert.Equal(0.3f, music().volume, 3);
		Assert.Equal(0.5f, AudioListener.volume, 3);
		Assert.Empty(EngineLoop.exceptions_);
	}

	[Fact]
	public void TheEffectsPauseWithTheRaceAndTheMusicGoesOn()
	{
		RaceSteps.PlayedTheTutorial();
		GameSteps.Restart();
		Assert.True(GameSteps.ToMainMenu());
		RaceSteps.SelectEvent("STREET_1", 1);
		RaceSteps.StartIntro();
		RaceSteps.HoldGas();
		GameSteps.Run(30);
		Assert.False(AudioListener.pause);

		// the back key pauses the race: the listener and the effects pause, an effect asked for is not played
		Input.SetKey(KeyCode.Escape, true);
		GameSteps.Run(1);
		Input.SetKey(KeyCode.Escape, false);
		Assert.True(GameSteps.RunUntilIn("Pause"));
		Assert.True(AudioListener.pause);
		Assert.True(SingletonManager.SoundTools.getSFXPaused());
		SingletonManager.SoundTools.playSoundOneShot("premium_drop");
		// While effects are paused, a one-shot request starts no source.
		Assert.Empty(effects("premium_drop"));
		GameSteps.Run(10);
		// Ignoring the listener pause keeps the music playing through the pause.
		Assert.True(music().isPlaying && music().ignoreListenerPause);

		// resumed, the effects play again
		UICamera.Notify(SingletonManager.GameScene.pause_ui_.resume_bt_.gameObject, "OnClick", null);
		Assert.True(GameSteps.RunUntilIn("RacePlaying"));
		Assert.False(AudioListener.pause);
		SingletonManager.SoundTools.playSoundOneShot("premium_drop");
		Assert.Single(effects("premium_drop"), s => s.isPlaying);
		Assert.Empty(EngineLoop.exceptions_);
	}

	// the loop of the player's engine for its idle revs, on or off the gas
	static AudioSource engineLoop(string name)
	{
		SlotVehicle kart = SingletonManager.PlayerManager.getMainPlayer().vehicle_;
		// The search includes inactive children, because the loop not in use may be switched off.
		// Single requires exactly one source with that clip.
		return kart.transform.parent.GetComponentsInChildren<AudioSource>(true).Single(s => s.clip != null && s.clip.name == name);
	}

	[Fact]
	public void TheEngineSoundFollowsTheGasAndTheRevs()
	{
		RaceSteps.PlayedTheTutorial();
		GameSteps.Restart();
		Assert.True(GameSteps.ToMainMenu());
		RaceSteps.SelectEvent("STREET_1", 1);
		RaceSteps.StartIntro();
		AudioSource on_gas = engineLoop("KartOnIdle");
		AudioSource off_gas = engineLoop("KartOffIdle");

		// on the gas, the kart speeds up through its gears to its top revs: the on loop alone, its pitch rising
		RaceSteps.HoldGas();
		// 48 frames, 1.6 s, to get through the gears. The pitch is then compared across 6 more
		// frames.
		GameSteps.Run(48);
		Assert.True(on_gas.isPlaying && on_gas.volume > 0f);
		Assert.False(off_gas.isPlaying);
		float pitch = on_gas.pitch;
		GameSteps.Run(6);
		Assert.True(pitch < on_gas.pitch);
		pitch = on_gas.pitch;

		// off the gas, the engine slows down: the off loop alone, its pitch falling with the revs
		Input.SetTouches();
		// An empty touch list releases the gas.
		GameSteps.Run(10);
		Assert.True(off_gas.isPlaying && off_gas.volume > 0f);
		Assert.False(on_gas.isPlaying);
		Assert.True(off_gas.pitch < pitch);
		Assert.Empty(EngineLoop.exceptions_);
	}
}
