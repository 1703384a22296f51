/*
 * Runs the pre-race intro screens: the title opener with series, mode, cup and track names, the
 * time-attack opponent selection, and the start-grid driver cards. Show sets the mode titles and
 * wires each intro button to call OnStartIntro on a given receiver; Hide clears every panel and
 * deactivates the scrollers and message labels. SetOpponentSelection is a coroutine that fills the
 * player card, then hands the opponent column to one of three fillers chosen by mode. Each filler
 * starts a coroutine that scrolls the column so the current opponent lines up with the player. The
 * driver-intro coroutines share the hidden_ flag with Hide, so delayed sounds are skipped once the
 * screen is gone.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class IntroUI : MonoBehaviour 
{
    public UILabel[] cup_name_;
    public UILabel[] mode_name_;
    public UILabel[] track_name_;
    public UILabel[] series_name_;

    public UISprite[] series_;
    public UISprite[] mode_;

    public UILabel[] first_one_labels_;
    public UILabel button_;

    public PositionTweenedPanel opener_;
    public PositionTweenedPanel tutorial_opener_;

    public TweenPosition time_attack_scroller_;
    public TweenPosition player_scroller_;
    public TweenPosition opponent_scroller_;

    public TweenAlpha vs_bg_;
    public TweenResize vs_icon_;

    public OpponentDescriptor player_desc_;
    /// <summary>
    /// Slot 0 is the template that CreateOpponentList clones into further slots, and the array may
    /// grow beyond three.
    /// </summary>
    public OpponentDescriptor[] opponents_ = new OpponentDescriptor[3];

    public PositionTweenedPanel driver_intro_panel_;
    public DriverIntroDescriptor[] driver_intros_ = new DriverIntroDescriptor[4];

    /// <summary>
    /// Delays in seconds. vs_delay_ counts from the start of the player-card wait, so the extra gap
    /// before the VS icon is vs_delay_ minus player_desc_delay_, which is zero with the defaults.
    /// </summary>
    public float opponent_desc_delay_ = 1f;
    public float player_desc_delay_ = 2.5f;
    public float vs_delay_ = 2.5f;

    // intro
    public UIEventTrigger[] button_msgs_;

    // driver intro
    private bool hidden_;

    public void Show(bool is_tutorial, MonoBehaviour receiver)
    {

        // Outside the tutorial, the tutorial opener is destroyed and nulled; the null checks in
        // Hide and HideTitleOpener then skip it.
        if (tutorial_opener_ != null && !is_tutorial) 
        {
            Destroy(tutorial_opener_.gameObject);
            tutorial_opener_ = null;
        }

        setupMode();

        // Each button sends OnStartIntro to the receiver by name, so the receiver needs a method
        // with that name.
        for (int i = 0; i < button_msgs_.Length; i++)
            button_msgs_[i].SetOnClickTrigger(receiver, "OnStartIntro");

        NGUITools.SetActive(gameObject, true);
    }

    public void Hide()
    {
        // Set first so that pending driver-intro sound coroutines see it and stay silent.
        hidden_ = true;

        for (int i = 0; i < driver_intros_.Length; i++)
            driver_intros_[i].ClearPanel();

        opener_.ClearPanel();

        if (tutorial_opener_ != null)
            tutorial_opener_.ClearPanel();

        driver_intro_panel_.HidePanel(false, null);

        NGUITools.SetActive(time_attack_scroller_.gameObject, false);
        NGUITools.SetActive(player_scroller_.gameObject, false);
        NGUITools.SetActive(opponent_scroller_.gameObject, false);
        NGUITools.SetActive(player_desc_.gameObject, false);
        NGUITools.SetActive(vs_bg_.gameObject, false);
        NGUITools.SetActive(vs_icon_.gameObject, false);
        NGUITools.SetActive(first_one_labels_[0].transform.parent.gameObject, false);

        NGUITools.SetActive(gameObject, false);
    }

    public void SetHidden(bool flag)
    {
        NGUITools.SetActive(gameObject, !flag);
    }

    // intro
    public void HideTitleOpener(System.Action callback)
    {
        // If both openers are active, the same callback goes to both HidePanel calls. If neither
        // is active, nothing here passes it on.
        if (tutorial_opener_ != null && tutorial_opener_.Active)
            tutorial_opener_.HidePanel(false, callback);

        if (opener_.Active)
            opener_.HidePanel(false, callback);
    }

    public void CreateOpponentList(int num_opponents)
    {
        // Grows the array when more opponents are needed. Existing slots are kept, and the new
        // slots start null and are filled below.
        if (opponents_.Length < num_opponents)
            System.Array.Resize(ref opponents_, num_opponents);

        for (int i = 0; i < num_opponents; i++)
        {
            if (opponents_[i] != null)
                continue;

            
            // Clones are stacked 160 units apart under the template's parent, at the template's x:
            // slot 1 at y 0, slot 2 at -160, slot 3 at -320.
            opponents_[i] = Object.Instantiate(opponents_[0]) as OpponentDescriptor;
            Utils.SetChild(opponents_[i].gameObject, opponents_[0].transform.parent);
            opponents_[i].transform.localPosition = new Vector3( opponents_[0].transform.localPosition.x, 160f - i * 160f, 0);
        }
    }

    public IEnumerator SetOpponentSelection(Player current_player, GhostDescription ghost)
    {
        // Does nothing when the opponent list is empty.
        if (opponents_ != null && opponents_.Length > 0)
        {
            GameSceneBase gamescene = SingletonManager.GameScene;
            GameModeTypes type = gamescene.gamemode_.type_;

            VehicleDescription player_vehicle = current_player.vehicle_.getCoreVehicleDefinition();

            NGUITools.SetActive(time_attack_scroller_.gameObject, true);
            time_attack_scroller_.ResetToBeginning();
            time_attack_scroller_.PlayForward();


            bool opponents_available = true;

            if (ghost != null)
            {
                // Local time attack uses a score of 0, so the player's rank comes out 0. Other
                // modes use the saved best overall result for this event.
                float score = (type == GameModeTypes.TIME_ATTACK_LOCAL ? 0 : SingletonManager.SaveGame.GetRaceResult(gamescene.game_event_.id_).best_overall_);
                // No score gives rank 0. A score below the ghost's target takes the ghost's rank,
                // otherwise the next one: with target 60 and ghost rank 4, a score of 58 gives 4
                // and 62.5 gives 5.
                int own_rank = score <= 0 ? 0 : score < ghost.targetscore_ ? ghost.currentrank_ : ghost.currentrank_ + 1;

                // The shown performance is the vehicle's index plus 10 per bought upgrade, so 450
                // with three upgrades shows 480.
                player_desc_.InitPlayer(current_player.name, own_rank, score, player_vehicle.name_, player_vehicle.performanceindex_ + SingletonManager.SaveGame.getNumBoughtUpgrades(player_vehicle.id_) * 10);

                if (type == GameModeTypes.TIME_ATTACK_LOCAL)
                {
                    showLocalOpponents(ghost);
                }
                else if (type == GameModeTypes.TIME_CHALLENGE)
                {
                    showChallengeOpponent(ghost);
                }
                else
                {
                    showOnlineOpponents(own_rank, ghost);
                }
            }
            else
            {
                player_desc_.InitPlayer(current_player.name, 1, 0, player_vehicle.name_, player_vehicle.performanceindex_ + SingletonManager.SaveGame.getNumBoughtUpgrades(player_vehicle.id_) * 10);
                // Without a ghost, the player card moves to y 20 and the opponent column is
                // hidden.
                player_desc_.transform.localPosition = new Vector3( player_desc_.transform.localPosition.x, 20, 0);

                NGUITools.SetActive(opponents_[0].transform.parent.gameObject, false);

                // Friends and competition modes need a ghost to race, so they take the message
                // branch instead of the VS animation.
                if (type == GameModeTypes.TIME_ATTACK_FRIENDS || type == GameModeTypes.COMPETITION_MODE)
                    opponents_available = false; // no ghost, no opponent to choose, show message


                if (type == GameModeTypes.TIME_CHALLENGE)
                    showChallengeOpponent(null);
            }
            
            if (current_player.PlayerPicture != string.Empty)
                player_desc_.LoadOnlinePicture("Player", current_player.PlayerPicture, type == GameModeTypes.TIME_ATTACK_FRIENDS);

            if (opponents_available)
            {
                float vol = 0;

                vol = SingletonManager.AudioMixer.show_event_info_vol_;
                SingletonManager.SoundTools.playSoundOneShot("xp_screen_start", 0, vol, false, 0.88f, 0.98f);

                button_.text = Localization.Get("BT_CONTINUE");


                // The player scroller and VS background start after player_desc_delay_, and the VS
                // icon after a further vs_delay_ minus player_desc_delay_.
                yield return new WaitForSeconds(player_desc_delay_);


                NGUITools.SetActive(player_scroller_.gameObject, true);
                NGUITools.SetActive(vs_bg_.gameObject, true);

                player_scroller_.ResetToBeginning();
                player_scroller_.PlayForward();

                vs_bg_.ResetToBeginning();
                vs_bg_.PlayForward();

                yield return new WaitForSeconds(vs_delay_ - player_desc_delay_);

                // In time challenge, the VS icon sits further right, at x 185 instead of 135.
                vs_icon_.transform.localPosition = new Vector3(type == GameModeTypes.TIME_CHALLENGE ? 185 : 135, -12, 0);
                NGUITools.SetActive(vs_icon_.gameObject, true);
                vs_icon_.ResetToBeginning();
                vs_icon_.PlayForward();

                // NGUITools.GetActive reports whether the icon is active in the hierarchy, so the
                // sound plays only when its parents are active too.
                bool vs_is_active = NGUITools.GetActive(vs_icon_.gameObject);

                if (vs_is_active)
                {
                    vol = SingletonManager.AudioMixer.show_racer_info_vol_;
                    SingletonManager.SoundTools.playSoundOneShot("medal_screen_show_ranking", 0, vol, false, 0.98f, 1.08f);
                }
            }
            else
            {
                // Without internet, the button leads back to the menu and the message says a
                // connection is required. Otherwise the message reports that no ghost exists,
                // using the friends-mode text or the general one.
                bool not_connected = Application.internetReachability == NetworkReachability.NotReachable;

                button_.text = Localization.Get(not_connected ? "BT_BACKTOMENU" : "BT_CONTINUE");

                // The message appears one second after the button text is set.
                yield return new WaitForSeconds(1f);

                NGUITools.SetActive(first_one_labels_[0].transform.parent.gameObject, true);

                if (not_connected)
                {
                    first_one_labels_[0].text = Localization.Get("LB_NOT_CONNECTED");
                    first_one_labels_[1].text = Localization.Get("LB_CONNECTION_REQUIRED");
                }
                else
                {
                    first_one_labels_[0].text = Localization.Get("LB_IG_NO_GHOST");
                    first_one_labels_[1].text = type == GameModeTypes.TIME_ATTACK_FRIENDS ? Localization.Get("LB_IG_NO_GHOST_TXT") : Localization.Get("LB_IG_NO_GHOST_TXT2");
                }
            }
        }
    }

    // driver intro
    public IEnumerator SetupDriverIntro()
    {
        // Cleared so the sound coroutines started for this intro can play.
        hidden_ = false;

        yield return new WaitForSeconds(1f);

        opener_.ShowPanel(null);

        driver_intro_panel_.ShowPanel(null);
    }

    public IEnumerator showDriverIntroSound()
    {
        // Plays 2.2 seconds after start, and only if Hide has not run in the meantime.
        yield return new WaitForSeconds(2.2f);

        if (!hidden_)
        {
            float vol = SingletonManager.AudioMixer.show_event_info_vol_;
            SingletonManager.SoundTools.playSoundOneShot("xp_screen_start", 0, vol, false, 0.98f, 1.08f);
        }
    }

    public IEnumerator showDriverIntroOpenSound()
    {
        // Same check as showDriverIntroSound, but at 2.8 seconds and with a higher pitch range.
        yield return new WaitForSeconds(2.8f);

        if (!hidden_)
        {
            float vol = SingletonManager.AudioMixer.show_event_info_vol_;
            SingletonManager.SoundTools.playSoundOneShot("xp_screen_start", 0, vol, false, 1.16f, 1.18f);
        }
    }

    public void ShowDriverIntro(int startpos, Player player, VehicleRoot vehicle)
    {
        // Start positions beyond the available cards are ignored. Card labels are one-based, so
        // start position 0 shows 1.
        if (startpos >= driver_intros_.Length)
            return;

        DriverIntroDescriptor intro = driver_intros_[startpos];

        string vehicle_name = vehicle.vehicle_description_ ? vehicle.vehicle_description_.name_ : string.Empty;
        string vehicle_pi = vehicle.GetPerformanceIndex().ToString();

        intro.Init(startpos + 1, player.name, vehicle_name, vehicle_pi);

        // Human players with a stored picture use it. AI players and players without a picture
        // fall back to their profile id, or 0 when there is no profile.
        bool is_pic_avaiable = player.PlayerType != Player.PlayerTypes.AI && player.PlayerPicture != string.Empty;

        NGUITools.SetActive(intro.gameObject, true);

        // load picture
        int ai_id = player.attached_profile_ != null ? player.attached_profile_.id_ : 0;
        // The player in quadrant 0 is keyed as Player, and others by their name.
        intro.SetDriverPicture(player.quadrant_ == 0 ? "Player" : player.name, is_pic_avaiable ? player.PlayerPicture : ai_id.ToString(), is_pic_avaiable);

        intro.ShowPanel(null);
    }

    // setups
    private void setupMode()
    {
        GameMode mode = SingletonManager.GameScene.gamemode_;
        EventConfig ev = SingletonManager.GameScene.game_event_;

        // Every series label gets the same localized name, built from the selected series key.
        for (int i = 0; i < series_.Length; i++)
            series_name_[i].text = Localization.Get("SERIES_" + SingletonManager.GameInfo.SelectedSeries);

        // Mode types not listed leave the title sprites as they were.
        switch (mode.type_)
        {
            case GameModeTypes.LADDER_RACE:
            case GameModeTypes.ENDURANCE:
            case GameModeTypes.TUTORIAL:

                for (int i = 0; i < mode_.Length; i++)
                    mode_[i].spriteName = "MODE_TITLE_CUP";

                break;
            case GameModeTypes.TIME_ATTACK_LOCAL:

                for (int i = 0; i < mode_.Length; i++)
                    mode_[i].spriteName = "MODE_TITLE_RIVALS";

                break;
            case GameModeTypes.TIME_ATTACK_FRIENDS:

                for (int i = 0; i < mode_.Length; i++)
                    mode_[i].spriteName = "MODE_TITLE_FRIVALS";

                break;
            case GameModeTypes.ELIMINATION:

                for (int i = 0; i < mode_.Length; i++)
                    mode_[i].spriteName = "MODE_TITLE_ELIM";

                break;
            default:
                break;
        }

        for (int i = 0; i < mode_.Length; i++)
            mode_[i].MakePixelPerfect();


        // An empty selected cup leaves the cup labels blank instead of looking up a CUP_ key.
        string cup = SingletonManager.GameInfo.SelectedCup == string.Empty ? string.Empty : (Localization.Get("CUP_" + SingletonManager.GameInfo.SelectedCup));
        for (int i = 0; i < cup_name_.Length; i++)
        {
            cup_name_[i].text = cup;
        }

        for (int i = 0; i < mode_name_.Length; i++)
        {
            // The mode name key is the enum member's name.
            mode_name_[i].text = Localization.Get(mode.type_.ToString());
        }

        // Track labels change only when an event is configured.
        if (ev != null)
            for (int i = 0; i < track_name_.Length; i++)
            {
                track_name_[i].text = Localization.Get(ev.TrackName);
            }
    }

    // time trial opponents 
    private void showLocalOpponents(GhostDescription ghost)
    {
        GameSceneBase gamescene = SingletonManager.GameScene;

        for (int i = 0; i < opponents_.Length; i++)
        {
            // Slot i shows AI profile i of the configuration, so the collection needs at least as
            // many profiles as there are slots.
            AISetup ai = gamescene.ai_config_.profile_collection_[i];

            // The slot at the ghost's rank minus one shows the ghost with its target time. The
            // others show their AI as pending with rank i+1, flagged when below the ghost: with
            // ghost rank 2, slot 0 is rank 1 unflagged and slot 2 is rank 3 flagged.
            if (i == ghost.currentrank_ - 1)
            {
                VehicleDescription vehicle = SingletonManager.GameInfo.GetVehicleDescriptionFromID(ghost.ghostvehicle_);

                if (vehicle == null)
                    vehicle = ai.vehicle_;

                opponents_[i].InitCurrentOpponent(ghost.ghostname_, ghost.currentrank_, Utils.ConvertTimeString(ghost.targetscore_, Utils.TimeType.MIN_SEC_MS_3DIGITS), vehicle.name_, ghost.performance_index_);
            }
            else
            {
                opponents_[i].InitPendingOpponent(ai.profile_.user_name_, i + 1, i > ghost.currentrank_ - 1);
            }

            // Every slot, the ghost's included, shows the AI profile picture.
            opponents_[i].LoadAIPicture(ai.profile_.id_);
        }

        // Scrolls the column so the ghost's row lines up with the player.
        StartCoroutine(startLocalAnim(ghost.currentrank_, false));
    }

    // online opponents
    private void showOnlineOpponents(int rank, GhostDescription ghost)
    {
        GameSceneBase gamescene = SingletonManager.GameScene;

        VehicleDescription vehicle = ghost != null ? SingletonManager.GameInfo.GetVehicleDescriptionFromID(ghost.ghostvehicle_) : null;

        if (vehicle == null)
        {
            // When the ghost's vehicle is unknown, competition mode or a ghost with recorded data
            // shows the main player's vehicle. Otherwise the vehicle name stays empty.
            if(gamescene.gamemode_.type_ == GameModeTypes.COMPETITION_MODE || (ghost.ghostdata_ != null && ghost.ghostdata_.Length > 0))
                vehicle = SingletonManager.PlayerManager.getMainPlayer().vehicle_.getCoreVehicleDefinition();
        }

        string vehicle_name = vehicle != null ? vehicle.name_ : string.Empty;

        List<LeaderboardScore> leaders = gamescene.opponent_results_;
        int num_opponents = leaders.Count;

        // The ghost's slot is its rank minus one, or the last leaderboard entry when the rank
        // exceeds the slot count. Rank 2 gives slot 1; rank 7 with three entries gives slot 2.
        int starting_opponent_id = ( ghost.currentrank_ > opponents_.Length ? num_opponents - 1 : ghost.currentrank_ - 1) ;

        for (int i = 0; i < opponents_.Length; i++)
        { 
            // Only as many slots stay active as there are leaderboard entries.
            NGUITools.SetActive( opponents_[i].gameObject, num_opponents > i );
        }

        for (int i = 0; i < num_opponents; i++)
        {
            if(i >= opponents_.Length || opponents_[i] == null)
                break;

            if (i == starting_opponent_id)
            {
                opponents_[i].InitCurrentOpponent(ghost.ghostname_, ghost.currentrank_, Utils.ConvertTimeString(ghost.targetscore_, Utils.TimeType.MIN_SEC_MS_3DIGITS), vehicle_name, ghost.performance_index_);
            }
            else
            {
                // Other entries get ranks relative to the ghost: with ghost rank 7 in slot 2,
                // slots 0 and 1 show 5 and 6. The flag marks entries after the ghost.
                opponents_[i].InitPendingOpponent(leaders[i].Username, ghost.currentrank_ + (i - starting_opponent_id), i > starting_opponent_id);
            }

            bool fb = gamescene.game_event_ != null && gamescene.game_event_.mode_ == GameModeTypes.TIME_ATTACK_FRIENDS;

            // Pictures load only for entries with a non-empty social id, and fb is true for
            // friends-mode events.
            if (leaders[i].FBUserID != null && leaders[i].FBUserID != string.Empty)
                opponents_[i].LoadOnlinePicture(leaders[i].Username, leaders[i].FBUserID.ToString(), fb);
        }

        StartCoroutine(startOnlineAnim( starting_opponent_id, false));
    }

    // challenger
    public void showChallengeOpponent(GhostDescription ghost)
    {
        GameSceneBase gamescene = SingletonManager.GameScene;
        ChallengeUploadDescription ch = SingletonManager.GameInfo.UpcomingChallenge;

        // Without an upcoming challenge, the column is left untouched and no scroll starts.
        if (ch == null)
            return;

        // default starting opponent
        for (int i = 0; i < opponents_.Length; i++)
        {
            // Only slot 0 is used for the challenge opponent.
            NGUITools.SetActive(opponents_[i].gameObject, i == 0);
        }

        // A new challenge shows the challengee, otherwise the challenger. A friend that cannot be
        // found shows a localized random name and no picture.
        Friend opponent = SingletonManager.CommunityManager.GetFriendInfo(ch.new_challenge_ ? ch.challengee_ : ch.challenger_);
        string challenger_facebookid = opponent != null ? opponent.FacebookID : string.Empty;
        string opponent_name = opponent != null ? opponent.Name : Localization.Get("LB_RANDOM");
        string vehicle_name = SingletonManager.PlayerManager.getMainPlayer().vehicle_.getCoreVehicleDefinition().name_;

        string score_str = string.Empty;
        int pi = -1;

        // Without a ghost, the time is empty and the performance index is -1; the rank passed is
        // always -1 here.
        if (ghost != null)
        {
            score_str = Utils.ConvertTimeString(ghost.targetscore_, Utils.TimeType.MIN_SEC_MS_3DIGITS);
            pi = ghost.performance_index_;
        }

        opponents_[0].InitCurrentOpponent(opponent_name, -1, score_str, vehicle_name, pi);

        if(challenger_facebookid != string.Empty)
            opponents_[0].LoadOnlinePicture(opponent_name, challenger_facebookid, false);

        // With slot 0 as the target, the column scrolls to y -190.
        StartCoroutine(startOnlineAnim( 0, false ));
    }

    // animations
    private IEnumerator startLocalAnim(int rank, bool instant)
    {
        yield return new WaitForSeconds(opponent_desc_delay_);

        NGUITools.SetActive(opponent_scroller_.gameObject, true);
        opponent_scroller_.ResetToBeginning();

        // Rank 1 ends at y -190, rank 2 at -30 and any higher rank at 130. These are the same
        // targets startOnlineAnim computes for slots 0, 1 and 2; instant makes the duration zero.
        switch (rank)
        {
            case 1:
                    opponent_scroller_.from = new Vector3(2.5f, -600, 0);
                    opponent_scroller_.to = new Vector3(2.5f, -190, 0);
                    opponent_scroller_.duration = instant ? 0 : 2f;
                break;

            case 2:
                    opponent_scroller_.from = new Vector3(2.5f, -600, 0);
                    opponent_scroller_.to = new Vector3(2.5f, -30, 0);
                    opponent_scroller_.duration = instant ? 0 : 2f;
                break;

            default:
                    opponent_scroller_.from = new Vector3(2.5f, -600, 0);
                    opponent_scroller_.to = new Vector3(2.5f, 130, 0);
                    opponent_scroller_.duration = instant ? 0 : 2f;
                break;
        }

        opponent_scroller_.PlayForward();
    }

    private IEnumerator startOnlineAnim(int against, bool instant)
    {
        yield return new WaitForSeconds(opponent_desc_delay_);

        NGUITools.SetActive(opponent_scroller_.gameObject, true);

        StaticDbg.__LOG("startOnlineAnim against " + against);

        opponent_scroller_.ResetToBeginning();

        opponent_scroller_.from = new Vector3(2.5f, -600, 0);
        // Rows are 160 units apart, matching CreateOpponentList, so slot 0 ends at -190, slot 1 at
        // -30 and slot 2 at 130. The scroll takes 4 seconds, twice as long as the local one.
        opponent_scroller_.to = new Vector3(2.5f, -190 + (against * 160), 0);
        opponent_scroller_.duration = instant ? 0 : 4f;

        opponent_scroller_.PlayForward();
    }
}
