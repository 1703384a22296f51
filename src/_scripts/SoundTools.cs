/*
 * Sound-effect service that registers itself with SingletonManager in Awake. It owns one fixed
 * AudioSource per menuAudioSource_ENUM entry on its own GameObject, with clips from Resources or
 * from a MenuSceneAudio, and plays, stops or fades them by enum value. Named sounds load from
 * sound_path_ through a clip cache and play on throwaway sources, which Update destroys once they
 * stop. It also builds configured sources for other objects and keeps the pause flag and sound
 * volume that its play calls, and JukeboxPlayer, check.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using P31RestKit;

/// <summary>
/// Serializable so Unity shows and saves these fields in the Inspector wherever a component holds
/// one.
/// </summary>
[Serializable]
public class AudioSourceParameter
{
	public float min_dist_ = 20.0f;
	public float max_dist_ = 400.0f;
	
	public int priority_ = 128;
	public float doppler_level_ = 0.4f;
	public float volume_ = 0.8f;
}

public class Audio_SourceDetail
{
	public AudioSource audio_source = null;                            // Actual audio source
	public SoundTools.AudioSourceInfo as_info_;
}

public class Audio_Source
{
	public AudioSource audio_source = null;                            // Actual audio source
	public float volume = 0.0f;
}

public class SoundTools : MonoBehaviour
{
	/// <summary>
	/// Settings that createAudioSource copies onto a new AudioSource; the two fade steps are not
	/// copied there.
	/// </summary>
	[Serializable]
	public class AudioSourceInfo
	{
		public AudioClip audioClip_ = null;

		public float volume = 1.0f;
		public float dopplerLevel = 1.0f;
		public int priority = 128;

		public float minDistance = 1.0f;
		public float maxDistance = 500.0f;

		public bool playOnAwake = false;
		public bool loop = false;

		public bool ignoreListenerPause = false;
		public bool ignoreListenerVolume = false;

		public float fade_in_step_ = 0.006f;
		public float fade_out_step_ = 0.006f;
	}

	// the menu's fixed audio sources, one each
	public enum menuAudioSource_ENUM
	{
		/// <summary>
		/// Each value indexes fixed_audio_sources_ and fixed_fade_step_, and
		/// NUM_MENU_AUDIO_SOURCES, 13, sizes both. initMenuAudioSources reaches the upgrade and
		/// powerup entries by adding 0 to 3 to the first of each, so those two runs of four must
		/// keep this order.
		/// </summary>
		UPGRADE_TOPSPEED = 0,
		UPGRADE_ACCELERATION,
		UPGRADE_BRAKES,
		UPGRADE_BOOST,
		ADD_POWERUP_SPEED_GUIDE,
		ADD_POWERUP_BRAKE_ASSIST,
		ADD_POWERUP_QUICK_RECOVERY,
		ADD_POWERUP_RAMMBOCK,
		BUY,
		ADD_DIAMONDS,
		PURCHASE_DIAMONDS,
		COUNT_XP,
		WARNING,

		NUM_MENU_AUDIO_SOURCES
	}

	// folder under Resources of the sounds played by name
	public string sound_path_ = "sound/";

	[Range( 0.0f, 1.0f )]
	public float sound_volume_ = 1.0f;

	private bool sfx_paused_ = false;
	private bool is_reward_screen_ = false;

	/// <summary>
	/// Parallel arrays indexed by the enum; a fade step above 0 means that source is fading out.
	/// </summary>
	private AudioSource[] fixed_audio_sources_;
	private float[] fixed_fade_step_;

	/// <summary>
	/// Clips loaded by name, null results included, which getAudioClip tries to load again.
	/// </summary>
	private Dictionary<string, AudioClip> audio_clips_ = new Dictionary<string, AudioClip>();
	/// <summary>
	/// Sources made by playSoundOneShot, kept here until updatePendingAudio destroys them after
	/// they stop.
	/// </summary>
	private List<AudioSource> pending_audio_ = new List<AudioSource>();

	/// <summary>
	/// Every source starts non-looping, with doppler off and top priority 0; the three set to loop
	/// below play until they are stopped or faded.
	/// </summary>
	void Awake()
	{
		int num_sources = (int)menuAudioSource_ENUM.NUM_MENU_AUDIO_SOURCES;
		fixed_audio_sources_ = new AudioSource[num_sources];
		fixed_fade_step_ = new float[num_sources];

		for( int i = 0; i < num_sources; i++ )
		{
			fixed_audio_sources_[i] = gameObject.AddComponent<AudioSource>();
			fixed_audio_sources_[i].playOnAwake = false;
			fixed_audio_sources_[i].priority = 0;
			fixed_audio_sources_[i].dopplerLevel = 0.0f;
			fixed_audio_sources_[i].loop = false;
		}

		// looping ones, stopped by their callers
		fixed_audio_sources_[(int)menuAudioSource_ENUM.ADD_DIAMONDS].loop = true;
		fixed_audio_sources_[(int)menuAudioSource_ENUM.COUNT_XP].loop = true;
		fixed_audio_sources_[(int)menuAudioSource_ENUM.WARNING].loop = true;

		// these two are not part of the menu scene's audio
		fixed_audio_sources_[(int)menuAudioSource_ENUM.COUNT_XP].clip = getAudioClip( "count_xp" );
		fixed_audio_sources_[(int)menuAudioSource_ENUM.WARNING].clip = getAudioClip( "warning" );

		SingletonManager.setSoundTools( this );
	}

	/// <summary>
	/// Takes at most four clips from each array. Six upgrade clips fill only the four upgrade
	/// slots, while two fill TOPSPEED and ACCELERATION and leave the other slots as they were. A
	/// null buy, diamond or purchase clip clears its slot.
	/// </summary>
	public void initMenuAudioSources( MenuSceneAudio menu_audio )
	{
		if( menu_audio == null || menu_audio.interface_ == null )
			return;

		InterfaceSound snd = menu_audio.interface_;

		if( snd.upgrade_vehicle_ != null )
		{
			for( int i = 0; i < snd.upgrade_vehicle_.Length && i < 4; i++ )
				setFixedAudioClip( menuAudioSource_ENUM.UPGRADE_TOPSPEED + i, snd.upgrade_vehicle_[i] );
		}

		if( snd.add_powerup_ != null )
		{
			for( int i = 0; i < snd.add_powerup_.Length && i < 4; i++ )
				setFixedAudioClip( menuAudioSource_ENUM.ADD_POWERUP_SPEED_GUIDE + i, snd.add_powerup_[i] );
		}

		setFixedAudioClip( menuAudioSource_ENUM.BUY, snd.buy_upgrade_ );
		setFixedAudioClip( menuAudioSource_ENUM.ADD_DIAMONDS, snd.add_diamonds_loop_ );
		setFixedAudioClip( menuAudioSource_ENUM.PURCHASE_DIAMONDS, snd.purchase_diamonds_ );
	}

	/// <summary>
	/// Stops and swaps only when the clip differs, so calling initMenuAudioSources again with the
	/// same clips does not cut off a sound that is playing.
	/// </summary>
	void setFixedAudioClip( menuAudioSource_ENUM type, AudioClip clip )
	{
		AudioSource src = fixed_audio_sources_[(int)type];
		if( src.clip != clip )
		{
			src.Stop();
			src.clip = clip;
		}
	}

	public AudioSource getFixedAudioSource( menuAudioSource_ENUM type )
	{
		return fixed_audio_sources_[(int)type];
	}

	/// <summary>
	/// Clears any running fade so it cannot drain the restarted sound. The volume is the product of
	/// three factors: 0.5 with a sound volume of 0.8 and a mixer value of 1 gives 0.4. While
	/// paused, only sources that ignore listener pause play.
	/// </summary>
	public void playFixedAudioSource( menuAudioSource_ENUM type, float pitch, float volume )
	{
		AudioSource src = fixed_audio_sources_[(int)type];
		if( src == null || src.clip == null )
			return;

		if( sfx_paused_ && !src.ignoreListenerPause )
			return;

		fixed_fade_step_[(int)type] = 0.0f;

		src.pitch = pitch;
		src.volume = volume * sound_volume_ * SingletonManager.AudioMixer.vol_fixed_audio_sources_;
		src.Play();
	}

	public void stopFixedAudioSource( menuAudioSource_ENUM type )
	{
		AudioSource src = fixed_audio_sources_[(int)type];
		fixed_fade_step_[(int)type] = 0.0f;

		if( src != null )
			src.Stop();
	}

	// lowers the volume by step each frame, stops at 0
	public void startFadeOutFixedAudioSource( menuAudioSource_ENUM type, float step )
	{
		// Ignored for a source that is not playing; a step of 0 or less leaves it playing, since
		// executeFadeOut skips such entries.
		AudioSource src = fixed_audio_sources_[(int)type];
		if( src == null || !src.isPlaying )
			return;

		fixed_fade_step_[(int)type] = step;
	}

	/// <summary>
	/// Volume 0.4 with step 0.1 stops after four frames. A source that stopped by itself is also
	/// settled here, and its volume stays at 0 until playFixedAudioSource sets it again.
	/// </summary>
	void executeFadeOut()
	{
		for( int i = 0; i < fixed_audio_sources_.Length; i++ )
		{
			if( fixed_fade_step_[i] <= 0.0f )
				continue;

			AudioSource src = fixed_audio_sources_[i];
			src.volume -= fixed_fade_step_[i];

			if( src.volume <= 0.0f || !src.isPlaying )
			{
				src.Stop();
				src.volume = 0.0f;
				fixed_fade_step_[i] = 0.0f;
			}
		}
	}

	/// <summary>
	/// A cached null is not returned, so a missing sound is looked up in Resources on every call.
	/// </summary>
	AudioClip getAudioClip( string sound_name )
	{
		AudioClip clip = null;
		if( audio_clips_.TryGetValue( sound_name, out clip ) && clip != null )
			return clip;

		clip = Resources.Load<AudioClip>( sound_path_ + sound_name );
		audio_clips_[sound_name] = clip;
		return clip;
	}

	// plays the named sound on its own source, deleted once it is done
	public void playSoundOneShot( string sound_name, int priority = 0, float volume = 1.0f, bool ignore_pause = false, float pitch_min = 1.0f, float pitch_max = 1.0f )
	{
		// With ignore_pause the source also ignores AudioListener pause, so it is heard while
		// effects are paused. Volume uses sound_volume_ but not the mixer, and pitch is random
		// between pitch_min and pitch_max, which is exactly 1 with the defaults.
		if( sfx_paused_ && !ignore_pause )
			return;

		AudioClip clip = getAudioClip( sound_name );
		if( clip == null )
			return;

		AudioSource src = gameObject.AddComponent<AudioSource>();
		src.playOnAwake = false;
		src.loop = false;
		src.clip = clip;
		src.priority = priority;
		src.dopplerLevel = 0.0f;
		src.ignoreListenerPause = ignore_pause;
		src.volume = volume * sound_volume_;
		src.pitch = UnityEngine.Random.Range( pitch_min, pitch_max );
		src.Play();

		pending_audio_.Add( src );
	}

	/// <summary>
	/// Walks backwards so RemoveAt does not skip the next entry; entries whose component is already
	/// destroyed are dropped as well.
	/// </summary>
	void updatePendingAudio()
	{
		for( int i = pending_audio_.Count - 1; i >= 0; i-- )
		{
			AudioSource src = pending_audio_[i];
			if( src != null && src.isPlaying )
				continue;

			if( src != null )
				Destroy( src );
			pending_audio_.RemoveAt( i );
		}
	}

	/// <summary>
	/// Stops and destroys every tracked one-shot, playing or not, and empties the list.
	/// </summary>
	public void deletePendingAudio()
	{
		for( int i = 0; i < pending_audio_.Count; i++ )
		{
			if( pending_audio_[i] != null )
			{
				pending_audio_[i].Stop();
				Destroy( pending_audio_[i] );
			}
		}
		pending_audio_.Clear();
	}

	/// <summary>
	/// Makes a GameObject named after the clip, parented to and placed at parent when one is given;
	/// as_info must not be null. The source is neither tracked nor played here: the caller owns it
	/// and can start it with PlayAudioSource.
	/// </summary>
	public AudioSource createAudioSource( AudioClip audio_clip, GameObject parent, AudioSourceInfo as_info )
	{
		GameObject obj = new GameObject( audio_clip != null ? audio_clip.name : "AudioSource" );
		if( parent != null )
		{
			obj.transform.parent = parent.transform;
			obj.transform.position = parent.transform.position;
		}

		AudioSource src = obj.AddComponent<AudioSource>();
		src.clip = audio_clip;

		src.volume = as_info.volume;
		src.dopplerLevel = as_info.dopplerLevel;
		src.priority = as_info.priority;

		src.minDistance = as_info.minDistance;
		src.maxDistance = as_info.maxDistance;

		src.playOnAwake = as_info.playOnAwake;
		src.loop = as_info.loop;

		src.ignoreListenerPause = as_info.ignoreListenerPause;
		src.ignoreListenerVolume = as_info.ignoreListenerVolume;

		return src;
	}

	public void PlayAudioSource( AudioSource audio_source )
	{
		if( audio_source == null )
			return;

		// Same rule as the fixed sources: skipped while paused unless the source ignores listener
		// pause.
		if( sfx_paused_ && !audio_source.ignoreListenerPause )
			return;

		audio_source.Play();
	}

	/// <summary>
	/// AudioListener.pause pauses every source not marked to ignore it; the flag also blocks new
	/// plays here and stops JukeboxPlayer from starting music.
	/// </summary>
	public void pauseSoundEffects( bool paused )
	{
		sfx_paused_ = paused;
		AudioListener.pause = paused;
	}

	public bool getSFXPaused()
	{
		return sfx_paused_;
	}

	public void setSoundVolume( float volume )
	{
		sound_volume_ = volume;
	}

	public float getSoundVolume()
	{
		return sound_volume_;
	}

	public void setIsRewardScreen( bool flag )
	{
		is_reward_screen_ = flag;
	}

	public bool getIsRewardScreen()
	{
		return is_reward_screen_;
	}

	/// <summary>
	/// Float Random.Range includes both ends, so each axis lies between its min and max.
	/// </summary>
	public Vector3 getRandomPosition( Vector3 min, Vector3 max )
	{
		return new Vector3( UnityEngine.Random.Range( min.x, max.x ), UnityEngine.Random.Range( min.y, max.y ), UnityEngine.Random.Range( min.z, max.z ) );
	}

	public void unloadAudioClips( AudioClip[] audio_clips )
	{
		if( audio_clips == null )
			return;

		for( int i = 0; i < audio_clips.Length; i++ )
		{
			if( audio_clips[i] != null )
				Resources.UnloadAsset( audio_clips[i] );
		}
	}

	/// <summary>
	/// Runs the fixed-source fades and then clears finished one-shots, once per frame.
	/// </summary>
	void Update()
	{
		executeFadeOut();
		updatePendingAudio();
	}
}
