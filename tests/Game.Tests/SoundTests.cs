// Sound: the game plays its music and effects through its own sound managers (the JukeboxPlayer, SoundTools
// and the AudioMixer) on the engine's AudioSources; the volumes the player sets in the options are applied,
// and the effects pause with the race while the music goes on.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class SoundTests : IDisposable
{
	readonly string data_path_ = Path.Combine(Path.GetTempPath(), "sound-tests-" + Guid.NewGuid().ToString("N"));

	public SoundTests()
	{
		EngineLoop.Reset();
		Application.persistentDataPath = data_path_;
		Resources.root = Scenes.RESOURCES;
		Scenes.Register();
	}

	public void Dispose()
	{
		EngineLoop.Reset();
		AudioListener.volume = 1f;
		AudioListener.pause = false;
		if (Directory.Exists(data_path_))
			Directory.Delete(data_path_, true);
	}

	// the source the jukebox plays its music on
	static AudioSource music()
	{
		return SingletonManager.JukeboxPlayer.GetComponent<AudioSource>();
	}

	// the effects that SoundTools plays by name
	static AudioSource[] effects(string name)
	{
		return SingletonManager.SoundTools.GetComponents<AudioSource>().Where(s => s.clip != null && s.clip.name == name).ToArray();
	}

	[Fact]
	public void TheMenuPlaysItsMusicAtTheSavedVolume()
	{
		SingletonManager.SaveGame.music_volume_ = 0.6f;
		GameSteps.PlayedTheTutorial();

		Assert.Equal("DailyChallengeState", GameSteps.Restart().name);
		GameSteps.Run(1);

		AudioSource source = music();
		Assert.True(source.isPlaying);
		Assert.Contains(source.clip.name, Directory.GetFiles(Path.Combine(Scenes.RESOURCES, "music", "Epidemic")).Select(Path.GetFileNameWithoutExtension));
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
		Assert.True(music().ignoreListenerVolume);
		Assert.Equal(1f, music().volume, 3);

		// the box to enter a code opens with its sound
		GameSteps.Press("CodeButton");
		Assert.Single(effects("show_info_box"), s => s.isPlaying && !s.ignoreListenerVolume);

		ui.music_slider_.value = 0.3f;
		GameSteps.Run(1);
		Assert.Equal(0.3f, music().volume, 3);
		Assert.Equal(0.5f, AudioListener.volume, 3);
		Assert.Empty(EngineLoop.exceptions_);
	}
}
