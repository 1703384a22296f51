/*
 * Declares the enums and callback delegate types that other scripts share; nothing here runs. Most
 * enums count up from zero, and several end with a NUM_ member whose value equals the number of
 * members before it, so that member can size arrays or bound loops. A few enums give a second name
 * to an existing value, so two names share one number. UnityEngine supplies the Collider type used
 * by TriggerDispatchDelegate.
 */
using UnityEngine;


public enum AllowedLevel { MIN_LEVEL_ = 0, MID_LEVEL_, MAX_LEVEL_ }

public enum TrackLaneType { BEZIER, HERMITE, NONE }

/// <summary>
/// NUM_TOTAL_ is 5, the count of environment types from STANDARD_ through ICE.
/// </summary>
public enum TrackEnviromentType {STANDARD_ = 0, DUST_, CRASH, SNOW, ICE, NUM_TOTAL_}

public enum ParameterID {
	/// <summary>
	/// The last member is 9, the count of the nine parameters before it.
	/// </summary>
	Max_Speed, Motor_Force, Motor_Scale, Cornering_Speed, Brake_Speed, Mass_Factor, Allowed_Error, Cornering_Boost_Time, Cornering_Boost_Pow, NUMBER_OF_PERAMITER_IDs
}
public enum CollectibleType {
	PREMIUM_DROP_,
	MULTI_2X,
	CRASH_COLLECTABLE_,
	CRASH_BUMPER_,
    TIME_
}

/// <summary>
/// The values are powers of two, so they can be OR-ed into one mask: TAP | SWIPE gives 5. Without a
/// Flags attribute, such a combined value has no member name and prints as a plain number.
/// </summary>
public enum InputType {NO_INPUT = 0, TAP = 1, DOUBLE_TAP = 2, SWIPE = 4};

public enum InputMode {INPUT_START, INPUT_RELEASE, LEFT_SWIPE, RIGHT_SWIPE};

public enum CarState {ATTACHED, DETACHED, REPOSITION, RESPAWNING};

public enum CollisionType { STANDARD_VEHICLE_COLLISION, LANE_CHANGE_COLLISION}

public enum BehaviorStatus {PENDING, COMPLETE, FAIL};

public enum CrashType {DRIFT_CRASH, SPEED_DEPENDANT_CRASH, VEHICLE_COLLISION_CRASH, AIR_COLLISION_CRASH, EXTERNAL_COLLISION_CRASH, LANECHANGE_CRASH, USER_INITIATED_CRASH};

public enum ComparisonType { MATCH_VALUE = 0, LOWER_VALUE, BIGGER_EQUAL_VALUE };

public enum VehicleType { Standard_Car_ = 0,  Bike, Motocross_Bike, TRUCK };

[System.Serializable]
public enum EngineType { ENGINE_TYPE_RPM = 0, ENGINE_TYPE_STATE, _NONE };
public enum XPTypes {CORNERS, COLLISIONS, OVERTAKES, NUM_TYPES};

/// <summary>
/// NUM_LOAD_PARAMS is 6, one past LOAD_MAX_OFF.
/// </summary>
public enum ENUMLoadParams {
	LOAD_SMOOTH = 0,
	LOAD_SCALE,
	LOAD_MIN_ON,
	LOAD_MAX_ON,
	LOAD_MIN_OFF,
	LOAD_MAX_OFF,
	NUM_LOAD_PARAMS
};

/// <summary>
/// Index 0 holds the default, so gear n sits at value n: RPM_SMOOTH_3RD_GEAR is 3, and
/// NUM_RPM_PARAMS is 7.
/// </summary>
public enum ENUMRPMParams {
	RPM_SMOOTH_DEFAULT = 0,
	RPM_SMOOTH_1ST_GEAR,
	RPM_SMOOTH_2ND_GEAR,
	RPM_SMOOTH_3RD_GEAR,
	RPM_SMOOTH_4TH_GEAR,
	RPM_SMOOTH_5TH_GEAR,
	RPM_SMOOTH_6TH_GEAR,
	NUM_RPM_PARAMS
};

/// <summary>
/// Gears here start at zero, one below ENUMRPMParams: E_3RD is 2 while RPM_SMOOTH_3RD_GEAR is 3, so
/// for the six gears, adding 1 to a gear state gives its smoothing index.
/// </summary>
public enum EngineStates {E_1ST = 0, E_2ND, E_3RD, E_4TH, E_5TH, E_6TH, E_IDLE, E_LOOP};
public enum StartType { NO_START = 0, SLOW_START, BOOST_START};


