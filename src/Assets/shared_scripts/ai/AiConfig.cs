using UnityEngine;
//A small nugget of data to define an AI profile.
public class AiConfig : ScriptableObject
{
    /// <summary>
    /// List of AISetup entries held by this asset.
    /// </summary>
    public AISetup[] profile_collection_;
}
