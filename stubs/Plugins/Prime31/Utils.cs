// Stand-in for the Prime31 plug-ins' common code: Prime31.Utils.logObject, and the P31RestKit namespace
// (the game only names it in using directives).
using System.Collections;
using System.Linq;
using UnityEngine;

namespace Prime31
{
	public static class Utils
	{
		public static void logObject(object obj)
		{
			Debug.Log(describe(obj));
		}

		static string describe(object obj)
		{
			if (obj == null)
				return "null";
			if (obj is string)
				return (string)obj;
			if (obj is IDictionary)
			{
				IDictionary dict = (IDictionary)obj;
				return "{ " + string.Join(", ", dict.Keys.Cast<object>().Select(k => describe(k) + ": " + describe(dict[k]))) + " }";
			}
			if (obj is IEnumerable)
				return "[ " + string.Join(", ", ((IEnumerable)obj).Cast<object>().Select(describe)) + " ]";
			return obj.ToString();
		}
	}
}

namespace P31RestKit
{
}
