/*
 * A game state for building a track out of sections. A click or touch raycast picks a section, the
 * module list offers the sections that can follow it, and OnSelected inserts the chosen one right
 * after it. error_tick_ sums the errors reported through addError, and together with
 * track_.IsClosed it decides the UI's closed state and whether saving is allowed. Saving
 * serializes the track and captures a 256x256 preview. startTrackdataSaving renders the view and
 * starts a JPG encoder, and OnUpdate polls updateTrackdataSaving until the image is written.
 * trackname_ follows the browser's username_slot naming.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

public class TrackEditor : GameState
{	
	public TrackEditorUI ui_;
	public SharedTopMenu top_menu_;
	
    public TrackBuilder track_builder_;
	public TrackSection selected_track_section_;
	public EventConfig usertrack_;
	
	private enum SectionTypeFilters
	{
		STRAIGHT_FILTER,
		CURVE_FILTER,
		SPECIAL_FILTER
	}
	public TrackTag[] filters_;
	
	public Transform[] onscreen_buttons_;
	
	public Shader selection_shader_;
	public Material[] skyboxes_;
	
    public Color section_selected_color_ = new Color(0.0f, 1.0f, 0.0f, 1.0f);
    public Color section_error_color_ = new Color(1.0f, 0.0f, 0.0f, 1.0f);

    private Track track_;
	private Camera main_cam_;
	private JPGEncoder encoder_;
	private byte[] trackdata_;
	/// <summary>
	/// Running sum fed by addError; any value above 0 marks the track as having errors.
	/// </summary>
	private int error_tick_;
	/// <summary>
	/// While true, OnUpdate only polls the encoder and ignores input.
	/// </summary>
	private bool saving_trackdata_;
	/// <summary>
	/// Cleared by every edit and checked by the back button.
	/// </summary>
	private bool track_saved_;
	private bool leave_after_save_;
	private string trackname_;
	
	public override void OnLoad()
	{
		// Picks the camera carrying a TrackEditorCamera, and the last match wins. OnEnter and
		// OnLeave use main_cam_ directly, so one must have been found.
		if(main_cam_ == null)
		{
			for(int a=0; a<Camera.allCameras.Length; a++)
			{
				// find camera
				if(Camera.allCameras[a].GetComponent<TrackEditorCamera>())
					setCam(Camera.allCameras[a]);
			}
		}
		
		track_ = track_builder_.build_track_;
    }
	
	public override void OnEnter(Hashtable info)
	{
		trackdata_ = null;
		saving_trackdata_ = false;
		
		trackname_ = SingletonManager.SaveGame.Username;
		
		int id = 0;
		// Without "TrackID" the slot is 0, giving a name like "player_0".
		if(info.ContainsKey("TrackID")){id = (int)info["TrackID"];}
		trackname_ = trackname_+"_"+id;
		
		main_cam_.GetComponent<TrackEditorCamera>().enabled = true;
		
		top_menu_.SetBackButton("TRACK EDITOR", this);
		NGUITools.SetActive(top_menu_.screen_bg_transform_.gameObject, false);
		
		ui_.Show();
		
		FillModuleList();
		
		RenderSettings.skybox = skyboxes_[SingletonManager.GameInfo.selected_skybox_];
	}
	
	public override void OnOverride()
	{
	}
	
    public override void OnResume(Hashtable info)
    {
    }

    public override void OnLeave()
    {
		main_cam_.GetComponent<TrackEditorCamera>().enabled = false;
		ui_.Hide();
		NGUITools.SetActive(top_menu_.screen_bg_transform_.gameObject, true);
    }

    public override void OnUpdate()
    {
		if(saving_trackdata_)
		{
			updateTrackdataSaving();
			return;
		}
		
        // In the editor a new mouse click is needed, while on a device the first touch is
        // processed every frame it stays down.
        if (Application.isEditor)
        {
            if(Input.GetMouseButtonDown(0))
                ProcessInput(Input.mousePosition);
        }
        else
        {
			if(Input.touchCount > 0)
                ProcessInput(Input.GetTouch(0).position);
        }
    }
	
	public override bool HasPendingTasks()
	{
        return false;
	}
	
    public override void OnGUIUpdate()
    {
    }

    private void setCam(Camera cam)
    {
        main_cam_ = cam;
    }
	
    /// <summary>
    /// Builds parallel name and icon arrays. With no section selected, only the first entry is
    /// offered, as the start module. An empty list leaves the UI unchanged.
    /// </summary>
    private void FillModuleList()
    {
        List<string> sections = track_builder_.GetModuleNames(selected_track_section_);

        string[] names = new string[sections.Count];
        string[] icons = new string[sections.Count];
        for (int a=0; a<sections.Count; a++)
        {
            names[a] = sections[a];
            icons[a] = track_builder_.GetSectionType(sections[a]).ui_icon_;
        }

        if (names.Length > 0 && icons.Length > 0)
        {
			if(selected_track_section_ == null)
			{
            	ui_.ShowStartModule(names[0], icons[0]);
			}
			else
			{
				ui_.SetModules(names, icons);
			}
        }
    }
    public void OnSelected(GameObject obj)
    {		
        // The module name is taken from the clicked object's grandparent.
        TrackSection section = track_builder_.createTrackSection(obj.transform.parent.parent.name, true);
        if (section == null)
            return;
		
		track_saved_ = false;
		
        bool is_start = selected_track_section_ == null;

        // A start section is placed under the camera at height 0; any other section starts at the
        // origin and is positioned by snapAllChildren.
        section.transform.localPosition = is_start ? new Vector3(main_cam_.transform.localPosition.x, 0, main_cam_.transform.localPosition.z) : Vector3.zero;
        section.transform.parent = track_.transform;

        int index = is_start ? -1 : selected_track_section_.GetSectionIndex();
        
		// Inserts right after the selection. With the selection at index 4, sections from 5 on
		// shift up and the new one takes 5. A start section gets index 0.
		track_.shiftUpSectionIndecies(index+1);
        section.SetSectionIndex(index+1);
		
		if(selected_track_section_ != null)
        	section.setClonedData(selected_track_section_);
		
		// A lane-split section that follows a section with more than two lanes starts flipped.
		if( Utils.arrayContains(section.getSectionType().type_tags_, track_builder_.lane_split_tag_) 
			&& selected_track_section_.track_section_lanes_.Length > 2)
			section.section_is_flipped_ = true;
		
		section.createSubSection();
		
        track_.snapAllChildren();
		
		setSelectedElement(section);
		
		main_cam_.GetComponent<TrackEditorCamera>().MoveToPosition(selected_track_section_.transform.position);
		
		updateOnScreenButtons();

		// This path only reports a closed track; it never sends false.
		if(track_.IsClosed() && !doesTrackContainErrors())
		{
			ui_.TrackClosed(true);
		}
	}
	
	private void OnFlip()
	{
		track_saved_ = false;
		
		// Lane-split sections are not toggled here, because their flip is set when they are
		// placed.
		if(!Utils.arrayContains(selected_track_section_.getSectionType().type_tags_, track_builder_.lane_split_tag_))
		{
			selected_track_section_.toggleFlippedSection();
		}
		
		track_.snapAllChildren();
		if(track_.IsClosed() && !doesTrackContainErrors())
		{
			ui_.TrackClosed(true);
		}
		
		// Refilled because a flip changes which modules can follow.
		FillModuleList();
	}
	
	private void OnRemove()
	{
		track_saved_ = false;
		
		bool was_closed = track_.IsClosed();
		
		// The previous section is looked up before the indices shift and the section is destroyed.
		// Selection then moves to it, and the camera stays put if there is none.
		TrackSection prev_section = track_.getPrevChildIndex(selected_track_section_.GetSectionIndex());
		
		track_.shiftDownSectionIndecies(selected_track_section_.GetSectionIndex());
		removeTrackSection(selected_track_section_);
		
		track_.snapAllChildren();
		
		setSelectedElement(prev_section);
		
		if(selected_track_section_)
			main_cam_.GetComponent<TrackEditorCamera>().MoveToPosition(selected_track_section_.transform.position);
		
		updateOnScreenButtons();
		
		// Removing from a closed track opens it, so the closed state is withdrawn.
		if(was_closed)
		{
			ui_.TrackClosed(false);
		}
		else if(track_.IsClosed() && !doesTrackContainErrors())
		{
			ui_.TrackClosed(true);
		}
	}

    private void OnAutoCompleteTrack()
    {
        if (!track_builder_.AutoCompleteIsPossible())
            return;

		track_saved_ = false;
		
        track_builder_.AutoCompleteTrack();

        if (track_.IsClosed() && !doesTrackContainErrors())
            ui_.TrackClosed(true);

		NGUITools.SetActive(onscreen_buttons_[0].gameObject, false);
		NGUITools.SetActive(onscreen_buttons_[2].gameObject, false);
    }

    private void OnSaveTrack()
    {
        // Saving is allowed only for a closed track with no errors.
        if (!track_.IsClosed() || error_tick_ > 0)
            return;
        saveTrack();
    }

    private void OnClearTrack()
    {
        if (selected_track_section_ == null)
            return;
		
		track_saved_ = false;
		track_builder_.filter_tag_ = null;
		
		bool was_closed = track_.IsClosed();
		
		TrackSection prev_section = track_.getPrevChildIndex(selected_track_section_.GetSectionIndex());
		// Walks backward from the selection, destroying each section until it reaches one with no
		// predecessor. That first section is only deselected. DestroyImmediate removes each object
		// at once, before the next lookup.
		while(prev_section != null)
		{
			track_.shiftDownSectionIndecies(selected_track_section_.GetSectionIndex());
			GameObject.DestroyImmediate(selected_track_section_.gameObject);
			
			selected_track_section_ = prev_section;
			
			prev_section = track_.getPrevChildIndex(selected_track_section_.GetSectionIndex());
		}
		
		setSelectedElement(null);
		updateOnScreenButtons();
		
		if(was_closed)
		{
			ui_.TrackClosed(false);
		}
    }
	
	private void OnStraightFilterSelected()
	{
		// filters_ is indexed by SectionTypeFilters, so its order must match the enum.
		track_builder_.filter_tag_ = filters_[(int)SectionTypeFilters.STRAIGHT_FILTER];
		FillModuleList();
	}
	
	private void OnCurveFilterSelected()
	{
		track_builder_.filter_tag_ = filters_[(int)SectionTypeFilters.CURVE_FILTER];
		FillModuleList();
	}
	
	private void OnSpecialFilterSelected()
	{
		track_builder_.filter_tag_ = filters_[(int)SectionTypeFilters.SPECIAL_FILTER];
		FillModuleList();
	}
	
	private void OnBackToFilters()
	{
		track_builder_.filter_tag_ = null;
		ui_.ShowFilters();
	}
	
	private void OnExecuteBack()
	{
		// Only a closed, unsaved track raises the save warning. An open track leaves without one.
		if(track_.IsClosed() && !track_saved_)
		{
			ui_.ShowSaveWarning();
		}
		else
		{
        	SingletonManager.GameStateManager.changeState("TrackBrowser");
		}
	}
	
	private void OnStartPlayTest()
	{
	}
	
	private void OnAcknowledge()
	{
		// The warning type is read before the window is hidden. For the save warning,
		// leave_after_save_ makes updateTrackdataSaving return to the menu once the image is
		// written.
		TrackEditorUI.WarningTypes type = ui_.current_warning_;
		ui_.ShowWarningWindow(false);
		
		if(type == TrackEditorUI.WarningTypes.SAVE_WARNING)
		{
			leave_after_save_ = true;
			saveTrack();
		}
	}
	
	private void OnDismiss()
	{
		TrackEditorUI.WarningTypes type = ui_.current_warning_;
		ui_.ShowWarningWindow(false);
		
		if(type == TrackEditorUI.WarningTypes.SAVE_WARNING)
		{
			// Dismissing the save warning leaves without saving.
			Application.LoadLevel("BackToMenu");
		}
	}
	
	private void saveTrack()
	{		
		track_builder_.SerializeTrack(trackname_);
		track_saved_ = true;
		
		// The selection is cleared around the capture, which renders synchronously inside
		// startTrackdataSaving, so the highlight does not appear in the preview.
		TrackSection previous_selected = selected_track_section_;
		setSelectedElement(null);
		
		startTrackdataSaving();
		
		setSelectedElement(previous_selected);
	}
	
	private void ProcessInput(Vector3 input_pos)
	{
		if(selected_track_section_ == null)
			return;
			
        // Touches in the bottom 15% of the screen are ignored; at a height of 1080 that is y below
        // 162.
        if(input_pos.y < Screen.height*0.15)
			return;

        Ray ray = main_cam_.ScreenPointToRay(input_pos);
        RaycastHit hit;
        // A hit counts only if the collider's parent carries a TrackSection.
        if (Physics.Raycast(ray, out hit) && hit.collider != null && hit.collider.transform.parent != null)
        {
            TrackSection section = hit.collider.transform.parent.gameObject.GetComponent<TrackSection>();
            if (section)
            {
                setSelectedElement(section);
				main_cam_.GetComponent<TrackEditorCamera>().MoveToPosition(selected_track_section_.transform.position);
            }
        }     
    }
	
	private void setSelectedElement(TrackSection section)
	{
		bool isStart = true;
		
        if (selected_track_section_)
        {
			SectionPlacement placement_script = selected_track_section_.GetComponent<SectionPlacement>();
			if(placement_script)
			{
				placement_script.setSelected(false);
			}
        }
        if (section)
        {
			// A section named "0" is the start section, which shows the filter list instead of
			// modules.
			isStart = section.name == "0";
			
			SectionPlacement placement_script = section.GetComponent<SectionPlacement>();
			if(placement_script)
			{
				placement_script.setSelected(true);
			}
        }
        else
        {
            track_builder_.filter_tag_ = null;
        }

        selected_track_section_ = section;
		
		// Passing null leaves isStart true, but the selection is null, so FillModuleList runs and
		// offers the start module.
		if(isStart && selected_track_section_ != null)
			ui_.ShowFilters();
		else
			FillModuleList();
	}
	
	public bool doesTrackContainErrors()
	{
		return (error_tick_ > 0);
	}
	
	private void removeTrackSection(TrackSection section)
	{
		if(selected_track_section_.sub_section_)
		{
			// The sub-section is removed first, with its own index shift.
			track_.shiftDownSectionIndecies(selected_track_section_.sub_section_.GetSectionIndex());
			
			SectionPlacement placement_script = selected_track_section_.sub_section_.GetComponent<SectionPlacement>();
			if(placement_script)
			{
				placement_script.removePlacedTracksection();
			}
			else
			{
				GameObject.DestroyImmediate(selected_track_section_.sub_section_.gameObject);
			}
		}
		
		SectionPlacement placement_script2 = section.GetComponent<SectionPlacement>();
		if(placement_script2)
		{
			placement_script2.removePlacedTracksection();
		}
		else
		{
			GameObject.DestroyImmediate(selected_track_section_.gameObject);
		}
	}
	
	public void addError(int add_error)
	{
		// Callers pass positive or negative amounts. Adding +1 and then -1 returns to 0, and if
		// the track is closed the UI shows it as closed again.
		error_tick_ += add_error;
		
		if(error_tick_ > 0)
		{
			ui_.TrackClosed(false);
		}
		else if(track_.IsClosed())
		{
			ui_.TrackClosed(true);
		}
	}
	
	private void updateOnScreenButtons()
	{
		if(selected_track_section_)
		{
			NGUITools.SetActive(onscreen_buttons_[0].gameObject,
				true);
			NGUITools.SetActive(onscreen_buttons_[1].gameObject,
				true);
			// Buttons 0 and 1 appear with any selection, while button 2 appears only when
			// auto-complete is possible.
			NGUITools.SetActive(onscreen_buttons_[2].gameObject,
				track_builder_.AutoCompleteIsPossible());
		}
		else
		{
			foreach(Transform trans in onscreen_buttons_)
			{
				NGUITools.SetActive(trans.gameObject, false);
			}
		}
	}
	
	private void saveTrackdata()
	{
		string saving_path = Application.persistentDataPath + "/tracks/" + trackname_;

		int image_width = 256;
		int image_height = 256;
		
		bool hide_other_think = false;
		if(hide_other_think)
		{
			// layer & 31 keeps the shift inside an int's 32 bits. Layer 8 clears bit value 256,
			// and the matching |= sets it again.
			main_cam_.cullingMask &= ~(1 << (main_cam_.gameObject.layer & 31));
			StartCoroutine(Utils.TakeJPGScreenshot( saving_path, image_width, image_height, main_cam_ ));
			main_cam_.cullingMask |= (1 << (main_cam_.gameObject.layer & 31));
		}
		else
		{
			StartCoroutine(Utils.TakeJPGScreenshot( saving_path, image_width, image_height, main_cam_ ));
		}
	}

    private void startTrackdataSaving()
	{
		// A capture already in progress is not restarted.
		if(saving_trackdata_) {return;}
		
		saving_trackdata_ = true;
		
		int image_width = 256;
		int image_height = 256;
		
		bool hide_other_think = false;
		if(hide_other_think)
		{
			main_cam_.cullingMask &= ~(1 << (main_cam_.gameObject.layer & 31));
		}
		
		// Renders into a 256x256 target with a 24-bit depth buffer. ReadPixels copies from the
		// active render texture, so it is set before the read. It is then reset together with the
		// camera target, so normal rendering returns to the screen.
		RenderTexture screenShot_rt = new RenderTexture(image_width, image_height, 24);
		main_cam_.targetTexture = screenShot_rt;
		
		Texture2D screenshot_t2d = new Texture2D(image_width, image_height, TextureFormat.RGB24, false);
		
		main_cam_.Render();
		
		RenderTexture.active = screenShot_rt;
		screenshot_t2d.ReadPixels (new Rect(0, 0, image_width, image_height), 0, 0);
		
		main_cam_.targetTexture = null;
		RenderTexture.active = null;
		
		UnityEngine.Object.Destroy(screenShot_rt);
		
		if(hide_other_think)
		{
			main_cam_.cullingMask |= (1 << (main_cam_.gameObject.layer & 31));
		}
		
		// Quality 75. The encoder finishes later and is polled through isDone in
		// updateTrackdataSaving.
		encoder_ = new JPGEncoder(screenshot_t2d, 75);
	}
	
	private void updateTrackdataSaving()
	{
		if(!encoder_.isDone)
			return;
		
		saving_trackdata_ = false;
		
		string saving_path = Application.persistentDataPath + "/tracks/" + trackname_;
		
		trackdata_ = encoder_.GetBytes();
		// The .jpg is written next to the .track file written by SerializeTrack, which is the pair
		// the browser lists.
		File.WriteAllBytes(saving_path+".jpg", encoder_.GetBytes());
		
		// Leaves when the save came from the warning, either through the flag or through the
		// warning type still being set.
		if(leave_after_save_ || ui_.current_warning_ == TrackEditorUI.WarningTypes.SAVE_WARNING)
		{
			leave_after_save_ = false;
        	Application.LoadLevel("BackToMenu");
		}
		ui_.ShowWarningWindow(false);
	}
}
