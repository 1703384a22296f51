// The start and the end of each test of the engine: each test starts the game anew (the engine's objects are
// gone, so the game's SingletonManager finds its managers destroyed and makes them again, as it does on a
// restart), with its save in a folder of its own that goes with the test.
using System;
using System.IO;
using UnityEngine;

public abstract class EngineTests : IDisposable
{
	protected readonly string data_path_;

	protected EngineTests()
	{
		// A folder of its own for each test object, under the temp folder: the test class's name
		// and a new guid without dashes, so no two tests share a save.
		data_path_ = Path.Combine(Path.GetTempPath(), GetType().Name + "-" + Guid.NewGuid().ToString("N"));
		EngineLoop.Reset();
		Application.persistentDataPath = data_path_;
		Resources.root = Scenes.RESOURCES;
		Scenes.Register();
	}

	public virtual void Dispose()
	{
		EngineLoop.Reset();
		// Removed with everything in it; a test that never saved leaves no folder, hence the
		// check.
		if (Directory.Exists(data_path_))
			Directory.Delete(data_path_, true);
	}
}
