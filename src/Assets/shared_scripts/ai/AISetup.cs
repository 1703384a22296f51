using System;
using UnityEngine;

// this class is only used for the editor.

[System.Serializable]
public class AISetup
{
    /// <summary>
    /// One editor entry pairing an AI profile with a vehicle and a material.
    /// </summary>
    public AiProfile profile_;
    public VehicleDescription vehicle_;
    public MaterialSwitch material_;
}
