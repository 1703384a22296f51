/*
 * Fills one challenge list card from a challenge record and a friend. It picks one of three state
 * objects and shows wins and losses from the local side. It also shows the friend's name with
 * either a default picture or a profile picture that the texture manager loads online.
 */
using UnityEngine;

public class ChallengeCardDescriptor : MonoBehaviour {
	
	public UILabel name_;
	public UILabel wins_;
	public UILabel losses_;
	public UILabel[] reward_;
	
	// downloadable
	public UITexture pic_;
	public GameObject default_pic_;

	public GameObject[] states_;
	//------------------------------------------------------------------------------
	public void Init(ChallengeDescription challenge, Friend friend_info, int days_until_rechallenge) {
		NGUITools.SetActive(gameObject, true);
		// Sets the GameObject's name, not the name label, using the challenge id.
		name = "Challenge_" + challenge.ChallengeID;
		
		// True when the creator is the local side, meaning the challenger for an own challenge and
		// the challengee otherwise; in that case Wins and Losses are shown as stored, and swapped
		// otherwise.
		bool first_challenge = (challenge.OwnChallenge) ? (challenge.CreatedBy == challenge.Challenger) : (challenge.CreatedBy == challenge.Challengee);

		if (challenge.OwnChallenge) {
			// For an own challenge, state 2 replaces state 0 when the challenge is inactive or,
			// with a positive day limit, when DaysSinceLastUpdate has reached it, e.g. a limit of
			// 7 after 7 days.
			bool is_unchallengeable = (days_until_rechallenge > 0 && challenge.DaysSinceLastUpdate >= days_until_rechallenge) || !challenge.IsActive;
			NGUITools.SetActive(states_[0], !is_unchallengeable);
			NGUITools.SetActive(states_[1], false);
			NGUITools.SetActive(states_[2], is_unchallengeable);
		} else {
			NGUITools.SetActive(states_[0], false);
			NGUITools.SetActive(states_[1], challenge.IsActive);
			NGUITools.SetActive(states_[2], !challenge.IsActive);
		}
		
		if (first_challenge) {
			wins_.text = challenge.Wins.ToString();
			losses_.text = challenge.Losses.ToString();
		} else {
			wins_.text = challenge.Losses.ToString();
			losses_.text = challenge.Wins.ToString();			
		}

		name_.text = friend_info.Name;
		// An empty FacebookID shows the default picture instead of downloading one.
		if (friend_info.FacebookID == string.Empty) {
			NGUITools.SetActive(default_pic_, true);
			NGUITools.SetActive(pic_.gameObject, false);
		} else {
			NGUITools.SetActive(default_pic_, false);
			NGUITools.SetActive(pic_.gameObject, true);
			
			string texture_name = friend_info.FacebookID + "Big";
			// The download is skipped when pic_ already uses the texture with this name (the id
			// plus "Big"); the request asks for a 128 by 128 picture.
			if (friend_info.FacebookID != string.Empty && 
			!ComponentSingleton<ExternalTextureManager>.Instance.UsesTexture(texture_name, pic_)) {
				ComponentSingleton<ExternalTextureManager>.Instance.LoadOnlineTexture(
					texture_name, 
					"http://graph.facebook.com/" + friend_info.FacebookID + "/picture?width=128&height=128", 
					pic_);
			}
		}
	}
}
