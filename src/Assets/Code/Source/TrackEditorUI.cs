/*
 * Drives the editor panel by switching between the filter buttons and a row of module entries. The
 * entries are built from the prefab and spaced along x, and their buttons send OnSelected to
 * module_target_. The panel also shows the save button for closed tracks, and a warning window
 * whose kind is kept in current_warning_.
 */
using UnityEngine;
using System.Collections.Generic;

public class TrackEditorUI : MonoBehaviour
{
	public enum WarningTypes
	{
		NO_WARNING,
		SAVE_WARNING
	}

	public Transform[] filter_buttons_;
	public Transform back_to_filters_;
	public Transform save_button_;
	public Transform warning_window_;

	// one module entry: root (named after the section type) > holder > button sending OnSelected
	// to module_target_ (the TrackEditor's object), with a sprite "Icon" somewhere below the root
	public Transform modules_root_;
	public GameObject module_prefab_;
	public GameObject module_target_;
	public float module_spacing_ = 160.0f;

	public WarningTypes current_warning_ = WarningTypes.NO_WARNING;

	private List<GameObject> modules_ = new List<GameObject>();

	public void Show()
	{
		NGUITools.SetActive(gameObject, true);
		// Opening the panel always starts without a warning, and current_warning_ is reset to
		// NO_WARNING.
		ShowWarningWindow(false);
	}

	public void Hide()
	{
		NGUITools.SetActive(gameObject, false);
	}

	public void ShowFilters()
	{
		clearModules();
		showFilterButtons(true);
		NGUITools.SetActive(back_to_filters_.gameObject, false);
	}

	public void ShowStartModule(string module_name, string icon)
	{
		SetModules(new string[] { module_name }, new string[] { icon });
		NGUITools.SetActive(back_to_filters_.gameObject, false);
	}

	public void SetModules(string[] names, string[] icons)
	{
		clearModules();
		showFilterButtons(false);
		NGUITools.SetActive(back_to_filters_.gameObject, true);

		// Names and icons are paired by index, so icons must hold at least as many entries as
		// names.
		for(int a=0; a<names.Length; a++)
		{
			GameObject module = NGUITools.AddChild(modules_root_.gameObject, module_prefab_);
			module.name = names[a];
			// Entries sit side by side: with a spacing of 160, the third entry (a=2) lands at
			// x=320.
			module.transform.localPosition = new Vector3(module_spacing_ * a, 0, 0);

			GameObject icon = CustomMonoBehaviour.getChildByName(module, "Icon");
			if(icon && icon.GetComponent<UISprite>())
				icon.GetComponent<UISprite>().spriteName = icons[a];

			UIButtonMessage message = module.GetComponentInChildren<UIButtonMessage>();
			if(message)
			{
				message.target = module_target_;
				message.functionName = "OnSelected";
			}

			modules_.Add(module);
		}
	}

	public void TrackClosed(bool closed)
	{
		NGUITools.SetActive(save_button_.gameObject, closed);
	}

	public void ShowSaveWarning()
	{
		current_warning_ = WarningTypes.SAVE_WARNING;
		ShowWarningWindow(true);
	}

	public void ShowWarningWindow(bool show)
	{
		NGUITools.SetActive(warning_window_.gameObject, show);
		// Only hiding resets the kind, so ShowSaveWarning must set it before showing.
		if(!show)
			current_warning_ = WarningTypes.NO_WARNING;
	}

	private void showFilterButtons(bool show)
	{
		for(int a=0; a<filter_buttons_.Length; a++)
		{
			NGUITools.SetActive(filter_buttons_[a].gameObject, show);
		}
	}

	private void clearModules()
	{
		for(int a=0; a<modules_.Count; a++)
		{
			// Destroy takes effect at the end of the frame, but the list is emptied now so the
			// next rows start fresh.
			Destroy(modules_[a]);
		}
		modules_.Clear();
	}
}
