using UnityEngine;
using System;
// a simple struct that defines an unique tempermentality for an ai profile. 
public class AiProfile : ScriptableObject{

    public string user_name_ = " Ai Profile Name";
    public int id_ = 1;
    [Range(0, 1)]
    public float aggressiveness_factor_ = 0;
    [Range(0, 1)]
    public float skill_factor_ = 0;
    /// <summary>
    /// Flat at 1 by default. AIController samples it at elapsed time over race_mod_frequency_.
    /// </summary>
    public AnimationCurve race_mod_curve_ = AnimationCurve.Linear(0.0f, 1.0f, 1.0f, 1.0f);
    public float race_mod_frequency_ = 30f;
}
