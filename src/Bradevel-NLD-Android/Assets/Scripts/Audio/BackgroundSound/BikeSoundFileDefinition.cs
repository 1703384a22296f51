/*
 * Holds a set of audio sources and a playing flag.
 */
using UnityEngine;


class BikeSoundFileDefinition : MonoBehaviour 
{
	public AudioSource[] audioSources_;
	public bool is_playing_ = false;
}
