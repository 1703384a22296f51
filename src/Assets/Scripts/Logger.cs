/*
 * Declares developer and priority enums and a static Logger whose logged_devs_ and
 * logged_priority_ fields hold filter settings, plus helpers that map configuration strings to
 * those enums.
 */
using UnityEngine;

public enum Developer
{
	NO_ONE = -1,
	CSTOCKER,
	CDALEY,
	GCALDEMEX,
	CYBETIX
}

public enum Priority
{
	LOW_PRIORITY = 0,
	MED_PRIORITY = 1,
	HIGH_PRIORITY = 2,
}

public static class Logger
{
	public static Developer logged_devs_;
	public static Priority logged_priority_ = Priority.HIGH_PRIORITY;

	public static void Log(Developer dev, object message)
	{
		Log(dev, message, Priority.HIGH_PRIORITY);
	}
	
	public static void Log(Developer dev, object message, Priority prio)
	{
	}
	
	public static void LogError(Developer dev, object message)
	{
	}

	private static void readCFGFile()
	{
	}
	
	/// <summary>
	/// An unrecognised string, including null, maps to NO_ONE (-1), which matches no listed
	/// developer.
	/// </summary>
	private	static Developer stringToDeveloper(string dev_string)
	{
		if (dev_string == "DEVELOPER_A")
		{
			return Developer.CSTOCKER;
		}
		else if (dev_string == "DEVELOPER_B")
		{
			return Developer.CDALEY;
		}
		else if (dev_string == "DEVELOPER_C")
		{
			return Developer.GCALDEMEX;
		}
		else
		{
			return Developer.NO_ONE;
		}
	}

	/// <summary>
	/// Any string other than the low and medium names falls back to HIGH_PRIORITY, the same default
	/// that logged_priority_ starts with.
	/// </summary>
	private static Priority stringToPriority(string prio_string)
	{
		if (prio_string == "LOW_PRIORITY")
		{
			return Priority.LOW_PRIORITY;
		}
		else if (prio_string == "MED_PRIORITY")
		{
			return Priority.MED_PRIORITY;
		}
		else
		{
			return Priority.HIGH_PRIORITY;
		}
	}
}
