using UnityEngine;

[System.Serializable]
public class TrackTag : ScriptableObject
{
    /// <summary>
    /// Do NOT CHANGE TAG IDS!
    /// </summary>
    public uint tag_id_;
    /// <summary>
    /// Matching in TrackSection compares tag objects, so this name is never used for matching.
    /// </summary>
    public string tag_name_ = "No Tag Name";
}
