/*
 * Holds the settings of one time-limited leaderboard competition and fills them from a config
 * dictionary or a CSV row. UpdateFromStorageDevice reads a .cfg file from persistent storage and
 * turns its lines into a dictionary with Utils.ConvertToDictionary. It then finds the series group
 * that owns the configured track and hands everything to UpdateFromDictionary. That method parses
 * both dates first, overwrites the fields, adds the start date to the leaderboard name and
 * completes relative image paths. It also fills the name and description from localized keys or
 * templates. IsCurrentlyActive and EndsIn compare the stored dates with the UTC or the local
 * clock, following use_utc_time_.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

public class CompetitionEvent : EventConfig
{
	protected string lb_name_ = String.Empty;
	protected string competition_name_ = "RB Competition";
	protected string description_ = "Really long text is possible here";
	protected string big_img_path_ = "http://slotracer.example/images/event_rbcompetition.png";
	protected string small_img_path_ = "http://slotracer.example/images/event_rbcompetition.png";
	protected DateTime startdate_;
	protected DateTime enddate_;
    /// <summary>
    /// Index of the AI profile whose material is put on the player's vehicle; -1 leaves the
    /// material alone, since CompetitionState applies it only for values of zero or more.
    /// </summary>
    private int ai_skin_num_ = -1;
    private bool is_rb_event_;
    private string competition_terms_ = String.Empty;
    private string credentials_txt_ = String.Empty;
    private int cash_prize_;
    private int premium_prize_;
    /// <summary>
    /// Shown as the top-N rank threshold for prizes and substituted for %3 in the description.
    /// </summary>
    protected int winning_criteria_ = 100;
    private int battery_required_ = 1;
    /// <summary>
    /// UpdateFromDictionary sets this to false when the AllowUpgrades key is absent, so the initial
    /// true lasts only until then.
    /// </summary>
    private bool allow_upgrades_ = true;
    /// <summary>
    /// Set by UpdateFromDictionary; when true the dates are labelled UTC and compared with
    /// DateTime.UtcNow instead of local time.
    /// </summary>
    private bool use_utc_time_;

    public CompetitionEvent() {}

    public string LeaderboardName { get { return lb_name_; } }
    public string CompetitionName { get { return competition_name_; } }
    public string Description { get { return description_; } }
    public string ImagePathBig { get { return big_img_path_; } }
    public string ImagePathSmall { get { return small_img_path_; } }
    public int AISkinNum { get { return ai_skin_num_; } }
    public bool IsBrireRoCompetition { get { return is_rb_event_; } }
    public string CompetitionTerms { get { return competition_terms_; } }
    public string CredentialsText { get { return credentials_txt_; } }
    public int CashPrize { get { return cash_prize_; } }
    public int PremiumPrize { get { return premium_prize_; } }
    public int WinningCriteria { get { return winning_criteria_; } }
    public DateTime StartDate { get { return startdate_; } }
    public DateTime EndDate { get { return enddate_; } }
    public int BatteryRequired { get { return battery_required_; } }
    public bool AllowUpgrades { get { return allow_upgrades_; } }

    /// <summary>
    /// Inclusive at both ends.
    /// </summary>
    public bool IsCurrentlyActive()
    {
        DateTime now = use_utc_time_ ? DateTime.UtcNow : DateTime.Now;
        return now >= startdate_ && now <= enddate_;
    }

    /// <summary>
    /// Negative once the end date has passed.
    /// </summary>
    public TimeSpan EndsIn()
    {
        return use_utc_time_ ? enddate_.Subtract(DateTime.UtcNow) : enddate_.Subtract(DateTime.Now);
    }

    /// <summary>
    /// Compares against the raw LeaderboardName from the config, which is the name before
    /// UpdateFromDictionary appends its date suffix; a config without that key never matches.
    /// </summary>
    public static bool IsSame(string lb_name, string competition_config)
    {
        string[] lines = competition_config.Split('\n');
        if (lines.Length <= 0)
        {
            return false;
        }

        Dictionary<string, string> entries = Utils.ConvertToDictionary(lines);
        if (!entries.ContainsKey("LeaderboardName"))
        {
            return false;
        }

        return (lb_name == entries["LeaderboardName"]);
    }

    /// <summary>
    /// Returns false only when the file is missing or has no TrackID; once a TrackID exists it
    /// returns true even if UpdateFromDictionary then finds no track or bad dates and leaves the
    /// event unchanged.
    /// </summary>
    public bool UpdateFromStorageDevice(MenuSceneBase menuscene, bool check_for_rb_comp)
    {
        string cfg_file = String.Empty;
        // The flag chooses between RBCompetition.cfg and Competition.cfg in the persistent data
        // folder.
        string config_file_name = check_for_rb_comp ? "RBCompetition" : "Competition";
        string full_file_path = Application.persistentDataPath + "/" + config_file_name + ".cfg";
        if (!File.Exists(full_file_path))
        {
            return false;
        }
        cfg_file = File.ReadAllText(full_file_path);
        StaticDbg.__LOG("update competition data from storage");
        string[] lines = cfg_file.Split('\n');
        if (lines.Length > 0)
        {
            Dictionary<string, string> entries = Utils.ConvertToDictionary(lines);
            if (!entries.ContainsKey("TrackID"))
            {
                return false;
            }

            string series_name = String.Empty;
            TrackDescription track = null;
            EventSeriesGroup[] groups = menuscene.SeriesGroups;
            // The first group whose GetTrack finds the track wins and supplies the series name for
            // the description; if no group knows it, track stays null.
            foreach (EventSeriesGroup group in groups)
            {
                track = group.GetTrack(Convert.ToInt32(entries["TrackID"]));
                if (track != null)
                {
                    series_name = group.group_name_;
                    break;
                }
            }

            UpdateFromDictionary(menuscene, track, series_name, entries);
        }

        return true;
    }

    /// <summary>
    /// Needs at least 16 columns: 1 leaderboard ID, 2 vehicle, 3 AI skin, 4 and 5 cash and XP
    /// factors, 6 event flag, 7 criteria, 8 and 9 prizes, 10 and 11 dates, 12 and 13 images, 14
    /// name, 15 description; column 0 is not read.
    /// </summary>
    public void UpdateFromCSV(TrackDescription track, string[] values)
    {
        if (track == null || values.Length < 16)
        {
            return;
        }

        // Both dates are parsed with en-US rules before any field is written, so an unparsable
        // date leaves the whole event unchanged.
        DateTimeStyles culturetype = DateTimeStyles.None;
        CultureInfo myculture = new CultureInfo("en-US");
        DateTime new_startdate;
        if (!DateTime.TryParse(values[10], myculture, culturetype, out new_startdate))
        {
            return;
        }
        DateTime new_enddate;
        if (!DateTime.TryParse(values[11], myculture, culturetype, out new_enddate))
        {
            return;
        }

        track_ = track;
        lb_id_ = Convert.ToInt32(values[1]);
        targetvehicle_ = Convert.ToInt32(values[2]);
        ai_skin_num_ = Convert.ToInt32(values[3]);
        cash_factor_ = Convert.ToInt32(values[4]);
        xp_factor_ = Convert.ToInt32(values[5]);
        is_rb_event_ = Convert.ToInt32(values[6]) > 0;
        winning_criteria_ = Convert.ToInt32(values[7]);
        cash_prize_ = Convert.ToInt32(values[8]);
        premium_prize_ = Convert.ToInt32(values[9]);
        startdate_ = new_startdate;
        enddate_ = new_enddate;
        big_img_path_ = values[12];
        small_img_path_ = values[13];
        competition_name_ = values[14];
        description_ = values[15];
    }

    /// <summary>
    /// A null track or fewer than 14 entries leaves the event untouched. Keys read without a
    /// ContainsKey check must be present, or the lookup throws KeyNotFoundException.
    /// </summary>
    public void UpdateFromDictionary(MenuSceneBase menuscene, TrackDescription track, string group_name, Dictionary<string, string> dict)
    {
        if (track == null || dict.Count < 14)
        {
            return;
        }

        // An explicit UseUTC value wins, and then StartTime and EndTime are ignored. Without it, a
        // StartTime or EndTime key switches the event to UTC and is joined to its date with one
        // space before parsing.
        if (dict.ContainsKey("UseUTC"))
        {
            use_utc_time_ = Convert.ToInt32(dict["UseUTC"]) > 0;
        }
        else
        {
            if (dict.ContainsKey("StartTime"))
            {
                use_utc_time_ = true;
                dict["StartDate"] += " " + dict["StartTime"];
            }
            if (dict.ContainsKey("EndTime"))
            {
                use_utc_time_ = true;
                dict["EndDate"] += " " + dict["EndTime"];
            }
        }

        DateTimeStyles culturetype = DateTimeStyles.None;
        CultureInfo myculture = new CultureInfo("en-US");
        DateTime new_startdate = new DateTime();
        if (!DateTime.TryParse(dict["StartDate"], myculture, culturetype, out new_startdate))
        {
            return;
        }
        DateTime new_enddate = new DateTime();
        if (!DateTime.TryParse(dict["EndDate"], myculture, culturetype, out new_enddate))
        {
            return;
        }
        // SpecifyKind only relabels the parsed values as UTC without shifting them, so the config
        // times are taken as UTC times.
        if (use_utc_time_)
        {
            new_startdate = DateTime.SpecifyKind(new_startdate, DateTimeKind.Utc);
            new_enddate = DateTime.SpecifyKind(new_enddate, DateTimeKind.Utc);
        }

        track_ = track;
        lb_id_ = Convert.ToInt32(dict["LeaderboardID"]);
        lb_name_ = dict["LeaderboardName"];
        targetvehicle_ = Convert.ToInt32(dict["VehicleID"]);
        ai_skin_num_ = Convert.ToInt32(dict["AISkinID"]);
        cash_factor_ = Utils.GetFloatFromCommaSeparatedString(dict["CashFactor"]);
        xp_factor_ =  Utils.GetFloatFromCommaSeparatedString(dict["XPFactor"]);
        is_rb_event_ = Convert.ToInt32(dict["IsBrireroEvent"]) > 0;
        // A missing AllowUpgrades key means upgrades are not allowed.
        allow_upgrades_ = dict.ContainsKey("AllowUpgrades") && (Convert.ToInt32(dict["AllowUpgrades"]) > 0);
        winning_criteria_ = Convert.ToInt32(dict["Criteria"]);
        cash_prize_ = Convert.ToInt32(dict["CashPrize"]);
        premium_prize_ = Convert.ToInt32(dict["PremiumPrize"]);
        startdate_ = new_startdate;
        enddate_ = new_enddate;
        big_img_path_ = dict["BigImage"];
        small_img_path_ = dict["SmallImage"];
        competition_name_ = dict.ContainsKey("Name") ? dict["Name"] : String.Empty;
        description_ = dict.ContainsKey("Description") ? dict["Description"] : String.Empty;
        competition_terms_ = dict.ContainsKey("CompetitionTerms") ? dict["CompetitionTerms"] : String.Empty;
        // One battery charge by default; without NumLaps the previous override value is kept.
        battery_required_ = dict.ContainsKey("BatteryCharges") ? Convert.ToInt32(dict["BatteryCharges"]) : 1;
        override_criteria_ = dict.ContainsKey("NumLaps") ? Convert.ToInt32(dict["NumLaps"]) : override_criteria_;

        // The start's year, month and day are appended with underscores and without zero padding,
        // so each start date gets its own leaderboard name.
        lb_name_ += "_" + startdate_.Year.ToString() + "_" + startdate_.Month.ToString() + "_" + startdate_.Day.ToString();
        if (!small_img_path_.Contains("http://"))
        {
            small_img_path_ = SingletonManager.ServerMessageController.ServerURL + small_img_path_;
        }
        if (!big_img_path_.Contains("http://"))
        {
            big_img_path_ = SingletonManager.ServerMessageController.ServerURL + big_img_path_;
        }
        // Localized keys only fill fields that are still empty after the plain Name and
        // Description keys.
        checkForLocalizedDescription(dict);

        // With no menu scene or an unknown target vehicle, the name and description may stay empty
        // and their placeholders unreplaced.
        if (menuscene != null)
        {
            VehicleDescription vdesc = menuscene.GetVehicleDescription(targetvehicle_);
            if (vdesc == null)
            {
                return;
            }

            // Fallback title: the LB_CHALLENGE text with % replaced by the vehicle name.
            if (competition_name_ == String.Empty)
            {
                competition_name_ = Localization.Get("LB_CHALLENGE");
                competition_name_ = competition_name_.Replace("%", vdesc.name_);
            }
            if (description_ == String.Empty)
            {
                description_ = Localization.Get("LB_COMPETITION_DESC");
                // %2 becomes the localized series name, taken from the track's group when known,
                // otherwise from the vehicle category.
                if (group_name != String.Empty)
                {
                    description_ = description_.Replace("%2", Localization.Get("SERIES_" + group_name));
                }
                else
                {
                    description_ = description_.Replace("%2", Localization.Get("SERIES_" + vdesc.category_));
                }
            }
            // These replacements also apply to descriptions that came from the config.
            description_ = description_.Replace("%1", vdesc.name_);
            description_ = description_.Replace("%3", winning_criteria_.ToString());
        }
    }

    /// <summary>
    /// Picks a language suffix from the device language, with English for unlisted languages; for
    /// Simplified Chinese a stored ChineseType preference replaces the default suffix. Example: on
    /// a German device it looks up Description_German and Name_German.
    /// </summary>
    private void checkForLocalizedDescription(Dictionary<string, string> dict)
    {
        string suffix = String.Empty;
        switch (Application.systemLanguage)
        {
            case SystemLanguage.German: suffix = "German"; break;
            
            case SystemLanguage.French: suffix = "French"; break;
            
            case SystemLanguage.Italian: suffix = "Italian"; break;
            
            case SystemLanguage.Spanish: suffix = "Spanish"; break;

            case SystemLanguage.Portuguese: suffix = "Portuguese"; break;
            
            case SystemLanguage.Russian: suffix = "Russian"; break;

            case SystemLanguage.Korean: suffix = "Korean"; break;
            
            case SystemLanguage.Japanese: suffix = "Japanese"; break;

            case SystemLanguage.ChineseSimplified: 
                if (PlayerPrefs.HasKey("ChineseType"))
                {
                    suffix = PlayerPrefs.GetString("ChineseType");
                }
                else
                {
                    suffix = "Chinese_Simplified";
                }
                break;

            default: suffix = "English"; break;
        }

        if (description_ == String.Empty && dict.ContainsKey("Description_" + suffix))
        {
            description_ = dict["Description_" + suffix];
        }
        if (competition_name_ == String.Empty && dict.ContainsKey("Name_" + suffix))
        {
            competition_name_ = dict["Name_" + suffix];
        }
    }
}
