/*
 * A game state that shows tracks in a fixed grid of preview slots. It shows either the player's
 * own saved tracks or pages of uploaded tracks fetched from a server. OnEnter resets the paging
 * state, reads the local track files into my_tracks_ and shows them. The online filters clear the
 * grid, reset the page and call startFiltering, which starts a server coroutine. Its callbacks,
 * SetUploadedEntries and AddFilterResults, store the total, fill other_tracks_ and set the page
 * label, and displayOtherTracks then loads any missing images slot by slot. Picking a slot opens
 * the information screen, opens the editor on an empty slot, or buys the next slot.
 */
using System;
using System.IO;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TrackBrowser : GameState
{
	/// <summary>
	/// The int value of each member is passed to ShowFilter as the index of the button to
	/// highlight, so the order must match filter_buttons_.
	/// </summary>
	private enum FilterTypes
	{
		MY_FILTER,
		FRIEND_FILTER,
		NEWEST_FILTER,
		POPULAR_FILTER
    }
	
	public TrackBrowserUI ui_;
	public SharedTopMenu top_menu_;
	
	public EventConfig localtrack_;
	public EventConfig onlinetrack_;
	
	private FilterTypes current_filter_;
	private TrackPreview selected_track_;
	
	private List<TrackPreview> my_tracks_ = new List<TrackPreview>();
	private List<TrackPreview> other_tracks_ = new List<TrackPreview>();
	
	/// <summary>
	/// displayed_from_ and displayed_to_ are the 1-based numbers of the first and last uploaded
	/// track on screen. A displayed_from_ of 0 means nothing has been shown yet.
	/// </summary>
	private int displayed_from_;
	private int displayed_to_;
	/// <summary>
	/// Page size, equal to the number of preview slots, so the paging handlers move one full grid
	/// at a time.
	/// </summary>
	private int displayed_max_;
	/// <summary>
	/// Total number of uploaded tracks as reported by the server. A value of 0 means unknown, and
	/// startFiltering then asks for it again.
	/// </summary>
	private int uploaded_entries_;
	private int uploaded_friend_entries_;
	
	public override void OnLoad()
	{
    }
	
	public override void OnEnter(Hashtable info)
	{
        current_filter_ = FilterTypes.MY_FILTER;
        selected_track_ = null;
		displayed_from_ = 0;
		displayed_to_ = 0;
		displayed_max_ = ui_.previews_.Length;
		uploaded_entries_ = 0;
		uploaded_friend_entries_ = 0;
        
		// addMyTracks must run first, because OnFilterMine lays out the grid from my_tracks_.
		addMyTracks();
		OnFilterMine();
		
		ui_.Show();
		top_menu_.Show();
		top_menu_.SetBackButton("TRACK BROWSER", this);
	}

    public override void OnLeave()
    {
        ui_.Hide();
	}

	public override void OnOverride()
	{
	}
	
    public override void OnResume(Hashtable info)
    {
    }

    public override void OnUpdate()
    {
    }

	public override bool HasPendingTasks()
	{
        return false;
	}
	
    public override void OnGUIUpdate()
    {
    }
	
	/// <summary>
	/// Closes the topmost overlay first and returns to the grid. Only when no overlay is open does
	/// it leave the scene.
	/// </summary>
	void OnExecuteBack()
	{
		if(ui_.IsTrackInformationScreenActive())
		{
			ui_.CloseTrackInformationScreen();
			ui_.ShowMainView();
			return;
		}
		
		if(ui_.IsTrackUploadScreenActive())
		{
			ui_.CloseTrackUploadScreen();
			ui_.ShowMainView();
			return;
		}

        Application.LoadLevel("BackToMenu");
	}
	
	private void addMyTracks()
	{
		my_tracks_.Clear();
		
		// the tracks saved by the editor: <username>_<slot>.track with its <username>_<slot>.jpg, from slot 0 on
		// up to the first empty slot (OnFilterMine shows track a on slot a, the create slots after them)
		for(int a=0; a<SingletonManager.SaveGame.bought_trackslots_; a++)
		{
			string trackname = SingletonManager.SaveGame.Username+"_"+a;
			string path = Application.persistentDataPath + "/tracks/" + trackname;
			// Stops at the first slot without a .track file, so a saved slot that comes after a
			// gap is not listed.
			if(!File.Exists(path+".track")) {break;}
			
			TrackPreview preview_info = new TrackPreview(a, trackname);
			// The image is optional; a track without a .jpg is still listed.
			if(File.Exists(path+".jpg"))
				preview_info.ImageData = File.ReadAllBytes(path+".jpg");
			my_tracks_.Add(preview_info);
		}
	}
	
	/// <summary>
	/// Track a goes into preview a, empty bought slots follow as create slots, and the slot right
	/// after the bought ones becomes the buy slot. Example with 2 tracks, 4 bought slots and 6
	/// previews: previews 0-1 show tracks, 2-3 are create slots, 4 is the buy slot and 5 stays
	/// cleared.
	/// </summary>
	private void OnFilterMine()
	{
		clearPreviews();
		
		current_filter_ = FilterTypes.MY_FILTER;
		
		for(int a=0; a<my_tracks_.Count; a++)
		{
			if(a >= ui_.previews_.Length) {break;}
			ui_.previews_[a].Set(my_tracks_[a].Name, my_tracks_[a].ImageData);
		}
		
		int bought_trackslots = SingletonManager.SaveGame.bought_trackslots_;
		for(int a=my_tracks_.Count; a<bought_trackslots; a++)
		{
			ui_.previews_[a].ShowCreateSlot();
        }
		
		if(bought_trackslots < ui_.previews_.Length)
			ui_.previews_[bought_trackslots].ShowBuySlot();
		
		// The range label reads "TRACKS 1-2" for two tracks and is empty when there are none.
		ui_.ShowFilter( (int)current_filter_, "MY TRACKS", (my_tracks_.Count > 0) ? "TRACKS 1-"+my_tracks_.Count: string.Empty);
	}
	
	private void OnFilterFriends()
	{
		clearPreviews();
		
		// With displayed_from_ back at 0, AddFilterResults starts the numbering at 1. The
		// updateUIFilter call that follows shows only the title, because the range appears once
		// results arrive.
		displayed_from_ = 0;
		displayed_to_ = 0;
		
		current_filter_ = FilterTypes.FRIEND_FILTER;
		
		startFiltering();
		updateUIFilter();
	}
	
	private void OnFilterPopular()
	{
		clearPreviews();
		
		displayed_from_ = 0;
		displayed_to_ = 0;
		
		current_filter_ = FilterTypes.POPULAR_FILTER;
		
		startFiltering();
		updateUIFilter();
	}
	
	private void OnFilterNewest()
	{
		clearPreviews();
		
		displayed_from_ = 0;
		displayed_to_ = 0;
		
		current_filter_ = FilterTypes.NEWEST_FILTER;
		
		startFiltering();
		updateUIFilter();
	}
	
	private void OnPrevPageSelected()
	{
		// A displayed_from_ at or below the page size means the first page is showing. Otherwise
		// it steps back one page, for example from 13 to 1 with 12 slots.
		if( displayed_from_ <= displayed_max_ )
			return;
		
		clearPreviews();
		
		displayed_from_ -= displayed_max_;
		
		startFiltering();
    }
	
	private void OnNextPageSelected()
	{
		// Stops once the last shown number reaches the server total. With a total of 30 and tracks
		// 13-24 on screen, the next request starts at 25.
		if( displayed_to_ >= uploaded_entries_ )
			return;
		
		clearPreviews();
		
		displayed_from_ += displayed_max_;
		
		startFiltering();
	}
	
	private void startFiltering()
	{
		// Turns the 1-based displayed_from_ into the server's 0-based offset. Both 0 and 1 map to
		// 0, and 13 maps to 12. Each request asks for 12 entries.
		int offset = Mathf.Max(displayed_from_ - 1, 0);
		switch(current_filter_)
		{
			case FilterTypes.FRIEND_FILTER:
				break;
			case FilterTypes.NEWEST_FILTER:
				// The total is requested only while it is still unknown. Later requests pass null
				// for that callback.
				if(uploaded_entries_ == 0)
				{
					StartCoroutine( SingletonManager.ServerMessageController.FilterByNewest(offset, 12,
						SetUploadedEntries, AddFilterResults)
				    );
				}
				else
				{
					StartCoroutine( SingletonManager.ServerMessageController.FilterByNewest(offset, 12,
						null, AddFilterResults)
					);
				}
				break;
			case FilterTypes.POPULAR_FILTER:
				if(uploaded_entries_ == 0)
				{
					StartCoroutine( SingletonManager.ServerMessageController.FilterByNewest(offset, 12,
						SetUploadedEntries, AddFilterResults)
				    );
				}
				else
				{
					StartCoroutine( SingletonManager.ServerMessageController.FilterByNewest(offset, 12,
						null, AddFilterResults)
					);
				}
				break;
		}
	}
	
	/// <summary>
	/// Builds labels such as "TRACKS 13-24/30". The "/total" part is left off while the total is 0,
	/// and the range is left empty while displayed_from_ is 0.
	/// </summary>
	private void updateUIFilter()
	{
		int total_entries = 0;
		string page_desc = string.Empty;
		switch(current_filter_)
		{
			case FilterTypes.FRIEND_FILTER:
				total_entries = uploaded_friend_entries_;
				page_desc = "FRIENDS TRACKS";
				break;
			case FilterTypes.NEWEST_FILTER:
				total_entries = uploaded_entries_;
				page_desc = "NEWEST TRACKS";
				break;
			case FilterTypes.POPULAR_FILTER:
				total_entries = uploaded_entries_;
				page_desc = "POPULAR TRACKS";
				break;
		}
		
		string tracks_desc = string.Empty;
		if(displayed_from_ > 0)
		{
			tracks_desc = "TRACKS "+displayed_from_.ToString()+"-"+displayed_to_.ToString();
			if(total_entries > 0)
			{
				tracks_desc += "/"+total_entries.ToString();
			}
		}
		
		ui_.ShowFilter((int)current_filter_, page_desc, tracks_desc);
	}
	
	/// <summary>
	/// Only writes each key and value to the log; it changes no state.
	/// </summary>
	void DisplayFilterResults(Dictionary<int, int> result)
	{
		Debug.Log("DisplayFilterResults");
		foreach(KeyValuePair<int, int> entry in result)
		{
			Debug.Log("Track "+entry.Key+" has votes "+entry.Value);
		}
	}
	
	private void SetUploadedEntries(int total_entries)
	{
		Debug.Log("SetUploadedEntries "+total_entries);
		// A nonzero total stops later requests from asking again and bounds OnNextPageSelected.
		uploaded_entries_ = total_entries;
	}
	
	/// <summary>
	/// Server callback with an id-to-name map for one page. It rebuilds other_tracks_, sets the
	/// shown range and the label, and then starts loading the images.
	/// </summary>
	private void AddFilterResults(Dictionary<int, string> result)
	{
		other_tracks_.Clear();
		
		// The first non-empty result of a fresh filter sets numbering to 1. An empty one leaves it
		// at 0, so no range label is shown.
		if( displayed_from_ <= 0 )
		{
			if(result.Count > 0)
				displayed_from_ = 1;
		}
		
		int count = 0;
		foreach(KeyValuePair<int, string> entry in result)
		{
			// Entries beyond the number of preview slots are dropped.
			if(count >= ui_.previews_.Length) {break;}
			
			TrackPreview preview_info = new TrackPreview(entry.Key, entry.Value);
			other_tracks_.Add( preview_info );
			
			count++;
		}
		
		Debug.Log("AddFilterResults "+displayed_from_);
		// Example: from 13 with 12 results gives 24. An empty first result gives -1, but that
		// value is never shown because displayed_from_ stays 0.
		displayed_to_ = displayed_from_ + other_tracks_.Count-1;
		
		updateUIFilter();
		
		StartCoroutine(displayOtherTracks());
	}
	
	/// <summary>
	/// Each slot whose preview has no image waits for its download before being set, so slots fill
	/// in order, one at a time.
	/// </summary>
	IEnumerator displayOtherTracks()
	{
		for(int a=0; a<other_tracks_.Count; a++)
		{
			if(a >= ui_.previews_.Length) {break;}
			
			TrackPreview preview_info = other_tracks_[a];
			if(preview_info.ImageData == null)
			{
				string sourceURL = "http://screenshots.example/uploaded_screenshots/"+preview_info.Name+".jpg";
				WWW www = new WWW(sourceURL);
				yield return www;
			
				// The downloaded bytes are kept on the preview, so the information screen can
				// reuse the image without loading it again.
				preview_info.ImageData = www.bytes;
			}
			
			ui_.previews_[a].Set(preview_info.Name, preview_info.ImageData);
		}
	}
	
	/// <summary>
	/// Started from the information screen. It reads the selected track's local .track and .jpg
	/// files, so both must exist; File.ReadAllBytes throws if either is missing.
	/// </summary>
	IEnumerator OnUploadTrack(GameObject obj)
	{
		if(selected_track_ == null) {yield break;}
		
		string trackname = selected_track_.Name;
		string path = Application.persistentDataPath + "/tracks/" + trackname;
		
		ui_.CloseTrackInformationScreen();
		ui_.ShowTrackUploadMessage(trackname);
		
		ui_.UpdateTrackUploadMessage("uploading...", Color.white);
		
		// the game keeps no numeric id of its player: creator 0
		string answer = null;
		yield return StartCoroutine( SingletonManager.ServerMessageController.UploadTrack(0, trackname,
			File.ReadAllBytes(path+".track"), File.ReadAllBytes(path+".jpg"), (string result) => { answer = result; })
		);
		// A null or empty answer means success. Any text is taken as an error message and shown in
		// red.
		if(!string.IsNullOrEmpty(answer))
		{
			ui_.UpdateTrackUploadMessage(answer, Color.red);
			yield break;
		}
		
		ui_.UpdateTrackUploadMessage("Your track is now uploaded to the community.",Color.white);
	}
	
	void OnUploadContinue(GameObject obj)
	{
		ui_.CloseTrackUploadScreen();
		ui_.ShowMainView();
	}

    /// <summary>
    /// Slot number is the text after the last underscore of the clicked object's name, so "name_3"
    /// gives 3. In the own-tracks filter, a slot below the bought count opens its track, or the
    /// editor if no track has that name. The slot equal to the bought count buys a new slot. Higher
    /// slots do nothing.
    /// </summary>
    void OnTrackSelected(GameObject obj)
    {
		int open_editor_slot_id = -1;
		
		if(current_filter_ == FilterTypes.MY_FILTER)
		{
			int tracks_slot = Convert.ToInt32( obj.name.Substring(obj.name.LastIndexOf("_")+1) );
			if(tracks_slot < SingletonManager.SaveGame.bought_trackslots_)
			{
				// Cleared first so that an earlier selection cannot open for an empty slot.
				selected_track_ = null;
				for(int a=0; a<my_tracks_.Count; a++)
				{
					if(my_tracks_[a].Name == obj.name)
					{
						selected_track_ = my_tracks_[a];
						break;
					}
				}
				
				// track does not exist
				if(selected_track_ == null)
				{
					open_editor_slot_id = tracks_slot;
				}
			}
			// allow to buy a new track slot
			else if( tracks_slot == SingletonManager.SaveGame.bought_trackslots_)
			{
				buySlot(tracks_slot);
				return;
			}
		}
		else
		{
			for(int a=0; a<other_tracks_.Count; a++)
			{
				if(other_tracks_[a].Name == obj.name)
				{
					selected_track_ = other_tracks_[a];
					break;
				}
			}
		}
		
		if(selected_track_ != null)
		{
			ui_.ShowTrackInformationScreen(current_filter_ == FilterTypes.MY_FILTER, selected_track_);
		}
		else if(open_editor_slot_id >= 0)
		{
			openTrackEditor(open_editor_slot_id);
		}
    }
	
	/// <summary>
	/// Own tracks are played from the local config. Online tracks get their config set first, and
	/// the scene loads only after the download coroutine has finished.
	/// </summary>
	IEnumerator OnPlayTrack()
	{
		if(current_filter_ == FilterTypes.MY_FILTER)
		{
			localtrack_.track_.displayname_ = selected_track_.Name;
			SingletonManager.GameInfo.SetCustomTrack(localtrack_, 1, true);
		}
		else
		{
			string dl_data_path = Application.persistentDataPath + "/tracks/" + selected_track_.Name + ".track";
			// A server-supplied name that would resolve outside the tracks folder, for example one
			// containing "../", ends the coroutine without playing.
			if(!isInsideTracksFolder(dl_data_path)) {yield break;}
			
			onlinetrack_.track_.displayname_ = selected_track_.Name;
			SingletonManager.GameInfo.SetCustomTrack(onlinetrack_, 1, true);
			
			yield return StartCoroutine( SingletonManager.ServerMessageController.DownloadTrack(selected_track_.ID, dl_data_path) );
		}
		
		Application.LoadLevel("GameSceneBase");
	}
	
	private static bool isInsideTracksFolder(string path)
	{
		try
		{
			// Both paths are made absolute. The trailing separator stops a sibling folder such as
			// "tracks2" from passing the prefix test.
			string base_dir = Path.GetFullPath(Path.Combine(Application.persistentDataPath, "tracks"))
				.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			return Path.GetFullPath(path).StartsWith(base_dir, StringComparison.Ordinal);
		}
		catch(ArgumentException)
		{
			return false;
		}
	}

	private void clearPreviews()
	{
		for(int a=0; a<ui_.previews_.Length; a++)
		{
			ui_.previews_[a].Clear(a);
		}
	}
	
	/// <summary>
	/// Deducts 5000 cash, raises the bought count and saves, then updates two slots in place.
	/// Example: with 3 bought, clicking slot 3 makes the count 4, turns slot 3 into a create slot
	/// and slot 4 into the buy slot.
	/// </summary>
	private void buySlot(int slot_id) 
	{	
		SingletonManager.SaveGame.current_cash_ -= 5000;
		SingletonManager.SaveGame.bought_trackslots_++;
		ComponentSingleton<ManagedSaveData>.Instance.Save();
		
		ui_.previews_[slot_id].ShowCreateSlot();
		if(slot_id+1 < ui_.previews_.Length)
		{
			ui_.previews_[slot_id+1].ShowBuySlot();
		}
    }
	
	private void openTrackEditor(int slot_id) 
	{
		Hashtable info = new Hashtable(); 
		// TrackEditor.OnEnter reads "TrackID" to name its files username_slot, so the editor saves
		// into this slot.
		info["TrackID"] = slot_id;
		
		SingletonManager.GameStateManager.changeState("TrackSetup", info);
	}
}
