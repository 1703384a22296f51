/*
 * Handles the game's HTTP traffic with its own server and with public geolocation lookups. Each
 * call is a Unity coroutine that posts a form through WWW, yields until the reply arrives, then
 * logs and passes a reduced result to a callback supplied by the caller. Two entry points start
 * their coroutines themselves through SingletonManager.Instance. The country lookup stores a found
 * code in the save game, and the config update keeps its reply in LatestUpdate and sets
 * HadUpdated. The caller must start every other coroutine, and any callback runs inside the
 * coroutine after its request completes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using UnityEngine;
using Parse;
using P31RestKit;

public class ServerMessageController
{
    /// <summary>
    /// The config coroutine sets this to true once its request finishes, whether or not it
    /// succeeded; only the HadUpdated setter can clear it.
    /// </summary>
    private	bool		had_updated_ = false;
	private string		serverURL = "http://slotracer.example/";
	/// <summary>
	/// Empty means no country is known yet; once a value is stored, GetGeographicalLocation returns
	/// early and no further lookup is started.
	/// </summary>
	private string		location_ = string.Empty;
	/// <summary>
	/// Holds the last config reply stored by updateFinished, or an empty string when that request
	/// failed or returned no body.
	/// </summary>
	private string		latest_update_ = string.Empty;

	public ServerMessageController()
	{
	}

	public string ServerURL{
		get{
			return serverURL;
		}
	}

	public bool HadUpdated {
		get {
			return had_updated_;
		}
		set {
			had_updated_ = value;
		}
	}

	public string LatestUpdate {
		get {
			return latest_update_;
		}
		set {
			latest_update_ = value;
		}
	}

	// obtain user's country from data we have
	public void GetGeographicalLocation()
	{
		// Skips the lookup when a country is already known or the device reports no network. The
		// coroutine is hosted on the singleton because this class has no MonoBehaviour base to run
		// it on.
		if (location_ != string.Empty || Application.internetReachability == NetworkReachability.NotReachable)
			return;

		SingletonManager.Instance.StartCoroutine(getCountryFromIPAddress());
	}

	/// <summary>
	/// Resolves the public address, then asks one geolocation service for a country code, and asks
	/// a second one outside the editor if the first gives nothing.
	/// </summary>
	private IEnumerator getCountryFromIPAddress()
	{
		// Starts with the local address so the geolocation requests below still have an address to
		// send if the public-address request fails.
		NetworkPlayer player = Network.player;
		string ip_adress = player.ipAddress;

		// obtain public IP as this would return LAN IP from now on
		WWW my_ip = new WWW("http://checkip.dyndns.org");

		if (null != my_ip)
		{
			yield return my_ip;

			if (string.IsNullOrEmpty(my_ip.error) && !string.IsNullOrEmpty(my_ip.text))
			{
				string ip_adrr = my_ip.text;
				int start_index = ip_adrr.IndexOf(":");
				if (start_index >= 0)
				{
					ip_adrr = ip_adrr.Substring(start_index + 1);
					int end_index = ip_adrr.IndexOf("<");
					if (end_index > 0)
					{
						ip_adrr = ip_adrr.Substring(0, end_index);
						ip_adress = ip_adrr.Trim();
					}
				}
			}
		}

		WWW www = new WWW("http://freegeoip.net/xml/" + ip_adress);
		yield return www;
		// Only replies mentioning CountryCode are parsed, and the XPath reads the text of
		// CountryCode under Response. A parse failure is logged and leaves location_ empty, so the
		// fallback below can still run.
		if (www.error == null && !string.IsNullOrEmpty(www.text) && www.text.Contains("CountryCode"))
		{
			try
			{
				XmlDocument ip_result = new XmlDocument();
				ip_result.LoadXml(www.text);
				XmlNode node = ip_result.SelectSingleNode("//Response/CountryCode/text()");
				if (null != node)
				{
					location_ = node.Value;
				}
			} catch (Exception err)
			{
				StaticDbg.__LOG(err.ToString());
				location_ = string.Empty;
			}
		}

		// doing alternative service now
		if (location_ == string.Empty && !Application.isEditor)
		{
			// The fallback never runs in the editor, and its reply is accepted only when it is
			// exactly two characters long, taken as a bare country code.
			StaticDbg.__LOG("using MaxMind service");
			www = new WWW("http://geoip.maxmind.com/a?l=YOUR_MAXMIND_LICENSE_KEY&i=" + ip_adress);
			yield return www;
			if (www.error == null && !string.IsNullOrEmpty(www.text) && www.text.Length == 2/* contains no markup */)
			{
				location_ = www.text;
			}
		}

		// A result equal to RD is discarded like an empty one, so it is never saved as nationality
		// and a later GetGeographicalLocation call starts a new lookup.
		if (location_ != string.Empty && location_ != "RD")
		{
			// ok we now have the user's nationality. Save them
			SingletonManager.SaveGame.Nationality = location_;
		}
		else
		{
			location_ = string.Empty;
		}

		StaticDbg.__LOG("getCountryFromIPAddress = " + location_);
	}

    // request the serverside version of the gameconfiguration (GameConfig.ini)
    public IEnumerator UpdateGameConfiguration(string timestamp, string filter, Action<string> callback)
    {
		// Posts the client's timestamp, filter, save version and a platform tag; any non-editor
		// build reports itself as Android.
		string config_url = serverURL + "scripts/update_gameconfiguration.php";

		StaticDbg.__LOG("UpdateGameConfiguration " + timestamp + " " + filter);

        // send request to server for gameconfig 
        WWWForm config_form = new WWWForm();
		config_form.AddField("timestamp", timestamp);
		config_form.AddField("filter", filter);
        config_form.AddField("version", SaveGame.CURRENT_VERSION);

        if (Application.isEditor)
            config_form.AddField("osType", "Editor");
        else
			config_form.AddField("osType", "Android");			
		
        WWW config_post = new WWW(config_url, config_form);
		yield return config_post;

        if (null != config_post.error)
        {
            StaticDbg.__LOG("configfile error: " + config_post.error);
        }

        // A transport error and an empty body both reach the callback as an empty string. The
        // callback runs before had_updated_ is set.
        if (callback != null)
        {
            if (null != config_post.error || string.IsNullOrEmpty(config_post.text))
            {
                callback(string.Empty);
            }
            else
            {
                callback(config_post.text);
            }
        }

        // This is set even after an error, so HadUpdated means the request finished, not that it
        // succeeded.
        had_updated_ = true;
        StaticDbg.__LOG("UpdateGameConfiguration done");

    }

    /// <summary>
    /// Does nothing while offline; otherwise it runs the coroutine with updateFinished as the
    /// callback, which stores the reply in latest_update_.
    /// </summary>
    public void UpdateGameConfiguration(string timestamp, string filter)
    {
		if (Application.internetReachability == NetworkReachability.NotReachable)
			return;

		SingletonManager.Instance.StartCoroutine(
            UpdateGameConfiguration(timestamp, filter, updateFinished)
        );
    }

    private void updateFinished(string update_data)
    {
        StaticDbg.__LOG("server controller internal update finished");

        if (!string.IsNullOrEmpty(update_data))
            StaticDbg.__LOG(update_data);

        // Overwrites any earlier reply, including with an empty string after a failed request.
        latest_update_ = update_data;
    }

    // redeem a code. we send the code we passed to the server, the server returns a string which holds
    // the contents of that reedem code
    public IEnumerator RedeemGameCode(string code, Action<string> callback)
    {
        string url = serverURL + "scripts/redeem_gamecode.php";

        StaticDbg.__LOG("RedeemGameCode " + code);

        WWWForm code_form = new WWWForm();
        code_form.AddField("code", code);
        code_form.AddField("version", SaveGame.CURRENT_VERSION);

        WWW code_post = new WWW(url, code_form);
        yield return code_post;

        if (null != code_post.error)
        {
            StaticDbg.__LOG("redeem code error: " + code_post.error);
        }

        // The redeem result is the raw response body. Errors and empty bodies are both passed on
        // as an empty string, so callers treat empty as 'nothing redeemed'.
        if (callback != null)
        {
            if (null != code_post.error || string.IsNullOrEmpty(code_post.text))
            {
                callback(string.Empty);
            }
            else
            {
                callback(code_post.text);
            }
        }

        StaticDbg.__LOG("RedeemGameCode done");

    }   // RedeemGameCode

    // send push message to subscribers
    public IEnumerator SendPushMessage(string header, string text, string target, Action<bool> callback)
    {
        string url = serverURL + "scripts/send_push.php";

        StaticDbg.__LOG("SendPushMessage " + text + " to " + target);

        WWWForm push_form = new WWWForm();
        push_form.AddField("header", header);
        push_form.AddField("text", text);
        push_form.AddField("target", target);

        WWW push_post = new WWW(url, push_form);
        yield return push_post;

        if (null != push_post.error)
        {
            StaticDbg.__LOG("send push error: " + push_post.error);
        }

        // Success here means no transport error and a non-empty body; the body's content itself is
        // not inspected.
        if (callback != null)
        {
            if (null != push_post.error || string.IsNullOrEmpty(push_post.text))
            {
                callback(false);
            }
            else
            {
                callback(true);
            }
        }

        StaticDbg.__LOG("SendPushMessage done");

        if (push_post.text != null)
            StaticDbg.__LOG("txt: " + push_post.text);

    }   // SendPushMessage

    public IEnumerator UploadUserData(string user_id, string device_id, Action<string> callback)
    {
        string url = serverURL + "scripts/upload_userdata.php";

        StaticDbg.__LOG("UploadUserData " + device_id);

        WWWForm userdata_form = new WWWForm();
        userdata_form.AddField("userid", user_id);
        userdata_form.AddField("pushid", device_id);
        userdata_form.AddField("language", Localization.language);

        WWW userdata_post = new WWW(url, userdata_form);
        yield return userdata_post;

        if (null != userdata_post.error)
        {
            StaticDbg.__LOG("upload user data error: " + userdata_post.error);
        }

        // Follows the same convention as RedeemGameCode: the body on success, and an empty string
        // on error or an empty reply.
        if (callback != null)
        {
            if (null != userdata_post.error || string.IsNullOrEmpty(userdata_post.text))
            {
                callback(string.Empty);
            }
            else
            {
                callback(userdata_post.text);
            }
        }

        StaticDbg.__LOG("UploadUserData done");

    }   // UploadUserdata

    public IEnumerator UploadCredentials(string user_id, string user_name, string fb_id, string nationality, string firstname, string lastname, string birthday, string country, string email,
                                            string addr1, string postal, string addr2, Action<bool> callback)
    {
        string upload_url = serverURL + "scripts/upload_credentials.php";

        StaticDbg.__LOG("UploadCredentials");

        // initialize file upload
        WWWForm upload_form = new WWWForm();
        upload_form.AddField("userid", user_id);
        upload_form.AddField("username", user_name);
        upload_form.AddField("fbid", fb_id);
        upload_form.AddField("nationality", nationality);
        upload_form.AddField("firstname", firstname);
        upload_form.AddField("lastname", lastname);
        upload_form.AddField("birthdate", birthday);
        upload_form.AddField("emailaddress", email);
        upload_form.AddField("country", country);
        upload_form.AddField("postalcode", postal);
        upload_form.AddField("addressline1", addr1);
        upload_form.AddField("addressline2", addr2);

        WWW upload_post = new WWW(upload_url, upload_form);
        yield return upload_post;

        // Unlike the calls above, success depends only on the transport error, so an empty body or
        // a body with error text still reports true.
        bool success = true;
        if (null != upload_post.error)
        {
            success = false;
            StaticDbg.__LOG("upload error: " + upload_post.error);
        }

        if (callback != null)
        {
            callback(success);
        }

        StaticDbg.__LOG("UploadCredentials done");

    }   // UploadCredentials

	public IEnumerator UploadCompetitionData(string filter, byte[] upload_data, Action<bool> callback)
	{
		string upload_url = serverURL + "scripts/upload_competitiondata.php";

        StaticDbg.__LOG("UploadCompetitionData");

		// initialize file upload
		WWWForm upload_form = new WWWForm();
		upload_form.AddField("filter", filter);
		// The byte array is sent as a binary form field named metadata. Result reporting matches
		// UploadCredentials, and the body is only logged, after the callback.
		upload_form.AddBinaryData("metadata", upload_data);
		
		WWW upload_post = new WWW(upload_url, upload_form);
		yield return upload_post;

		bool success = true;
		if (null != upload_post.error)
		{
			success = false;
            StaticDbg.__LOG("upload error: " + upload_post.error);
		}

		if (callback != null)
		{
			callback(success);
		}

		StaticDbg.__LOG("output " + upload_post.text);
		StaticDbg.__LOG("UploadCompetitionData done");

	}	// UploadCompetitionData

	public IEnumerator UploadTrack(int user_id, string trackname, byte[] trackdata, byte[] screenshotdata, Action<string> callback)
	{
		// When either array is empty, nothing is sent and the callback is never invoked; a null
		// array throws here on Length.
		if (trackdata.Length > 0 && screenshotdata.Length > 0)
		{
			string upload_url  = serverURL + "/scripts/upload_track.php";

			Debug.Log(trackname + " upload started");
			Debug.Log("trackdata bytes: " + trackdata.Length);
			Debug.Log("screenshot bytes: " + screenshotdata.Length);

			// initialize file upload
			WWWForm upload_form = new WWWForm();
			upload_form.AddField("trackname", trackname);
			upload_form.AddField("creatorid", user_id.ToString());
			upload_form.AddBinaryData("metadata", trackdata);
			upload_form.AddBinaryData("screenshot", screenshotdata, trackname + ".jpg");

			WWW upload_post = new WWW(upload_url, upload_form);
			yield return upload_post;

			// Any non-empty body is treated as an error message. The callback receives the
			// transport error if there is one, otherwise the body, so an empty string means
			// success.
			if (upload_post.error != null || upload_post.text.Length > 0)
			{
				Debug.Log("UploadTrack error: " + (upload_post.error != null ? upload_post.error : upload_post.text));
			}

			if (callback != null)
			{
				callback(upload_post.error != null ? upload_post.error : upload_post.text);
			}

			Debug.Log(trackname + " upload done");
		}
	}	// UploadTrack

	public IEnumerator PostVote(int track_id)
	{
		// Fire-and-forget: there is no callback, and any error or body text is only logged.
		string vote_url = serverURL + "vote_track.php";

		Debug.Log("Posting start");

		WWWForm vote_form = new WWWForm();
		vote_form.AddField("trackid", track_id.ToString());

		WWW vote_post  = new WWW(vote_url, vote_form);
		yield return vote_post;

		if (vote_post.error != null|| vote_post.text.Length > 0)
		{
			Debug.Log("PostVote error: " + (vote_post.error != null ? vote_post.error : vote_post.text));
		}

		Debug.Log("Posting done");
	
	}	// PostVote

	public IEnumerator DownloadTrack(int track_id, string filepath)
	{
		string download_url = serverURL + "download_track.php";

		Debug.Log("Download start");

		WWWForm download_form = new WWWForm();
		download_form.AddField("trackid", track_id.ToString());
		
		WWW download_post = new WWW(download_url, download_form);
		yield return download_post;

		// Logging does not stop the write below: whenever the reply carries bytes, they are
		// written to filepath, whatever the body is.
		if (download_post.error != null || download_post.text.Length > 0)
		{
			Debug.Log("DownloadTrack error: " + (download_post.error != null ? download_post.error : download_post.text));
		}
		
		if (download_post.bytes.Length > 0)
		{
			// FileMode.Create creates the file or truncates an existing one before the bytes are
			// written.
			FileStream file = new FileStream(filepath, FileMode.Create, FileAccess.Write);
			file.Write(download_post.bytes, 0, download_post.bytes.Length);
			file.Close();
		}

		Debug.Log("Download done");

	}	// DownloadTrack

	public IEnumerator CountEntries(int max_results, Action<int> callback)
	{
		// max_results is not sent. The reply is parsed as a plain integer, and 0 is passed on an
		// error or unparsable text; callback is invoked without a null check, so it must be
		// non-null.
		string count_url = serverURL + "scripts/count_user_tracks.php";

		Debug.Log("CountEntries");
	
		WWW count_post = new WWW(count_url);
		yield return count_post;

		if (count_post.error != null)
		{
			Debug.Log("CountEntries error: " + count_post.error);
		}

		int result = 0;
		if (count_post.error == null)
			int.TryParse(count_post.text, out result);
		callback(result);
	
		Debug.Log("CountEntries done");

	}	// CountEntries

	public IEnumerator FilterByNewest(int start_from, int max_results, Action<int> NumEntriesCallback, Action<Dictionary<int,string> > ResultCallback)
	{
		// When NumEntriesCallback is given, the reply is read as a count, a colon, then the list.
		// For example, '12:5=Oval|7=Loop' reports 12, then yields {5:'Oval', 7:'Loop'}; without
		// the callback, the whole reply is the list.
		string filter_url = serverURL + "scripts/filter_newest_tracks.php";

        Debug.Log("FilterByNewest");

		WWWForm filter_form = new WWWForm();
		filter_form.AddField("startfrom", start_from.ToString());
		filter_form.AddField("maxresults", max_results.ToString());
		if (NumEntriesCallback != null)
			filter_form.AddField("getnumentries", "1");

		WWW filter_post = new WWW(filter_url, filter_form);
		yield return filter_post;

		if (filter_post.error != null)
		{
			Debug.Log("FilterByNewest error: " + filter_post.error);
		}
		
		string result_string  = filter_post.text;

		if (NumEntriesCallback != null)
		{
			int sep_index = result_string.IndexOf(":");
			if (sep_index >= 0)
			{
				// Convert.ToInt32 throws if the text before the colon is not an integer; with no
				// colon, the count callback is skipped and the whole reply is parsed as entries.
				int num_entries = Convert.ToInt32(result_string.Substring(0, sep_index));
				result_string = result_string.Substring(sep_index + 1);
				NumEntriesCallback(num_entries);
			}
		}
		
		string[] result_entries = result_string.Split('|');

		Dictionary<int,string> results = new Dictionary<int,string>();

		foreach(string entry in result_entries)
		{
			// Pieces without '=' are skipped, such as the empty one after a trailing '|'. Keys
			// must be integers and unique, since Convert and Add throw otherwise. For 'a=b=c' only
			// 'b' is kept as the value.
			string[] key_values = entry.Split('=');
			if (key_values.Length > 1)
			{
				Debug.Log(key_values[0] + " " + key_values[1]);
				results.Add(Convert.ToInt32(key_values[0]), key_values[1]);
			}
		}

		// ResultCallback is called without a null check, and is also called after a request error.
		ResultCallback(results);
		Debug.Log("FilterByNewest done");
	}	// FilterByNewest

	public IEnumerator FilterByVotes(int max_votes, bool get_num_entries, Action<Dictionary<int, int>> callback)
	{
		// Posts max_votes and the optional count flag. The reply is parsed as 'id=votes' pairs
		// separated by '|', so '3=10|4=2' gives {3:10, 4:2}; get_num_entries does not change how
		// the reply is parsed.
		string filter_url = serverURL + "filter_popular_tracks.php";

		Debug.Log("Filter start");

		WWWForm filter_form = new WWWForm();
		filter_form.AddField("maxvotes", max_votes.ToString());
		if (get_num_entries)
		{
			filter_form.AddField("getnumentries", "1");
		}

		WWW filter_post  = new WWW(filter_url, filter_form);
		yield return filter_post;

		Dictionary<int, int> results = new Dictionary<int, int>();

		if (filter_post.error != null)
		{
			Debug.Log("FilterByVotes error: " + filter_post.error);
		}
		
		string[] entries = filter_post.text.Split('|');
		foreach (string entry in entries)
		{
		    string[] key_values = entry.Split('=');
			if (key_values.Length > 1)
			{
				results.Add(Convert.ToInt32(key_values[0]),Convert.ToInt32(key_values[1]));
			}
		}
			
		// The callback gets whatever pairs were parsed, which is an empty dictionary when no piece
		// contains '='.
		callback(results);

		Debug.Log("Filter done");

	}	// FilterByVotes

}	// ServerMessageController
