/*
 * Plays randomly timed, randomly placed one-shot sounds around this object. Each
 * BackgroundOneShotDefinition asset holds a clip list, timing, position and pitch ranges in
 * RandomOneShotPosition, and the AudioSource settings. Start creates one AudioSource per
 * definition from its first clip and schedules its first play. Update checks each definition's
 * timer every frame; when one is due, it moves that source to a random offset from the start
 * position, reapplies the settings, optionally picks a new pitch and plays a random clip from the
 * list.
 */
using UnityEngine;

[System.Serializable]
public class RandomOneShotPosition
{
	public Vector3 min_ = new Vector3(0,0,0);
	public Vector3 max_ = new Vector3(0,0,0);
	
	public float delay_time_min_;
	public float delay_time_max_;
	/// <summary>
	/// Time.time of the last play; together with delay_ it sets when the next play is due.
	/// </summary>
	public float trigger_time_stamp_;
	public float delay_;
	
	public bool  random_pitch_on_play_;
	public float pitch_min_ = 1.0f; 
	public float pitch_max_ = 1.0f; 
}

public class BackgroundOneShotDefinition : ScriptableObject
{
	public AudioClip[] 		audioClip_;
	public RandomOneShotPosition 	random_	= new RandomOneShotPosition();
	public SoundTools.AudioSourceInfo as_inf_ = new SoundTools.AudioSourceInfo();
	
	public AudioSource 			audioSource = new AudioSource();
}

public class BackgroundSoundSceneOneShot : MonoBehaviour
{
	public BackgroundOneShotDefinition[]  background_oneShots_;

	public Vector3 root_position_;
	public Vector3 play_position_;
	public float pitch_;
	/// <summary>
	/// One flag shared by all definitions; Start leaves it holding the value from the last
	/// definition whose first clip is set, and Update applies it to every definition.
	/// </summary>
	public bool  random_pitch_on_play_;

	void Start ()
	{
		root_position_ = transform.position;
		play_position_ = root_position_;

		for(int ii=0; ii < background_oneShots_.Length; ii++)
		{
			if(background_oneShots_[ii] == null)
				continue;
			
			if(background_oneShots_[ii].audioClip_[0] != null)
			{
				background_oneShots_[ii].audioSource = SingletonManager.SoundTools.createAudioSource(background_oneShots_[ii].audioClip_[0], gameObject, background_oneShots_[ii].as_inf_);
				background_oneShots_[ii].audioSource.transform.position = transform.position;
				pitch_ = Random.Range(background_oneShots_[ii].random_.pitch_min_, background_oneShots_[ii].random_.pitch_max_);
				background_oneShots_[ii].audioSource.pitch = pitch_;
				random_pitch_on_play_ = background_oneShots_[ii].random_.random_pitch_on_play_;
			}
			
			background_oneShots_[ii].random_.trigger_time_stamp_ = Time.time;
			// The first play comes 0.5 to 4 seconds after Start whatever delay_time_min_ and
			// delay_time_max_ hold; those two only set the gaps after that.
			background_oneShots_[ii].random_.delay_ = Random.Range(0.5f, 4.0f);
		}
	}

	/// <summary>
	/// Copies the stored settings onto the source; Update calls it before each play, so changes to
	/// as_inf_ take effect on the next shot.
	/// </summary>
	void setupAudioSource(AudioSource audioSource, SoundTools.AudioSourceInfo asInfo)
	{
		audioSource.volume				= asInfo.volume;
		audioSource.dopplerLevel		= asInfo.dopplerLevel;
		audioSource.priority			= asInfo.priority;
		
		audioSource.minDistance			= asInfo.minDistance;
		audioSource.maxDistance			= asInfo.maxDistance;
		
		audioSource.playOnAwake			= asInfo.playOnAwake;
		audioSource.loop				= asInfo.loop;
		
		audioSource.ignoreListenerPause	= asInfo.ignoreListenerPause;
		audioSource.ignoreListenerVolume= asInfo.ignoreListenerVolume;
	}
	
	void Update ()
	{
		for(int ii=0; ii < background_oneShots_.Length; ii++)
		{
			if(background_oneShots_[ii] == null)
				continue;
			
			// Plays only once the delay has fully passed: with a stamp of 10 and a delay of 2,
			// Time.time 12.0 still waits and 12.01 plays.
			if((background_oneShots_[ii].random_.trigger_time_stamp_ + background_oneShots_[ii].random_.delay_) >=  Time.time)
				continue;

			// The timer restarts before the null-source check below, so a definition without a
			// source keeps cycling its timer without making sound.
			background_oneShots_[ii].random_.trigger_time_stamp_ = Time.time;

			background_oneShots_[ii].random_.delay_ = Random.Range(background_oneShots_[ii].random_.delay_time_min_, background_oneShots_[ii].random_.delay_time_max_);


			Vector3 rel_pos = SingletonManager.SoundTools.getRandomPosition(background_oneShots_[ii].random_.min_, background_oneShots_[ii].random_.max_);

			Vector3 new_pos;
			new_pos.x = root_position_.x + rel_pos.x;
			new_pos.y = root_position_.y + rel_pos.y;
			new_pos.z = root_position_.z + rel_pos.z;

			play_position_ = new_pos;

			if(background_oneShots_[ii].audioSource == null)
				continue;

			background_oneShots_[ii].audioSource.transform.position = play_position_;

			if(background_oneShots_[ii].audioSource != null)
			{
				setupAudioSource(background_oneShots_[ii].audioSource, background_oneShots_[ii].as_inf_);
			}

			if(random_pitch_on_play_)
			{
				pitch_ = Random.Range(background_oneShots_[ii].random_.pitch_min_, background_oneShots_[ii].random_.pitch_max_);

				background_oneShots_[ii].audioSource.pitch = pitch_;
			}

			// The int overload of Random.Range excludes the upper bound, so any index from 0 to
			// Length-1 can be chosen.
			int ac_index = Random.Range(0, background_oneShots_[ii].audioClip_.Length);
			background_oneShots_[ii].audioSource.clip = background_oneShots_[ii].audioClip_[ac_index];
			SingletonManager.SoundTools.PlayAudioSource(background_oneShots_[ii].audioSource);
		}
	}
}
