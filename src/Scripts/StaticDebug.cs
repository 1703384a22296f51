/*
 * Routes log text to Debug.Log only while a static flag is set, and the flag is off by default.
 */
using UnityEngine;

public static class StaticDbg
{

	public static bool DEBUG_LOG_ENABLED_ = false;

	public static void __LOG(string text)
	{
		if (DEBUG_LOG_ENABLED_)
		{
			Debug.Log(text);
		}
	}
}
