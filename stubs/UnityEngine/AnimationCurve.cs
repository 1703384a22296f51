// Stand-in for the Unity engine: AnimationCurve with Keyframe, WrapMode and Gradient.
using System;

namespace UnityEngine
{
	/// <summary>
	/// A curve keeps its own sorted copy of the keys. Evaluate holds the end values or wraps the
	/// time (Loop or PingPong) outside the keys, finds the neighbouring pair around the time and
	/// blends them with Hermite. Gradient answers white for any time.
	/// </summary>
	public enum WrapMode
	{
		Default = 0,
		Once = 1,
		Clamp = 1,
		Loop = 2,
		PingPong = 4,
		ClampForever = 8
	}

	public struct Keyframe
	{
		public float time { get; set; }
		public float value { get; set; }
		public float inTangent { get; set; }
		public float outTangent { get; set; }

		public Keyframe(float time, float value) : this(time, value, 0f, 0f)
		{
		}

		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			this.time = time;
			this.value = value;
			this.inTangent = inTangent;
			this.outTangent = outTangent;
		}
	}

	// Curve through keyframes, cubic Hermite between neighbours using their tangents.
	public class AnimationCurve
	{
		Keyframe[] keys_;

		public WrapMode preWrapMode = WrapMode.ClampForever;
		public WrapMode postWrapMode = WrapMode.ClampForever;

		public AnimationCurve(params Keyframe[] keys)
		{
			this.keys = keys;
		}

		// Returns a copy like Unity; assigning sorts the keys by time.
		public Keyframe[] keys
		{
			get { return (Keyframe[])keys_.Clone(); }
			set
			{
				keys_ = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
				Array.Sort(keys_, (p, q) => p.time.CompareTo(q.time));
			}
		}

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			if (timeStart == timeEnd)
			{
				return new AnimationCurve(new Keyframe(timeStart, valueStart));
			}
			float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
		}

		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			if (timeStart == timeEnd)
			{
				return new AnimationCurve(new Keyframe(timeStart, valueStart));
			}
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
		}

		public float Evaluate(float time)
		{
			int count = keys_.Length;
			if (count == 0)
			{
				return 0f;
			}
			Keyframe first = keys_[0];
			Keyframe last = keys_[count - 1];
			if (count == 1)
			{
				return first.value;
			}
			float span = last.time - first.time;
			if (time < first.time)
			{
				time = Wrap(preWrapMode, time, first.time, span);
			}
			else if (time > last.time)
			{
				time = Wrap(postWrapMode, time, first.time, span);
			}
			if (time <= first.time)
			{
				return first.value;
			}
			if (time >= last.time)
			{
				return last.value;
			}
			int i = 1;
			while (keys_[i].time < time)
			{
				i++;
			}
			return Hermite(keys_[i - 1], keys_[i], time);
		}

		static float Wrap(WrapMode mode, float time, float start, float span)
		{
			if (span <= 0f)
			{
				return time;
			}
			if (mode == WrapMode.Loop)
			{
				return start + Mathf.Repeat(time - start, span);
			}
			if (mode == WrapMode.PingPong)
			{
				return start + Mathf.PingPong(time - start, span);
			}
			return time;
		}

		static float Hermite(Keyframe k0, Keyframe k1, float time)
		{
			float dt = k1.time - k0.time;
			if (dt <= 0f)
			{
				return k1.value;
			}
			// An infinite tangent makes the curve hold the left key's value (stepped).
			if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
			{
				return time >= k1.time ? k1.value : k0.value;
			}
			float s = (time - k0.time) / dt;
			float s2 = s * s;
			float s3 = s2 * s;
			float m0 = k0.outTangent * dt;
			float m1 = k1.inTangent * dt;
			return (2f * s3 - 3f * s2 + 1f) * k0.value + (s3 - 2f * s2 + s) * m0 + (-2f * s3 + 3f * s2) * k1.value + (s3 - s2) * m1;
		}
	}

	// Colour ramp; only the default one (white all along) exists here, as keys are never set from code.
	public class Gradient
	{
		public Color Evaluate(float time)
		{
			return Color.white;
		}
	}
}
