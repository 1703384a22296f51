/*
 * Plays background music from two clip lists through one AudioSource that it adds to its own
 * GameObject. Awake builds the lists and the source and registers the component with
 * SingletonManager; after that, Update drives everything. Each frame Update runs the fade-out,
 * restores or ducks the volume, and notices when a non-looping clip has ended. It then calls
 * startJukeboxPlayer, which starts the next clip of new_playlist_ only when nothing is playing.
 * Other code steers it through setPlaylist, the ducking calls, setPitch and the volume setters,
 * which only change fields that the next Update acts on.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Parse;
using P31RestKit;

public class JukeboxPlayer : MonoBehaviour
{	
	/// <summary>
	/// Its integer values index music_audio_clips_ and clip_index_, and NUM_PLAYLISTS is the count,
	/// two.
	/// </summary>
	public enum Playlist
	{
		PLAYLIST_menu = 0,
		PLAYLIST_ingame,
		
		NUM_PLAYLISTS
	}
	
	private AudioSource music_track_ = null;
	
	/// <summary>
	/// active_playlist_ is what plays now, and new_playlist_ is what Update keeps asking
	/// startJukeboxPlayer for, so a request takes effect only after the current clip stops or fades
	/// out.
	/// </summary>
	public Playlist active_playlist_ = Playlist.PLAYLIST_ingame;
	public Playlist new_playlist_ = Playlist.PLAYLIST_ingame;
	
	public List<AudioClip[]> music_audio_clips_;
	public int[] clip_index_;
	
	bool fade_out_ = false;
	bool is_playing_ = false;
	[Range( 0.0f, 1.0f )]
	public float music_volume_ = 1.0f;
	
	public bool shuffle_ = false;
	float music_track_time_ = 0.0f;
	
	public bool music_ducking_ = false;
	public float ducking_percentage_ = 0.2f;
	float ducking_fade_in_step_ = 0.09f;
	float ducking_fade_out_step_ = 0.02f;
	
	bool playlist_changed_ = false;
	
	/// <summary>
	/// Ducking multiplier applied on top of music_volume_ and the mixer's music volume, kept
	/// between ducking_percentage_ and 1.
	/// </summary>
	float total_ducking_ = 1.0f;
	
	/// <summary>
	/// Last nonzero playback time, which Update uses to tell that a non-looping clip has finished
	/// and its time has dropped back to 0.
	/// </summary>
	float last_music_track_time_  = 0.0f;
	
	
	void Start()
	{
		
	}
	
	public void setMusicVolume( float v )
	{
		music_volume_ = v;
	}
	
	void Awake()
	{
		init();
		
		SingletonManager.setJukeboxPlayer( this );
	}
	
	/// <summary>
	/// Shuffles arr in place by swapping each slot, from the end down, with a random earlier slot.
	/// </summary>
	void RandomizeArray( AudioClip[] arr )
	{
		for( int i = arr.Length-1; i > 0; i-- )
		{   
			 int r = UnityEngine.Random.Range( 0, i );
			 AudioClip tmp = arr[i]; 
			 arr[i] = arr[r]; 
			 arr[r] = tmp;
		}
	}
	
	/// <summary>
	/// Index 0 of music_audio_clips_ gets a one-clip array and index 1 the shuffled list, so the
	/// order of the two Add calls fixes which Playlist value reads which list.
	/// </summary>
	void init()
	{
		music_audio_clips_ = new List<AudioClip[]>();
	
		clip_index_ = new int[2];
		
		AudioClip[] ingame_clips = { (Resources.Load("music/mp3/Awolnation - WakeUp (Instrumental)") as AudioClip) };
		music_audio_clips_.Add( ingame_clips );
		
		
		// Menu and non-intro music
		bool epidemic = true;
		// With epidemic set, five clips come from the music/Epidemic folder; otherwise four, with
		// the in-game clip placed in front after the shuffle so it stays at index 0.
		int num_base_tracks = 4;
		if( epidemic )
			num_base_tracks = 5;
		
		AudioClip[] menu_clips = new AudioClip[ num_base_tracks ];
		if( !epidemic )
		{
			menu_clips[0] = (Resources.Load("music/mp3/New Beat Fund - Beware Of Phony Disco (Instrumental)") as AudioClip);
			menu_clips[1] = (Resources.Load("music/mp3/New Beat Fund - Get Up (Instrumental)") as AudioClip);
			menu_clips[2] = (Resources.Load("music/mp3/New Beat Fund - Helena (Instrumental)") as AudioClip);
			menu_clips[3] = (Resources.Load("music/mp3/Awolnation - Soul Wars (Instrumental)") as AudioClip);
		}
		else
		{
			menu_clips[ 0 ] = (Resources.Load("music/Epidemic/Action Packed And Ready") as AudioClip);
			menu_clips[ 1 ] = (Resources.Load("music/Epidemic/Cinematic Dubstep 5") as AudioClip);
			menu_clips[ 2 ] = (Resources.Load("music/Epidemic/Somewhere Arizona 3") as AudioClip);
			menu_clips[ 3 ] = (Resources.Load("music/Epidemic/This Is It 4") as AudioClip);
			menu_clips[ 4 ] = (Resources.Load("music/Epidemic/World Hero 2") as AudioClip);
		}
		
		
		RandomizeArray( menu_clips );
		
		if( !epidemic )
		{
			AudioClip[] combined_clips = new AudioClip[ menu_clips.Length + 1 ];
			combined_clips[ 0 ] = (Resources.Load("music/mp3/Awolnation - WakeUp (Instrumental)") as AudioClip);
			for( int i = 0; i < menu_clips.Length; i++ )
				combined_clips[ i + 1 ] = menu_clips[ i ];
			music_audio_clips_.Add( combined_clips );
		}
		else
		{
			AudioClip[] combined_clips = new AudioClip[ menu_clips.Length ];
			for( int i = 0; i < menu_clips.Length; i++ )
				combined_clips[ i ] = menu_clips[ i ];
			music_audio_clips_.Add( combined_clips );
		}

		
		music_track_ = new AudioSource();
		music_track_ = gameObject.AddComponent<AudioSource>();
		music_track_.ignoreListenerPause = true;
		music_track_.ignoreListenerVolume = true;
		music_track_.playOnAwake = false;
		music_track_.volume = music_volume_;
		music_track_.priority = 0;
		music_track_.loop = false;
	}
	
	/// <summary>
	/// Returns at once while sound effects are paused or a clip is playing; while playing, a
	/// pending playlist change only starts a fade-out, and a later Update starts the new playlist
	/// once stopJukeboxPlayer clears is_playing_.
	/// </summary>
	void startJukeboxPlayer( Playlist playlist )
	{
		if( music_track_ == null )
			return;
		
		if( SingletonManager.SoundTools.getSFXPaused() )
			return;
		
		int current_playlist_index = (int)( playlist );
		
		if( is_playing_ )
		{
			if( playlist_changed_ )
				fadeOutJukeboxPlayer( "blup" );
			
			return;
		}
		
		if( music_audio_clips_[ current_playlist_index ].Length <= 0 
			|| music_track_ == null )
			return;
		
		// With shuffle_ on, the index is random, 0 to 4 for five clips, rather than the one
		// nextTrack left.
		if( shuffle_ )
			clip_index_[ current_playlist_index ] = UnityEngine.Random.Range( 0, music_audio_clips_[ current_playlist_index ].Length );
		
		music_track_.clip = music_audio_clips_[ current_playlist_index ][ clip_index_[ current_playlist_index ] ];
		music_track_.volume = music_volume_;
		music_track_time_ = music_track_.clip.length;
		is_playing_ = true;
		
		active_playlist_ = playlist;
		
		playlist_changed_ = false;
		
		
		// The menu playlist loops, so it ends only through a fade-out; other playlists play once,
		// and Update then moves on.
		if( active_playlist_ == Playlist.PLAYLIST_menu )
			music_track_.loop = true;
		else
			music_track_.loop = false;
		
		music_track_.Play();
		
		// Reset so that the end check in Update waits for this clip's time to become nonzero
		// before it can fire.
		last_music_track_time_ = 0.0f;
		
		// Advancing right after Play makes the next start pick the following clip.
		nextTrack();
	}
	
	/// <summary>
	/// Only moves the index; it wraps at the end, so with five clips index 4 becomes 0.
	/// </summary>
	public void nextTrack()
	{
		int current_playlist_index = (int)( active_playlist_ );
		
		clip_index_[ current_playlist_index ]++;
		if( clip_index_[ current_playlist_index ] >= music_audio_clips_[ current_playlist_index ].Length )
			clip_index_[ current_playlist_index ] = 0;
	}
	
	/// <summary>
	/// Wraps at the start, so index 0 becomes the last clip, 4 for five clips; the playing clip is
	/// not switched.
	/// </summary>
	public void previousTrack()
	{
		int current_playlist_index = (int)( active_playlist_ );
		
		clip_index_[ current_playlist_index ]--;
		if( clip_index_[ current_playlist_index ] < 0 )
			clip_index_[ current_playlist_index ] = music_audio_clips_[ current_playlist_index ].Length - 1;
	}
	
	void stopJukeboxPlayer()
	{
		music_track_.Stop();
		is_playing_ = false;
	}
	
	/// <summary>
	/// Only raises the flag; executeFadeOut lowers the volume by 0.02 a frame, so from volume 1 the
	/// music stops after 50 frames.
	/// </summary>
	public void fadeOutJukeboxPlayer( string track_name )
	{
		fade_out_ = true;
	}
	
	public void changeVolume( float volume )
	{
		music_volume_ = volume;
		music_track_.volume = music_volume_;
	}   
	
	/// <summary>
	/// percentage is scaled by music_volume_: 0.5 at full volume sets the floor to 0.5, and
	/// total_ducking_ then falls 1, 0.91, 0.82 and so on, reaching 0.5 on the sixth frame.
	/// </summary>
	public void startMusicDucking( float percentage )
	{
		ducking_percentage_ = music_volume_ * percentage;
		music_ducking_ = true;
	}
	
	public void stopMusicDucking()
	{
		music_ducking_ = false;
	}
	
	/// <summary>
	/// Runs after Update has set the unducked volume, so its result is what the frame keeps. With
	/// ducking off, total_ducking_ climbs 0.02 a frame, taking 25 frames from 0.5 to 1. The volume
	/// is left alone while a fade-out runs.
	/// </summary>
	void executeMusicDucking()
	{
		if( music_ducking_ )
		{
			total_ducking_ -= ducking_fade_in_step_;
			
			if( total_ducking_ <= ducking_percentage_ )
				total_ducking_ = ducking_percentage_;
			
			float new_music_vol = music_volume_ * SingletonManager.AudioMixer.vol_music_ * total_ducking_;
			
			if( !fade_out_ )
				music_track_.volume = new_music_vol;
		}
		else
		{
			total_ducking_ += ducking_fade_out_step_;
			
			if( total_ducking_ >= 1.0f )
				total_ducking_ = 1.0f;
			
			float new_music_vol = music_volume_ * SingletonManager.AudioMixer.vol_music_ * total_ducking_;
			
			if( !fade_out_ )
				music_track_.volume = new_music_vol;
		}
	}
	
	void executeFadeOut()
	{
		if( !fade_out_ )
			return;
		
		if( music_track_ == null )
			return;
		
		music_track_.volume -= 0.02f;
		
		if( music_track_.volume <= 0.0f )
		{
			stopJukeboxPlayer();
			fade_out_ = false;
		}
	}
	
	/// <summary>
	/// Only records the request; the change is flagged only when it differs from the active
	/// playlist, and the next Update then starts a fade-out.
	/// </summary>
	public void setPlaylist( Playlist playlist )
	{
		new_playlist_ = playlist;
		
		if( active_playlist_ != playlist )
			playlist_changed_ = true;
	}
	
	[Range( 0.0f, 2.0f) ]
	public float aim_pitch_ = 1.0f;
	[Range( 0.0f, 0.2f) ]
	public float pitch_smooth_ = 0.005f;
	float pitch_ = 1.0f;
	
	/// <summary>
	/// Update eases pitch_ toward this by pitch_smooth_ of the gap each frame: aiming at 0.5 from 1
	/// with 0.005 gives 0.9975 after one frame.
	/// </summary>
	public void setPitch( float aim_pitch )
	{
		aim_pitch_ = aim_pitch;
	}
	
	public void ignoreSlowMotion()
	{
		if( music_track_ != null ) {
			// Make sure the music always plays at the right speed
			music_track_.pitch = 1.0f;
		}
	}
	
	void Update()
	{
		if( music_track_ == null )
			return;

		executeFadeOut();
		// Keeps the volume at music_volume_ times the mixer's music volume, except during a
		// fade-out, which must be left to fall.
		if( music_track_.volume != music_volume_ * SingletonManager.AudioMixer.vol_music_ && !fade_out_ )
			music_track_.volume = music_volume_ * SingletonManager.AudioMixer.vol_music_;
		
		executeMusicDucking();
		
		if( music_track_.clip != null )
		{
			float track_elapse_percentage = music_track_.time;
			
			// Hopefully this happens after stopping with looping off
			if( track_elapse_percentage == 0.0f 
				&& last_music_track_time_ != 0.0f 
				&& !music_track_.loop )
			{
				is_playing_ = false;
			}
			
			if( music_track_.time != 0 )
				last_music_track_time_ = music_track_.time;
		}
		
		// Called every frame and idle while a clip plays, so this is what starts the next clip or
		// the new playlist.
		startJukeboxPlayer( new_playlist_ );
		
		// Pitch
		pitch_ += ( aim_pitch_ - pitch_ ) * pitch_smooth_;
		if( music_track_ != null )
			music_track_.pitch = pitch_;
	}
}
