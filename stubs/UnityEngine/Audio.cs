// Stand-in for the Unity engine: audio. Nothing is heard; a source keeps its settings and whether it plays.
namespace UnityEngine
{
	public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }
	public enum AudioSpeakerMode { Raw = 0, Mono = 1, Stereo = 2, Quad = 3, Surround = 4, Mode5point1 = 5, Mode7point1 = 6, Prologic = 7 }

	public static class AudioSettings
	{
		public static AudioSpeakerMode speakerMode { get; set; } = AudioSpeakerMode.Stereo;
	}

	public class AudioClip : Object
	{
		internal AudioClip(string name, float length)
		{
			this.name = name;
			this.length = length;
			AssetList.Add(this);
		}

		// Length in seconds; 0 when unknown (a placeholder), and then a source plays it until stopped.
		public float length { get; private set; }
		public bool isReadyToPlay { get { return true; } }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool _3D, bool stream)
		{
			return new AudioClip(name, frequency > 0 ? (float)lengthSamples / frequency : 0f);
		}
	}

	public class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
		public static bool pause { get; set; }
	}

	public class AudioSource : Behaviour
	{
		bool playing_;
		bool awoken_;
		float start_time_;
		float start_position_;

		public AudioSource() { }

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool playOnAwake { get; set; } = true;
		public int priority { get; set; } = 128;
		public float dopplerLevel { get; set; } = 1f;
		public float minDistance { get; set; } = 1f;
		public float maxDistance { get; set; } = 500f;
		public AudioRolloffMode rolloffMode { get; set; } = AudioRolloffMode.Logarithmic;
		public bool ignoreListenerPause { get; set; }
		public bool ignoreListenerVolume { get; set; }

		float Elapsed { get { return (Time.time - start_time_) * Mathf.Abs(pitch); } }

		// Plays until Stop; a clip of known length that does not loop ends after its length.
		public bool isPlaying
		{
			get
			{
				if (playing_ && !loop && clip != null && clip.length > 0f && start_position_ + Elapsed >= clip.length)
					playing_ = false;
				return playing_;
			}
		}

		// Seconds into the clip.
		public float time
		{
			get
			{
				if (!isPlaying)
					return start_position_;
				float t = start_position_ + Elapsed;
				return clip != null && clip.length > 0f ? t % clip.length : t;
			}
			set
			{
				start_position_ = value;
				start_time_ = Time.time;
			}
		}

		// Like Unity, a source without a clip does not play.
		public void Play()
		{
			if (clip == null)
				return;
			playing_ = true;
			start_time_ = Time.time;
			if (start_position_ < 0f || (clip.length > 0f && start_position_ >= clip.length))
				start_position_ = 0f;
		}

		public void Stop()
		{
			playing_ = false;
			start_position_ = 0f;
		}

		public void PlayOneShot(AudioClip clip, float volumeScale) { }

		internal override void Activated()
		{
			if (awoken_)
				return;
			awoken_ = true;
			if (playOnAwake && enabled)
				Play();
		}

		internal override void ResetEngineState()
		{
			playing_ = false;
			awoken_ = false;
			start_position_ = 0f;
		}
	}
}
