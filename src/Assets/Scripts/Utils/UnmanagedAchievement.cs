/*
 * Pairs an achievement identifier with its completed flag; the constructor sets both.
 */
using UnityEngine;

public class UnmanagedAchievement
{
    public bool   completed_   = false;
    public string identifier_  = string.Empty;

    public UnmanagedAchievement(string id, bool completed)
    {
        identifier_  = id;
        completed_   = completed;
    }
}
