// Stand-in for the Unity engine: Resources. Assets come from files under Resources.root (text files become
// TextAssets, PNG/JPEG files Texture2Ds with their size, sound files AudioClips) or from objects a host added
// with Resources.Add. Both root and Add are the stand-in's own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly string[] text_ = { ".txt", ".bytes", ".csv", ".json", ".xml", ".html", ".htm", ".yaml", ".fnt" };
		static readonly string[] image_ = { ".png", ".jpg", ".jpeg" };
		static readonly string[] sound_ = { ".wav", ".mp3", ".ogg" };

		static string root_;
		static readonly List<KeyValuePair<string, Object>> added_ = new List<KeyValuePair<string, Object>>();
		static readonly Dictionary<string, Object> loaded_ = new Dictionary<string, Object>();

		// The folder of the game's resources: set by the host, else the environment variable UNITY_RESOURCES,
		// else the folder "Resources" in the working directory.
		public static string root
		{
			get { return root_ ?? Environment.GetEnvironmentVariable("UNITY_RESOURCES") ?? Path.Combine(Directory.GetCurrentDirectory(), "Resources"); }
			set { root_ = value; }
		}

		// Makes an object (a prefab, a ScriptableObject, a clip...) loadable under a path, as if it were an asset there;
		// it takes the place of one added there before.
		public static void Add(string path, Object asset)
		{
			added_.RemoveAll(e => e.Key == Normalize(path));
			added_.Add(new KeyValuePair<string, Object>(Normalize(path), asset));
		}

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

		// Not found: null, except that a texture, sound clip, material or mesh asked for by type gets a blank
		// placeholder named after the path (the game's art and sound are not part of the stand-in).
		public static Object Load(string path, Type systemTypeInstance)
		{
			string key = Normalize(path);
			foreach (var entry in added_)
				if (entry.Key == key && !Object.IsNull(entry.Value) && systemTypeInstance.IsInstanceOfType(entry.Value))
					return entry.Value;
			string file = FindFile(key);
			if (file != null)
			{
				Object asset = FromFile(file);
				if (asset != null && systemTypeInstance.IsInstanceOfType(asset))
					return asset;
			}
			string name = key.Substring(key.LastIndexOf('/') + 1);
			if (systemTypeInstance == typeof(Texture) || systemTypeInstance == typeof(Texture2D))
				return new Texture2D(2, 2) { name = name };
			if (systemTypeInstance == typeof(AudioClip))
				return new AudioClip(name, 0f);
			if (systemTypeInstance == typeof(Material))
				return new Material(Shader.Find("Diffuse")) { name = name };
			if (systemTypeInstance == typeof(Mesh))
				return new Mesh { name = name };
			return null;
		}

		// Everything of the type in the folder and below it.
		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			string key = Normalize(path);
			var found = new List<Object>();
			foreach (var entry in added_)
				if ((key.Length == 0 || entry.Key == key || entry.Key.StartsWith(key + "/")) && !Object.IsNull(entry.Value) && systemTypeInstance.IsInstanceOfType(entry.Value))
					found.Add(entry.Value);
			string folder = FindPath(key);
			if (folder != null)
			{
				foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
				{
					Object asset = Kind(file) != null ? FromFile(file) : null;
					if (asset != null && systemTypeInstance.IsInstanceOfType(asset))
						found.Add(asset);
				}
			}
			return found.ToArray();
		}

		// Every object: those in the scenes (also inactive ones), their components, and the assets made.
		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			var all = new List<Object>();
			foreach (GameObject go in GameObject.all_)
			{
				all.Add(go);
				all.AddRange(go.components_);
			}
			all.AddRange(AssetList.Live());
			all.AddRange(added_.Select(e => e.Value).Where(o => !Object.IsNull(o)));
			return all.Where(o => type.IsInstanceOfType(o)).Distinct().ToArray();
		}

		// The next Load of its file makes a new object.
		public static void UnloadAsset(Object assetToUnload)
		{
			foreach (var entry in loaded_.Where(e => ReferenceEquals(e.Value, assetToUnload)).ToArray())
				loaded_.Remove(entry.Key);
		}

		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true }; }

		static string Normalize(string path) { return (path ?? "").Replace('\\', '/').Trim('/'); }

		static string Kind(string file)
		{
			string ext = Path.GetExtension(file).ToLowerInvariant();
			if (text_.Contains(ext))
				return "text";
			if (image_.Contains(ext))
				return "image";
			if (sound_.Contains(ext))
				return "sound";
			return null;
		}

		static Object FromFile(string file)
		{
			if (loaded_.TryGetValue(file, out Object asset) && !Object.IsNull(asset))
				return asset;
			string name = Path.GetFileNameWithoutExtension(file);
			switch (Kind(file))
			{
				case "text":
					asset = new TextAsset(File.ReadAllBytes(file));
					break;
				case "image":
					var texture = new Texture2D(2, 2);
					texture.LoadImage(File.ReadAllBytes(file));
					asset = texture;
					break;
				default:
					asset = new AudioClip(name, 0f);
					break;
			}
			asset.name = name;
			loaded_[file] = asset;
			return asset;
		}

		// The asset file of a path (its name without the extension), or the folder of a path; names match in any case.
		static string FindFile(string key)
		{
			string folder = FindPath(key.Contains('/') ? key.Substring(0, key.LastIndexOf('/')) : "");
			if (folder == null)
				return null;
			string name = key.Substring(key.LastIndexOf('/') + 1);
			return Directory.GetFiles(folder)
				.Where(f => Kind(f) != null && string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase))
				.OrderBy(f => Path.GetFileNameWithoutExtension(f) == name ? 0 : 1).ThenBy(f => f, StringComparer.Ordinal)
				.FirstOrDefault();
		}

		static string FindPath(string key)
		{
			string current = root;
			if (!Directory.Exists(current))
				return null;
			foreach (string part in key.Split('/', StringSplitOptions.RemoveEmptyEntries))
			{
				string exact = Path.Combine(current, part);
				if (Directory.Exists(exact))
				{
					current = exact;
					continue;
				}
				current = Directory.GetDirectories(current).FirstOrDefault(d => string.Equals(Path.GetFileName(d), part, StringComparison.OrdinalIgnoreCase));
				if (current == null)
					return null;
			}
			return current;
		}
	}
}
