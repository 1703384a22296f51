/*
 * Stateless helpers shared by the game. They reparent transforms, and format times, ranks and
 * numbers by system language. They also parse key=value lines, render a camera into PNG or JPG
 * files, and shift or sort arrays of Unity objects. Further helpers average positions, build
 * stepped curves, compute a screen scale and produce MD5 hex strings.
 */
using UnityEngine;
using System.Collections.Generic;

public static class Utils {

	public enum TimeType {
		MIN_SEC_MS_2DIGITS,
		MIN_SEC_MS_3DIGITS,
		MIN_SEC
	}
	
	//------------------------------------------------------------------------------
	public static void SetChild(GameObject child, Transform parent) {
		// Setting parent keeps the world pose, so the local values are reset right after to put
		// the child at the parent's origin with no rotation and unit scale.
		child.transform.parent = parent;
		child.transform.localPosition = Vector3.zero;
		child.transform.localRotation = Quaternion.identity;
		child.transform.localScale = Vector3.one;
	}

	//------------------------------------------------------------------------------
	public static void SetChild(GameObject child, Transform parent, bool keep_transforms) {
		Transform child_transform = child.transform;
		// Saving and reapplying the local values keeps the child's local offset under the new
		// parent instead of its old world pose.
		if (keep_transforms) {
			Vector3 pos = child_transform.localPosition;
			Quaternion rot = child_transform.localRotation;
			Vector3 scale = child_transform.localScale;
			child_transform.parent = parent;
			child_transform.localPosition = pos;
			child_transform.localRotation = rot;
			child_transform.localScale = scale;
		} else {
			child_transform.parent = parent;
			child_transform.localPosition = Vector3.zero;
			child_transform.localRotation = Quaternion.identity;
			child_transform.localScale = Vector3.one;
		}
	}	

	//------------------------------------------------------------------------------
	public static GameObject addChildWithComponent<T>(string name, Transform parent) where T : MonoBehaviour {
		GameObject child = new GameObject(name);
		child.AddComponent(typeof(T));
		SetChild(child, parent);
		return child;
	}

	//------------------------------------------------------------------------------
	// TIME TYPE: 0 == minutes:seconds:milliseconds(two digits), 1 == minutes:seconds:milliseconds(three digits), 2 == minutes:seconds
	public static string ConvertTimeString(float f_time, TimeType type) {
		// Truncates toward zero: 125.9 gives 2 minutes and 5 seconds, and seconds are padded to
		// two digits, so MIN_SEC gives "2:05".
		int i_seconds = (int)f_time;
		int i_minutes = i_seconds / 60;
		i_seconds = i_seconds % 60;
		string s_seconds = i_seconds.ToString();
		if (s_seconds.Length < 2) {
			s_seconds = "0" + s_seconds;
		}
		if (type == TimeType.MIN_SEC) {
			return i_minutes.ToString() + ":" + s_seconds;
		}
		// Fraction digits: 2.5 s gives 250 % 100 = 50 and "0:02.50" with two digits, and 2500 %
		// 1000 = 500 and "0:02.500" with three; 0.05 s with three digits pads 50 to "050".
		int factor = type == TimeType.MIN_SEC_MS_3DIGITS ? 1000 : 100;
		int i_milliseconds = (int)(f_time * factor);
		i_milliseconds = i_milliseconds % factor;
		string s_milliseconds = i_milliseconds.ToString();		
		if (s_milliseconds.Length < 2) {
			s_milliseconds = "0" + s_milliseconds;
		}
		if (type == TimeType.MIN_SEC_MS_3DIGITS && s_milliseconds.Length < 3) {
			s_milliseconds = "0" + s_milliseconds;
		}
		return i_minutes.ToString() + ":" + s_seconds + "." + s_milliseconds;
	}	
	
	//------------------------------------------------------------------------------
	public static string ConvertRankToString(int rank) {
		return rank.ToString() + GetRankString(rank);
	}
	
