// Stand-in for the Unity engine: WWW, WWWForm and Network. A request to the game's server is answered at once by
// its stand-in (GameServer.cs); any other http(s) request is done at once with an error; a file:// request reads
// the local file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public struct NetworkPlayer
	{
		public string ipAddress { get { return "127.0.0.1"; } }
	}

	public static class Network
	{
		public static NetworkPlayer player { get { return new NetworkPlayer(); } }
	}

	public class WWWForm
	{
		internal readonly List<KeyValuePair<string, object>> fields_ = new List<KeyValuePair<string, object>>();

		public void AddField(string fieldName, string value) { fields_.Add(new KeyValuePair<string, object>(fieldName, value)); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
		public void AddBinaryData(string fieldName, byte[] contents) { AddBinaryData(fieldName, contents, null, null); }
		public void AddBinaryData(string fieldName, byte[] contents, string fileName) { AddBinaryData(fieldName, contents, fileName, null); }
		public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType) { fields_.Add(new KeyValuePair<string, object>(fieldName, contents)); }
	}

	// Done as soon as it is made, so a coroutine that yields it goes on in the next frame.
	public class WWW : YieldInstruction, IDisposable
	{
		public const string NoNetwork = "no network in the stand-in";

		byte[] bytes_ = new byte[0];

		public WWW(string url) : this(url, (WWWForm)null) { }

		public WWW(string url, WWWForm form)
		{
			this.url = url;
			if (url != null && url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
			{
				string path = Uri.UnescapeDataString(url.Substring("file://".Length));
				if (File.Exists(path))
					bytes_ = File.ReadAllBytes(path);
				else
					error = "Couldn't open file " + path;
			}
			else if (GameServer.Answer(url, form) is byte[] answer)
				bytes_ = answer;
			else
				error = NoNetwork;
		}

		public string url { get; private set; }
		public string error { get; private set; }
		public byte[] bytes { get { return bytes_; } }
		public string text { get { return Encoding.UTF8.GetString(bytes_); } }

		public void LoadImageIntoTexture(Texture2D tex)
		{
			if (tex != null)
				tex.LoadImage(bytes_);
		}

		public void Dispose() { }
	}
}
