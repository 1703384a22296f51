// Stand-in for the game's web server (ServerMessageController's serverURL), which is not here: WWW hands it the
// requests to that address and it answers them in process. It keeps the uploaded tracks in memory and answers
// the newest list and the download from them as ServerMessageController reads them; the other scripts the game
// posts to get the plainest answer their callers take (nothing new, an invalid code); other paths fail as other
// addresses do.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	static class GameServer
	{
		const string URL = "http://slotracer.example/";

		class Track
		{
			public int id_;
			public string name_;
			public byte[] data_;
		}

		static readonly List<Track> tracks_ = new List<Track>();

		// the answer to a request to the server; null for any other address
		internal static byte[] Answer(string url, WWWForm form)
		{
			if (url == null || !url.StartsWith(URL, StringComparison.OrdinalIgnoreCase))
				return null;

			Dictionary<string, object> fields = new Dictionary<string, object>();
			if (form != null)
				foreach (KeyValuePair<string, object> field in form.fields_)
					fields[field.Key] = field.Value;

			switch (url.Substring(url.LastIndexOf('/') + 1))
			{
				case "upload_track.php":
					tracks_.Add(new Track { id_ = tracks_.Count + 1, name_ = (string)fields["trackname"], data_ = (byte[])fields["metadata"] });
					return new byte[0];
				case "download_track.php":
					Track track = tracks_.Find(t => t.id_.ToString() == (string)fields["trackid"]);
					return track != null ? track.data_ : new byte[0];
				case "filter_newest_tracks.php":
					// "<count>:" when asked for, then "<id>=<name>|..." newest first
					IEnumerable<string> entries = Enumerable.Reverse(tracks_).Skip(int.Parse((string)fields["startfrom"]))
						.Take(int.Parse((string)fields["maxresults"])).Select(t => t.id_ + "=" + t.name_);
					return Encoding.UTF8.GetBytes((fields.ContainsKey("getnumentries") ? tracks_.Count + ":" : "") + string.Join("|", entries));
				case "redeem_gamecode.php":
					return Encoding.UTF8.GetBytes("1,0,0");
				case "update_gameconfiguration.php":
				case "send_push.php":
				case "upload_userdata.php":
				case "upload_credentials.php":
				case "upload_competitiondata.php":
					return new byte[0];
			}
			return null;
		}
	}
}