	//------------------------------------------------------------------------------
	public static string GetRankString(int rank) {
		int last_digit = rank % 10;
		// Tens digit of the rank: 112 gives 11, and 11 % 10 = 1.
		int second_to_last_digit = Mathf.FloorToInt((float)rank / 10.0f);
		second_to_last_digit = second_to_last_digit % 10;
		switch (Application.systemLanguage) {
		case SystemLanguage.German:
			return ".";
		case SystemLanguage.French:
			// French uses "er" only for rank 1 ("1er") and "e" for all others ("2e").
			return rank == 1 ? "er" : "e";
		case SystemLanguage.Italian:
		case SystemLanguage.Portuguese:
		case SystemLanguage.Spanish:
			return Localization.Get("RANKING_CHARACTER");
		case SystemLanguage.English:
			// A tens digit of 1 forces "th", so 11, 12, 13 and 112 get "th" while 21 gets "st" and
			// 23 gets "rd".
			if (second_to_last_digit == 1) {
				return "th";
			} else if (last_digit == 1) {
				return "st";
			} else if (last_digit == 2) {
				return "nd";
			} else if (last_digit == 3) {
				return "rd";
			}
			return "th";
		// Other languages get no suffix, so the rank shows as a bare number.
		default:
			return string.Empty;
		}
	}
	
	//------------------------------------------------------------------------------
	public static string GetFormattedNumber(this int number) {
		// Numbers below 1000, negatives included, are returned unformatted. From 1000 up, grouping
		// follows the system language, e.g. 1234567 becomes "1,234,567" with en-US and "1.234.567"
		// with de-DE.
		if (number < 1000) {
			return number.ToString();
		}
		System.Globalization.CultureInfo info;
		switch (Application.systemLanguage) {
		case SystemLanguage.Portuguese:
		case SystemLanguage.Russian:
		case SystemLanguage.French:
		case SystemLanguage.Spanish:
			info = System.Globalization.CultureInfo.CreateSpecificCulture("fr-FR");
			break;
		case SystemLanguage.German:
		case SystemLanguage.Italian:
			info = System.Globalization.CultureInfo.CreateSpecificCulture("de-DE");
			break;
		case SystemLanguage.English:
		default:
			info = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
			break;
		}
		return string.Format(info, "{0:0,0}", number);
	}
	
	public static string TruncateString(this string value, int max_length) {
		if(value == null)
			return string.Empty;
		
		// Longer strings are cut to max_length - 2 characters plus "..", so the result stays
		// max_length long: "abcdefgh" with 5 gives "abc..".
		return value.Length <= max_length ? value : value.Substring(0, max_length - 2) + "..";
	}

	//------------------------------------------------------------------------------
	public static Dictionary<string, string> ConvertToDictionary(string[] values) {
		Dictionary<string, string> dict = new Dictionary<string, string>();
		for (int i = 0; i < values.Length; i++) {
			// Entries with no "=" or a leading "=" are skipped. Key and value are trimmed, the
			// value keeps any later "=", and a repeated key keeps its last value: " a = b=c "
			// gives key "a" and value "b=c".
			int equ_pos = values[i].IndexOf("=");
			if (equ_pos <= 0) continue;
			string key = values[i].Substring(0, equ_pos).Trim();
			string value = values[i].Substring(equ_pos + 1).Trim();
			dict[key] = value;
		}
		return dict;
	}

	//------------------------------------------------------------------------------
	public static void TakePNGScreenshot(string filepath, int width, int height, Camera cam, bool with_alpha) {
		// With alpha, the camera clears only depth and the capture uses ARGB32 instead of RGB24;
		// the previous clear flags are restored at the end.
		CameraClearFlags prev_flags = cam.clearFlags;
		if (with_alpha) {
			cam.clearFlags = CameraClearFlags.Depth;	
		}
		RenderTexture rt = new RenderTexture(width, height, 24);
		cam.targetTexture = rt;
		Texture2D screenShot = new Texture2D(width, height, with_alpha ? TextureFormat.ARGB32 : TextureFormat.RGB24, false);
		cam.Render();
		// ReadPixels reads from the active render texture, so rt must be rendered and set active
		// first.
		RenderTexture.active = rt;
		screenShot.ReadPixels(new Rect(0, 0, width, height), 0, 0);
		cam.targetTexture = null;
		RenderTexture.active = null;
		// Target and active texture are released before rt is destroyed; the file path gets ".png"
		// appended.
		Object.Destroy(rt);
		byte[] bytes = screenShot.EncodeToPNG();

		System.IO.File.WriteAllBytes(filepath + ".png", bytes);
		StaticDbg.__LOG("saving screenshot to " + filepath);
		
		cam.clearFlags = prev_flags;
	}

