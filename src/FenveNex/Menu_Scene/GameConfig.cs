/*
 * Holds tuning values for rewards, fuel, the store and community features. UpdateFromStorageDevice
 * overwrites each field whose name appears in the stored file and keeps the current value for the
 * others. It then lets the level system and challenge mode update themselves, even when the file
 * is absent.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;

// The game's settings (the asset the menu and game scenes point at), updated from the config files
// the server sends (GameConfig.cfg: one "name = value" per line, the names of the fields below).
public class GameConfig : ScriptableObject
{
    /// <summary>
    /// The file stores these as integers, so their order gives them the values 0, 1 and 2.
    /// </summary>
    public enum PlayerMessagesType { USE_FB_MESSAGES = 0, USE_PARSE_PUSH, USE_RB_PUSH };

    public LevelSystem levelsys_;
    public ChallengeModeConfig challengemode_;

    // race rewards
    public int event_basecash_;
    public int event_basexp_;
    public float reward_rep_fac_ = 1f;          // reward factor for a race without a better ranking
    public int premium_per_levelup_;
    public float perfect_corner_val_ = 0.96f;   // CorneringEvaluator.PERFECT_CORNER
    public float premium_dropchance_;           // in percent per perfect corner

    // fuel (battery)
    public int total_fuel_charges_ = 10;
    public float fuel_recharge_time_ = 600f;    // seconds per charge
    public int cost_per_fuel_;
    public int fuel_for_ads_status_;
    public int booster_ads_status_;

    // store
    public int cash_diamond_ratio_ = 1;

    // community
    public int leaderboard_update_ = 15;        // in minutes
    public ParseOperationMode parse_mode_ = ParseOperationMode.STANDARD_MODE;
    public bool supports_parse_counting_ = true;
    public PlayerMessagesType player_msgs_type_ = PlayerMessagesType.USE_FB_MESSAGES;
    public string community_url_ = string.Empty;
    public string support_addr_ = string.Empty;

    /// <summary>
    /// Zero or negative charges turn the fuel system off.
    /// </summary>
    public bool UseFuelSystem()
    {
        return total_fuel_charges_ > 0;
    }

    public void UpdateFromStorageDevice()
    {
        // The file lives in Unity's persistent data folder, which survives restarts of the app.
        string data_path = Application.persistentDataPath + "/GameConfig.cfg";
        if (File.Exists(data_path))
        {
            StaticDbg.__LOG("update GameConfig from storage");
            Dictionary<string, string> values = Utils.ConvertToDictionary(File.ReadAllLines(data_path));

            event_basecash_ = readInt(values, "event_basecash", event_basecash_);
            event_basexp_ = readInt(values, "event_basexp", event_basexp_);
            reward_rep_fac_ = readFloat(values, "reward_rep_fac", reward_rep_fac_);
            premium_per_levelup_ = readInt(values, "premium_per_levelup", premium_per_levelup_);
            perfect_corner_val_ = readFloat(values, "perfect_corner_val", perfect_corner_val_);
            premium_dropchance_ = readFloat(values, "premium_dropchance", premium_dropchance_);
            total_fuel_charges_ = readInt(values, "total_fuel_charges", total_fuel_charges_);
            fuel_recharge_time_ = readFloat(values, "fuel_recharge_time", fuel_recharge_time_);
            cost_per_fuel_ = readInt(values, "cost_per_fuel", cost_per_fuel_);
            fuel_for_ads_status_ = readInt(values, "fuel_for_ads_status", fuel_for_ads_status_);
            booster_ads_status_ = readInt(values, "booster_ads_status", booster_ads_status_);
            cash_diamond_ratio_ = readInt(values, "cash_diamond_ratio", cash_diamond_ratio_);
            leaderboard_update_ = readInt(values, "leaderboard_update", leaderboard_update_);
            // Enum fields are read as integers and cast, e.g. player_msgs_type = 1 gives
            // USE_PARSE_PUSH.
            parse_mode_ = (ParseOperationMode)readInt(values, "parse_mode", (int)parse_mode_);
            // The current flag is passed as 1 or 0 so a missing key keeps it; any stored value
            // above 0 turns it on.
            supports_parse_counting_ = readInt(values, "supports_parse_counting", supports_parse_counting_ ? 1 : 0) > 0;
            player_msgs_type_ = (PlayerMessagesType)readInt(values, "player_msgs_type", (int)player_msgs_type_);
            // Strings are taken as they stand, with no conversion.
            if (values.ContainsKey("community_url"))
                community_url_ = values["community_url"];
            if (values.ContainsKey("support_addr"))
                support_addr_ = values["support_addr"];
        }

        // This runs even without a file, so both sub-configs must be assigned on the asset.
        levelsys_.UpdateFromStorageDevice();
        challengemode_.UpdateFromStorageDevice();
    }

    private static int readInt(Dictionary<string, string> values, string name, int current)
    {
        // Convert.ToInt32 throws FormatException for text that is no integer, and nothing here
        // catches it, so one bad value ends the whole update.
        return values.ContainsKey(name) ? Convert.ToInt32(values[name]) : current;
    }

    private static float readFloat(Dictionary<string, string> values, string name, float current)
    {
        return values.ContainsKey(name) ? Utils.GetFloatFromCommaSeparatedString(values[name]) : current;
    }
}