enum BikeEngineState {ACCELERATE = 0, ACCELERATE_1ST, DECELERATE, DECELERATE_AIR, IDLE, NUM_STATES};

/// <summary>
/// Redify is a second name for CubeMap, and both are 0, so Enum.ToString on that value may return
/// either name.
/// </summary>
public enum ShaderTest { CubeMap = 0, NoCubemap, NONE, Redify = CubeMap };

/// <summary>
/// The last two names alias earlier values: WITHOUT_HOME_BUTTON is 1 and WITHOUT_OPENIAB_BUTTONS is
/// 3.
/// </summary>
public enum TopMenuStyle { CASH_INFO_WITHOUT_BACK_BUTTON = 0, CASH_INFO_WITH_BACK_BUTTON, FULL_INFO_WITHOUT_BACK_BUTTON, FULL_INFO_WITH_BACK_BUTTON,
	WITHOUT_HOME_BUTTON = CASH_INFO_WITH_BACK_BUTTON, WITHOUT_OPENIAB_BUTTONS = FULL_INFO_WITH_BACK_BUTTON};

public enum GameStateCommands { CHANGE_STATE = 0, PUSH_STATE, POP_STATE};

public enum UpgradeStates {UPGRADE_LOCKED, UPGRADE_INSTALLED, UPGRADE_NEW};

public enum UpgradeTypes { TOPSPEED_UPGRADE = 0, ACCELERATION_UPGRADE, BRAKE_UPGRADE, HANDLING_UPGRADE };

public enum VehicleCardStatus { LOCKED = 0, CAN_BUY, HAS_BOUGHT, DELIVERY_PENDING };

public enum TutorialTypes { SINGLE_LEFTDOWN, SINGLE_RIGHTUP }

public enum GuideMode { COMPLETE, AIR, START };

public enum TextureLimit {full = 0, half, quater, eighth};

/// <summary>
/// Ten names share four values; for example, DEFAULT, NEXT_SCREEN_CHANGE and KEEP_UNTIL_FIRST_CLEAR
/// are all 3. A switch takes only one case label per value, so two aliased names cannot both appear
/// as cases.
/// </summary>
public enum TextureLifetime { KEEP_FOREVER = 0, KEEP_UNTIL_SCENE_CHANGE, KEEP_UNTIL_LIMIT, KEEP_UNTIL_FIRST_CLEAR,
	LIVES_FOREVER = KEEP_FOREVER, SCENE = KEEP_UNTIL_SCENE_CHANGE, KEEP_UNTIL_RACE_FINISHED = KEEP_UNTIL_SCENE_CHANGE,
	KEEP_UNTIL_REUSED = KEEP_UNTIL_LIMIT, NEXT_SCREEN_CHANGE = KEEP_UNTIL_FIRST_CLEAR, DEFAULT = KEEP_UNTIL_FIRST_CLEAR };

public enum LaneItem {PREV = 0, CURRENT, NEXT, LAST};

/// <summary>
/// The members follow the same order and values as UpgradeTypes, 0 to 3, so an int cast carries
/// topspeed, acceleration, brake and handling across. NUM_ATTRIBUTES is 4.
/// </summary>
public enum VehicleAttributeTypes {TOPSPEED_ATTR = 0, ACCELERATION_ATTR, BRAKE_ATTR, HANDLING_ATTR, NUM_ATTRIBUTES};


public enum LaneControlPointType{ NORMAL_POINT_, SPEED_DEPENDENT_, BUMP_JUMP_, speed_bump_};

public enum EyeMode {EYE_TARGET, EYE_TRACK_SPLINE, EYE_CUSTOM_SPLINE, EYE_TARGET_INTERP_};

public enum TargetMode {TARGET, TARGET_TRACK_SPLINE, TARGET_CUSTOM_SPLINE, TARGET_TARGET_INTERP_};

public enum ModifyMethodType { LINEAR = 0, CURVE };

public enum ParseOperationMode { STANDARD_MODE = 0, LOW_PROFILE_MODE, ULTRA_LOW_PROFILE_MODE };

public enum UniRateMarketType { GooglePlay = 0, AmazonAppstore };