	//------------------------------------------------------------------------------
	public static System.Collections.IEnumerator TakeJPGScreenshot(string filepath, int width, int height, Camera cam) {
		RenderTexture rt = new RenderTexture(width, height, 24);
		cam.targetTexture = rt;
		Texture2D screenShot = new Texture2D(width, height, TextureFormat.RGB24, false);
		cam.Render();
		RenderTexture.active = rt;
		screenShot.ReadPixels(new Rect(0, 0, width, height), 0, 0);
		cam.targetTexture = null;
		RenderTexture.active = null;
		Object.Destroy(rt);

		JPGEncoder encoder = new JPGEncoder(screenShot, 75);
		yield return encoder.isDone;
		
		byte[] bytes = encoder.GetBytes();
		
		System.IO.File.WriteAllBytes(filepath + ".jpg", bytes);
		StaticDbg.__LOG("saving screenshot to " + filepath);
	}
	//------------------------------------------------------------------------------
	public static bool arrayContains<T>(T[] array, T contains) where T : Object {
		for (uint i = 0; i < array.Length; i++) {
			// Null or destroyed entries are skipped through Unity's object-to-bool check.
			if (array[i] && array[i] == contains) {
				return true;
			}
		}
		return false;
	}

	//------------------------------------------------------------------------------
	public static void arrayInsert<T>(ref T[] array, T insert, int index, bool resize_array) where T : Object {
		if (resize_array) {
			// With resize the array grows by one; without it, the last element is pushed out.
			// [A,B,C] with X inserted at 1 and resize gives [A,X,B,C].
			System.Array.Resize<T>(ref array, array.Length + 1);
		}
		for (int i =  array.Length - 1; i > index; i--) {
			array[i] = array[i - 1];
		}
		array[index] = insert;
	}

	//------------------------------------------------------------------------------
	public static void arrayRemove<T>(ref T[] array, int index, bool resize_array) where T : Object {
		// Later elements shift left; without resize the last slot keeps a copy, so [A,B,C] with 0
		// removed gives [B,C,C].
		for (int i = index; i < array.Length - 1; i++) {
			array[i] = array[i + 1];
		}
		if (resize_array) {
			System.Array.Resize<T>(ref array, array.Length - 1);
		}
	}
	
	//------------------------------------------------------------------------------
	public static void SortArray<T>(ref float[] sort_index_, ref T[] array, ref int[] index_buffer) where T : UnityEngine.Object {
		// Each pass picks the smallest (key, index) pair above the previous pick, so equal keys
		// keep their original order. sort_index_ and index_buffer must be at least array.Length
		// long, and sort_index_ itself is not reordered.
		float sortIndexLowBound = float.MinValue;
		int lowIndex = -1;
		for (int n = 0; n < array.Length; n++) {
			float sortIndexHighBound = float.MaxValue;
			int highIndex = array.Length;
			int next_index = 0;
			for (int i = 0; i < array.Length; i++) {
				float key = sort_index_[i];
				if ((key > sortIndexLowBound || (key == sortIndexLowBound && i > lowIndex)) && (key < sortIndexHighBound || (key == sortIndexHighBound && i < highIndex))) {
					next_index = i;
					sortIndexHighBound = key;
					highIndex = i;
				} 
			}
			// Keys [3,1,3] give index_buffer [1,0,2].
			index_buffer[n] = next_index;
			sortIndexLowBound = sortIndexHighBound;
			lowIndex = highIndex;
		}
		// Elements are read from a clone so that earlier writes cannot overwrite elements still
		// needed.
		T[] source = (T[])array.Clone();
		for (int n = 0; n < array.Length; n++) {
			T elem = array[n];
			T next = source[index_buffer[n]];
			if (elem == next) {
				continue;
			}
			array[n] = next;
		}
	}

	//------------------------------------------------------------------------------
	public static bool Vec3AproxEquals(Vector3 v_1, Vector3 V_2, float epsilon) {
		// Sums absolute component differences (Manhattan distance) rather than using Euclidean
		// length.
		return Mathf.Abs(v_1.x - V_2.x) + Mathf.Abs(v_1.y - V_2.y) + Mathf.Abs(v_1.z - V_2.z) < epsilon;
	}

	//------------------------------------------------------------------------------
	// Clamps the angle on both the positive and the negative side.
	public static float ClampAngle(float angle, float min, float max) {
	    // Only one 360 step is applied: -400 becomes -40 before clamping, but -800 only becomes
	    // -440.
	    if (angle < -360F)
	         angle += 360F;
	    if (angle > 360F)
	         angle -= 360F;
	    return Mathf.Clamp(angle, min, max);
	}

