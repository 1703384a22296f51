// The save game: what the player earns and changes is saved in Application.persistentDataPath and comes back
// when the game is started again; a save that cannot be read starts a new game, a save of an older version
// keeps its progress, and the player can reset the save. Signed in to Play Game Services, the save is kept in
// the cloud too, and the game on another device offers it.
using System;
using System.IO;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class SaveGameTests : EngineTests
{
	string SaveFile { get { return Path.Combine(data_path_, "savegame.dat"); } }

	public override void Dispose()
	{
		// Service sign-in and the second device's folder outlive a test, so they are cleared here.
		// The folder is deleted recursively because it holds a save.
		base.Dispose();
		PlayGameServices.ResetForTest();
		if (Directory.Exists(data_path_ + "-other"))
			Directory.Delete(data_path_ + "-other", true);
	}

	// the game as the player left it: past the tutorial, with some cash
	void writeSave(int cash)
	{
		SaveGame save = SingletonManager.SaveGame;
		save.setTutorialScreenShown(TutorialScreens.CAREER_START_SCREEN);
		save.current_cash_ = cash;
		// The save is written to the device here, not only changed in memory.
		ComponentSingleton<ManagedSaveData>.Instance.Save();
	}

	// from the main menu into the options
	static OptionsUI toOptions()
	{
		Assert.True(GameSteps.ToMainMenu());
		GameSteps.Press("OptionsButton");
		Assert.True(GameSteps.RunUntilIn("Options"));
		// The cast expects the active state to be Options, as the wait above ensures.
		return ((Options)Scenes.ActiveState()).ui_;
	}

	[Fact]
	public void TheVolumesSetInTheOptionsComeBackAfterARestart()
	{
		GameSteps.PlayedTheTutorial();
		GameSteps.Restart();
		OptionsUI ui = toOptions();
		ui.music_slider_.value = 0.3f;
		ui.soundfx_slider_.value = 0.5f;
		GameSteps.Press("BackButton");
		Assert.True(GameSteps.RunUntilIn("MainMenu"));

		// A save past the tutorial opens with the daily challenge, not the tutorial race.
		Assert.Equal("DailyChallengeState", GameSteps.Restart().name);

		Assert.Equal(0.3f, SingletonManager.JukeboxPlayer.music_volume_, 3);
		Assert.Equal(0.5f, SingletonManager.SoundTools.getSoundVolume(), 3);
		ui = toOptions();
		Assert.Equal(0.3f, ui.music_slider_.value, 3);
		Assert.Equal(0.5f, ui.soundfx_slider_.value, 3);
		Assert.Empty(EngineLoop.exceptions_);
	}

	[Fact]
	public void ResettingTheSaveInTheOptionsStartsANewGame()
	{
		writeSave(5000);
		GameSteps.Restart();
		toOptions();

		GameSteps.Press("ResetButton");

		Assert.True(GameSteps.RunUntil(() => GameSteps.StateIs("RaceStart")));
		Assert.Equal(GameModeTypes.TUTORIAL, SingletonManager.GameScene.gamemode_.type_);
		Assert.Equal(0, SingletonManager.SaveGame.current_cash_);

		// the reset save is the one on the device
		Assert.Equal("RaceStart", GameSteps.Restart().name);
		Assert.Equal(0, SingletonManager.SaveGame.current_cash_);
		Assert.Empty(EngineLoop.exceptions_);
	}

	[Fact]
	public void ADamagedOrPreReleaseSaveStartsANewGame()
	{
		writeSave(5000);
		byte[] save = File.ReadAllBytes(SaveFile);

		// cut off in the middle of writing
		File.WriteAllBytes(SaveFile, save[..(save.Length / 2)]);
		Assert.Equal("RaceStart", GameSteps.Restart().name);
		Assert.Equal(0, SingletonManager.SaveGame.current_cash_);
		Assert.False(SingletonManager.SaveGame.wasTutorialScreenShown(TutorialScreens.CAREER_START_SCREEN));

		// written by a debug build before the release version
		BitConverter.GetBytes(SaveGame.RELEASE_VERSION - 1).CopyTo(save, 0);
		File.WriteAllBytes(SaveFile, save);
		Assert.Equal("RaceStart", GameSteps.Restart().name);
		Assert.Equal(0, SingletonManager.SaveGame.current_cash_);
		Assert.Empty(EngineLoop.exceptions_);
	}

	[Fact]
	public void ASaveOfAnOlderVersionKeepsItsProgress()
	{
		// the game of version 1.9 wrote its save
		int current = SaveGame.CURRENT_VERSION;
		// The version is static. Restoring it in finally stops later tests from writing
		// old-version saves even if this one fails.
		SaveGame.CURRENT_VERSION = SaveGame.v1_9_VERSION;
		try
		{
			SingletonManager.SaveGame.has_created_challenge_ = true;
			SingletonManager.SaveGame.xmas_package_presented_ = true;
			writeSave(5000);
		}
		finally
		{
			SaveGame.CURRENT_VERSION = current;
		}

		// The old save is read by the game at its current version.
		Assert.Equal("DailyChallengeState", GameSteps.Restart().name);

		SaveGame save = SingletonManager.SaveGame;
		Assert.Equal(5000, save.current_cash_);
		Assert.True(save.has_created_challenge_);
		Assert.True(save.xmas_package_presented_);
		Assert.Empty(EngineLoop.exceptions_);
	}

	[Fact]
	public void ACloudSaveOfAnotherDeviceIsOfferedByTheGameAndTaken()
	{
		// signed in to Play Game Services, the game keeps the player's save in the cloud too
		PlayGameServices.SignInForTest("1001", "Racer");
		writeSave(5000);
		GameSteps.Restart();
		Assert.True(GameSteps.ToMainMenu());

		// his other device, with a save of its own: the cloud's is offered; he takes it, and is asked if he is sure
		EngineLoop.Reset();
		Application.persistentDataPath = data_path_ + "-other";
		PlayGameServices.SignInForTest("1001", "Racer");
		writeSave(100);
		Assert.Equal("CloudSyncState", GameSteps.Restart().name);
		Messagebox box = SingletonManager.MenuScene.top_menu_.message_box_;
		Assert.True(GameSteps.RunUntil(() => box.Active && box.header_[0].text == "LB_CLOUDSAVE_DETECTED"));
		// The second button accepts the cloud save, and on the next message confirms the
		// overwrite.
		UICamera.Notify(box.button_msg_[1].gameObject, "OnClick", null);
		Assert.True(GameSteps.RunUntil(() => box.Active && box.msgs_[0].text == "LB_OVERWRITE_LOCALSAVE"));
		UICamera.Notify(box.button_msg_[1].gameObject, "OnClick", null);
		Assert.True(GameSteps.RunUntilIn("MainMenu"));
		Assert.Equal(5000, SingletonManager.SaveGame.current_cash_);

		// it is the save on this device now, and not offered again
		Assert.Equal("DailyChallengeState", GameSteps.Restart().name);
		Assert.Equal(5000, SingletonManager.SaveGame.current_cash_);
		Assert.Empty(EngineLoop.exceptions_);
	}
}
