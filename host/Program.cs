// The start of the game: does what Unity does when the game starts. It builds the first scene, steps frames
// and prints the game's log until the game's state machine has entered its first state.
// usage: Host [--data FOLDER] [--resources FOLDER]
//   --data       Application.persistentDataPath, the save game's folder (else PERSISTENT_DATA_PATH, else ./persistent)
//   --resources  Resources.root, the text assets (else UNITY_RESOURCES, else the Resources folder beside the program)
using System;
using UnityEngine;

public static class Program
{
	const int MAX_FRAMES = 30 * 60;     // a minute of game time
	const string USAGE = "usage: Host [--data FOLDER] [--resources FOLDER]";

	public static int Main(string[] args)
	{
		if (Environment.GetEnvironmentVariable("UNITY_RESOURCES") == null)
			Resources.root = Scenes.RESOURCES;

		for (int i = 0; i < args.Length; i += 2)
		{
			string value = i + 1 < args.Length ? args[i + 1] : null;
			if (args[i] == "--data" && value != null)
				Application.persistentDataPath = value;
			else if (args[i] == "--resources" && value != null)
				Resources.root = value;
			else
			{
				Console.Error.WriteLine(USAGE);
				return 2;
			}
		}

		StaticDbg.DEBUG_LOG_ENABLED_ = true;

		Scenes.Register();
		Scenes.BuildFirstScene();

		GameState state = Scenes.RunToFirstState(MAX_FRAMES);
		if (state == null)
		{
			Console.Error.WriteLine("The game did not enter its first state within " + MAX_FRAMES + " frames.");
			return 1;
		}

		Console.WriteLine("The game entered its first state: " + state.name + " (frame " + Time.frameCount + ")");
		return 0;
	}
}