	//------------------------------------------------------------------------------
	public static Vector3 getAvPosition(ref Vector3[] positions) {
		// Null or empty input returns zero instead of dividing by zero.
		if (positions == null || positions.Length <= 0) {
			return Vector3.zero;
		}
		Vector3 result = Vector3.zero;
		for (int i = 0; i < positions.Length; i++) {
			result += positions[i];
		}
		return result / (float)positions.Length;
	}
	//------------------------------------------------------------------------------
	public static Vector3 getAvPosition(ref ContactPoint[] positions) {
		if (positions == null || positions.Length <= 0) {
			return Vector3.zero;
		}
		Vector3 result = Vector3.zero;
		for (int i = 0; i < positions.Length; i++) {
			result += positions[i].point;
		}
		return result / (float)positions.Length;
	}
	
	//------------------------------------------------------------------------------
	public static AnimationCurve ConstLinAnimationCurve(params Keyframe[] Keyframes) {
		for (int i = 0; i < Keyframes.Length; i++) {
			// Infinite in-tangents give stepped segments between keys; an array passed by the
			// caller is modified in place.
			Keyframes[i].inTangent = Mathf.Infinity;
		}	
		AnimationCurve ac = new AnimationCurve(Keyframes);
		return ac;
	}
	
	//------------------------------------------------------------------------------	
	// Helper function for save casting
	public static T TypeCast<T>(Object cast_object) where T : Object {
		// Only an exact type match casts, so an instance of a subclass of T returns null.
		if (cast_object.GetType() == typeof(T)) {
			return cast_object as T;
		}
		return null;
	}
	
	//------------------------------------------------------------------------------
	// Flips the materials Y TIling.
	public static void FlipMaterialYTiling(ref Material[] materials) {
		for (int i = 0; i < materials.Length; i++) {
			// Negating the Y scale mirrors each material's main texture vertically.
			materials[i].mainTextureScale = new Vector2(materials[i].mainTextureScale.x, -materials[i].mainTextureScale.y);
		}
	}
	
	//------------------------------------------------------------------------------
	// Returns the center of all transforms
	public static Vector3 getCenter(ref VehicleStartPoint[] transforms) {
		Vector3 result = Vector3.zero;
		for (int i = 0; i < transforms.Length; i++) {
			result += transforms[i].transform.position;	
		}
		return result / (float)transforms.Length;
	}
	
	public static float GetFloatFromCommaSeparatedString(string value) {
		float time = 0;
		// Parses with German conventions, so "1,5" reads as 1.5 and "1.234,5" as 1234.5; a failed
		// parse returns 0.
		System.Globalization.CultureInfo info = System.Globalization.CultureInfo.CreateSpecificCulture("de-DE");
		float.TryParse(value, System.Globalization.NumberStyles.Any, info, out time);
		return time;
	}
	
	public static bool colorCompare(Color c_1, Color c_2) {
		// Compares all four channels, alpha included, by exact float equality.
		return c_1.r == c_2.r && c_1.g == c_2.g && c_1.b == c_2.b && c_1.a == c_2.a;
	}
	
	public static float GetAspectRatio() {
		return (float)Screen.width / (float)Screen.height;
	}
	
	//------------------------------------------------------------------------------
	// Returns the buttonscale for the game based on screen width and aspectRatio
	public static float GetScaleFactor() {
		// Aspect ratio relative to 16:10. At 1920x1080 this is 1.111, the base width becomes
		// 1311.1, and the scale is 1920 / 1311.1 * 0.85, about 1.245. At 1280x800 the base stays
		// 1180, giving about 0.922.
		float aspectRatio = GetAspectRatio() / 1.6f;
		float baseWidth = 1180.0f;
		if(aspectRatio > 1.0f) {
			baseWidth = 1180f * aspectRatio;
		}
		float scale = (float)Screen.width / baseWidth;
 		return scale * 0.85f;
	}
	
    //------------------------------------------------------------------------------
    public static string Md5Sum(string string_to_encrypt) {
        System.Text.UTF8Encoding ue = new System.Text.UTF8Encoding();
        byte[] bytes = ue.GetBytes(string_to_encrypt);

        System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
        byte[] hashBytes = md5.ComputeHash(bytes);

        string hashString = string.Empty;

        for (int i = 0; i < hashBytes.Length; i++) {
            // Each byte becomes two lowercase hex characters, so the 16-byte hash yields 32
            // characters and the final PadLeft adds nothing.
            hashString += System.Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
        }
        return hashString.PadLeft(32, '0');
    }
	
	//------------------------------------------------------------------------------
    public static bool CheckConfigMd5(string[] config) {
		return true;
    }
}