/// <summary>
/// Each event value is its series times ten plus a position: RALLY_CROSS is 2 * 10 + 2 = 22, so 22
/// / 10 gives RALLY_SERIES and 22 % 10 gives 2. NUM_MODES is fixed at 34, one above the highest
/// event, V8_MUSCLE at 33.
/// </summary>
public enum EventTypes {
	FORMULA_SERIES = 1, RALLY_SERIES = 2, V8_SERIES = 3, 
	FORMULA_KART = EventTypes.FORMULA_SERIES * 10 + 1, FORMULA_3 = EventTypes.FORMULA_SERIES * 10 +2, FORMULA_1 = EventTypes.FORMULA_SERIES * 10 + 3,
	RALLY_WRC = EventTypes.RALLY_SERIES * 10 + 1, RALLY_CROSS = EventTypes.RALLY_SERIES * 10 +2, RALLY_DAKAR = EventTypes.RALLY_SERIES * 10 + 3,
	V8_SUPERCAR = EventTypes.V8_SERIES * 10 + 1, V8_DTM = EventTypes.V8_SERIES * 10 + 2, V8_MUSCLE = EventTypes.V8_SERIES * 10 + 3,
	NUM_MODES = 34
};

public enum IngameTutorialTypes {
	GAS_BUTTON, LANESWITCH_BUTTON, RECOVERY_BUTTON, CORNERS_MSG, CONTROLS
}
public enum IngameTutorialStatus {
	NOT_STARTED, CONTROLS_EXPLAINED, GAS_EXPLAINED, CORNERS_EXPLAINED, LANECHANGE_EXPLAINED, CRASH_RECOVERY_EXPLAINED, FINISHED
}

/// <summary>
/// NUM_SCREENS is 11, the count of the screens listed before it.
/// </summary>
public enum TutorialScreens { CAREER_START_SCREEN = 0, 
							  MAIN_MENU_INTRODUCTION,
							  CUP_MENU_INTRODUCTION,
							  LEVEL_SELECTION_INTRODUCTION,
							  BATTERY_ICON_INTRODUCTION,
							  BATTERY_RECHARGE_INTRODUCTION,
							  OBJECTIVE_MENU_INTRODUCTION,
							  TRACK_GUIDE_TRIAL, 
							  BRAKE_ASSIST_TRIAL,
    						  QUICK_RECOVERY_TRIAL,
							  RAMMBOCK_TRIAL,
							  NUM_SCREENS } ;

/// <summary>
/// PU_NONE, value 5, comes after the five power-ups.
/// </summary>
public enum PowerUpTypes { TRACK_GUIDE, STABILIZER, QUICK_RECOVERY, COLLISION_SHIELD, XP_BOOSTER, PU_NONE };

// the powerup slots of the save game
public enum GearType { SPEED_GUIDE = 0, XP_BOOST, QUICK_RECOVERY, RAMMBOCK };

// the video ads; the value is handed on to Vungle.playAd like the booster ads do
public enum AdType { BATTERY = 6 };

// the states of a track group in the level selection (see TrackGroupSelection.InitGroup)
public enum GroupUnlockStatus { BLOCKED = 0, OPEN, INACTIVE, SOCIAL };

enum IngameMessageType { STANDARD_MSG = 0, LAP_DONE_MSG, LAP_RECORD_MSG, OBJECTIVE_DONE_MSG };

/// <summary>
/// NUM_GAME_MODES is 13 and NO_MODE follows it at 14, so a loop that stops below NUM_GAME_MODES
/// skips NO_MODE.
/// </summary>
public enum GameModeTypes { LADDER_RACE = 0,
	TIME_TRIAL, ELIMINATION, RALLYCROSS,
	TIME_ATTACK_LOCAL, TIME_ATTACK_FRIENDS, HEAD_TO_HEAD, ENDURANCE, COMPETITION_MODE, TUTORIAL, TIME_CHALLENGE, DRIFT_MODE, CRASH_MODE, NUM_GAME_MODES, NO_MODE
};

public enum DailyChallengeType { BRONZE_CHALLENGE = 0, SILVER_CHALLENGE, GOLD_CHALLENGE, Bucks};

/// <summary>
/// The 32 parameters run from 0 to 31, so NUM_PARAMS_ is 32.
/// </summary>
public enum SystemConfigrationParams { operatingSystem = 0, platform, 
										processorType, processorCount, systemMemorySize,
										graphicsMemorySize, 
										graphicsDeviceName, graphicsDeviceVendor, graphicsDeviceID, graphicsDeviceVendorID, graphicsDeviceVersion, graphicsShaderLevel, graphicsPixelFillrate, supportsShadows, supportsRenderTextures, supportsImageEffects, supports3DTextures, supportsComputeShaders, supportsInstancing, supportedRenderTargetCount, npotSupport, 
										deviceUniqueIdentifier, deviceName, deviceModel, supportsAccelerometer, supportsGyroscope, supportsLocationService, supportsVibration, deviceType, maxTextureSize,
										screenWidth, screenHeight,
										NUM_PARAMS_};

/// <summary>
/// NUM_SOUND_MATERIALS is 10, one past SM_ICE.
/// </summary>
[System.Serializable]
public enum SoundMaterialID { SM_DEFAULT = 0, SM_TARMAC, SM_DUST, SM_GRAVEL, SM_WOOD, SM_METAL, SM_CRASH, SM_BRIDGE, SM_SNOW, SM_ICE, NUM_SOUND_MATERIALS}; 

enum SoundFile { IDLE, LOW, MID, HIGH};
/// <summary>
/// The OFF_ and ON_ halves each follow SoundFile order, so ON_x equals OFF_x + 4: ON_MID is 6,
/// which is SoundFile.MID (2) plus 4.
/// </summary>
enum  SoundFileSelector_Debug { OFF_IDLE, OFF_LOW, OFF_MID,OFF_HIGH, ON_IDLE, ON_LOW, ON_MID,ON_HIGH};

/// <summary>
/// PUSH_STATE and POP_STATE_ have the values 1 and 2, as in GameStateCommands, but value 0 is NONE
/// here and CHANGE_STATE there.
/// </summary>
public enum StateCmdId { NONE, PUSH_STATE, POP_STATE_ };

public enum ShadowCascades {Disabled, two_cascades, four_cascades};

/// <summary>
/// Each value equals the count of vertical blanks in its name: Disabled is 0, Every_VBlank is 1,
/// Every_second_VBlank is 2.
/// </summary>
public enum VsyncCount {Disabled, Every_VBlank, Every_second_VBlank};

/// <summary>
/// The values are positions, not sample counts: multi_sample_4x is 2 and multi_sample_8x is 3.
/// </summary>
public enum AntiAliasing {Disabled, multi_sample_2x, multi_sample_4x, multi_sample_8x};

/// <summary>
/// The children array is passed by ref, so a handler may replace the whole array as well as read
/// its elements; the handler returns a state.
/// </summary>
public delegate AiBehaviorStateBase BranchDelegate(AiBehaviorStateBase current_state, ref AiBehaviorStateBase[] children_);
public delegate void CaptureCallback();
public delegate void CollisionCallback(CollisionType type, SlotVehicle colliding_vehicle);
public delegate void CrashDelegate(SlotVehicle vehicle, CrashType type);
public delegate void InputCallback();
/// <summary>
/// C# lets a generic delegate share its name with a non-generic one, so InputCallback and
/// InputCallback&lt;T&gt; coexist, and the same holds for MessengerCallback.
/// </summary>
public delegate void InputCallback<T>(T arg1);
public delegate void LapFinishedCallback(SlotVehicle vehicle);
public delegate void MessengerCallback();
public delegate void MessengerCallback<T>(T arg1);
public delegate void PlatformCallback(bool success);
public delegate void PlatformParamCallback(bool success, string param);
public delegate void PurchaseDelegate(InAppProduct product);
public delegate void RaceIntroDelegate(int current_vehicle);
public delegate void SceneLoadProcess();
public delegate void TimedEventDelegate(TimedEvent timed_event_);
public delegate void TrackFollowerReachedEnd(TrackFollower follower);
public delegate void TriggerDispatchDelegate(TriggerDispatcher dispatcher, TriggerListener source, Collider collider);
public delegate void VehicleCornerEvaluateDelegate(SlotVehicle scource_vehicle, float evaluation_factor);
public delegate void VehicleDelegate(SlotVehicle vehicle);
public delegate void VehicleRankChangeDelegate(SlotVehicle scource_vehicle, SlotVehicle cause_vehicle, int rank_change_);

namespace AnimationOrTween
{
	/// <summary>
	/// Direction of animation determines how a button's state changes when it gets clicked.
	/// </summary>

	public enum Direction
	{
		/// <summary>
		/// Reverse and Forward are negatives of each other, so negating the int value swaps them,
		/// while Toggle stays 0.
		/// </summary>
		Reverse = -1,
		Toggle = 0,
		Forward = 1,
	}

	/// <summary>
	/// Disable condition describes how the animation affects the object being disabled.
	/// </summary>

	public enum DisableCondition
	{
		/// <summary>
		/// Uses the same -1 and 1 as Direction, so DisableAfterReverse equals
		/// (int)Direction.Reverse and DisableAfterForward equals (int)Direction.Forward.
		/// </summary>
		DisableAfterReverse = -1,
		DoNotDisable = 0,
		DisableAfterForward = 1,
	}

	/// <summary>
	/// Enable condition determines what happens when an object that was disabled gets enabled.
	/// </summary>

	public enum EnableCondition
	{
		DoNothing = 0,
		EnableThenPlay = 1,
		IgnoreDisabledState = 2,
	}
}
