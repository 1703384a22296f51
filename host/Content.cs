// The start of the game: the game's data, as Unity loads it from the asset files that the scenes point at.
// A small set: the track and its section types, a few vehicles with their upgrades, two series groups of
// events on the track (the cups, the special races), the tutorial race, the game modes, objectives, a daily
// challenge and the game's settings.
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class Content
{
	public const string TRACK_SCENE = "Oval_Track";
	public const int DRIFT_BIKE = 3;     // the drift event's vehicle, at its place in the list
	const string KART_ENGINE_SOUND = "Sounds/Engines/Kart";     // the engine sounds of the karts, a resource

	public readonly TrackSectionDesc start_section_;
	public readonly TrackSectionDesc straight_section_;
	public readonly TrackSectionDesc curve_section_;
	public readonly TrackDescription track_;
	public readonly VehicleRoot vehicle_prefab_;
	public readonly VehicleDescription[] vehicles_;
	public readonly VehicleDescription tutorial_vehicle_;
	public readonly EventSeriesGroup[] series_groups_;
	public readonly EventSeries tutorial_;
	public readonly ContentPack content_pack_;
	public readonly GameConfig game_config_;
	public readonly GameMode[] game_modes_;
	public readonly CompetitionEvent competition_;
	public readonly MenuSceneAudio menu_audio_;
	public readonly PromotionDescription promotion_;

	// The prefabs: inactive and kept over scene loads, as Unity keeps its assets; a copy of one is active.
	readonly GameObject prefabs_;

	public Content()
	{
		prefabs_ = new GameObject("Prefabs");
		prefabs_.SetActive(false);
		Object.DontDestroyOnLoad(prefabs_);

		// ---- the track ----
		start_section_ = SceneFile.Asset(new TrackSectionDesc { name = "StartStraight", is_start_section_ = true });
		straight_section_ = SceneFile.Asset(new TrackSectionDesc { name = "Straight" });
		curve_section_ = SceneFile.Asset(new TrackSectionDesc { name = "Curve180" });
		track_ = SceneFile.Asset(new TrackDescription
		{
			name = "Oval",
			trackid_ = 1,
			displayname_ = "TRACK_OVAL",
			scenename_ = TRACK_SCENE,
			type_ = TrackDescription.TrackType.SHIPPED_TRACK,
			// the laps that the computer's karts aim at, for each kart that may race it: a lap of the oval takes them
			// a little over 2 s at their speed in its curves
			targettimes_ = new float[] { 2.5f, 2.4f, 2.3f },
			allowed_vehicles_ = new int[] { 0, 1, 2 },
		});

		// ---- the vehicles: karts that share their physics, looks, effects and sound; their ids are their
		// places in the list, as the game's code reads the last vehicle raced ----
		vehicle_prefab_ = vehiclePrefab();
		VehicleDescription kart = new VehicleDescription
		{
			physic_desc_ = SceneFile.Asset(new VehiclePhysicDesc
			{
				name = "KartPhysics",
				// the motor, the brake and the slowing in a corner push the guide in the slot by a change of its
				// velocity each step: a kart's worth of it (top speed 40 m/s in a second, braking without
				// stopping dead in a corner)
				motor_power_ = 10f,
				break_force_ = 60f,
				cornering_deceleration_increase_ = 20f,
				wheel_desc_ = SceneFile.Asset(new WheelDesc { name = "KartWheels" }),
				vehicle_motor_ = SceneFile.Asset(new MotorDesc { name = "KartMotor" }),
			}),
			// the speed that a corner allows, by how sharp it is: all of the top speed on a straight, less in a
			// corner (the oval's curves allow a little under the top speed)
			crash_params_ = SceneFile.Asset(new CrashDesc { name = "KartCrash", angle_speed_crash_factor_ = AnimationCurve.Linear(0f, 1f, 1f, 0.85f) }),
			vehicle_attributes_ = SceneFile.Asset(new VehicleAttributeSet { name = "KartAttributes" }),
			paramiter_ranges_ = SceneFile.Asset(new VehicleParameterRange { name = "KartRanges" }),
			// the chassis turns ghost for a while after the car is back on the slot
			vehicle_renderables_ = SceneFile.Asset(new RenderableDesc { name = "KartRenderables", renderable_prefab_ = renderablesPrefab(), ghost_material_switches_ = new MaterialSwitch[] { new MaterialSwitch { game_object_name_ = "Chasis" } } }),
			vehicle_effect_params_ = SceneFile.Asset(new EffectsDesc { name = "KartEffects", enable_shield_effect_ = true, shield_effect_prefab_ = shieldPrefab(), enable_nitro_effect_ = true, track_guide_prefab_ = trackGuidePrefab() }),
			audio_desc_ = SceneFile.Asset(new AudioDesc { name = "KartAudio", vehicle_engine_path_ = KART_ENGINE_SOUND }),
		};
		Resources.Add(KART_ENGINE_SOUND, kartEngine());
		vehicles_ = new VehicleDescription[]
		{
			vehicle(kart, 0, "Street Racer", "STREET", 300, 1, 0),
			vehicle(kart, 1, "Kart 250cc", "FORMULA", 400, 1, 0),
			vehicle(kart, 2, "Kart 500cc", "FORMULA", 500, 5, 2000),
			vehicle(kart, DRIFT_BIKE, "Drift Bike", "SPECIAL", 300, 1, 1000),
		};
		// the drift bike: a kart that tilts into the corners (its tilt makes the drift event's points)
		VehiclePhysicDesc bike_physics = (VehiclePhysicDesc)Object.Instantiate(kart.physic_desc_);
		bike_physics.name = "BikePhysics";
		bike_physics.vehicle_type = VehicleType.Bike;
		vehicles_[DRIFT_BIKE].physic_desc_ = bike_physics;
		tutorial_vehicle_ = vehicles_[0];
		vehicle_prefab_.vehicle_description_ = tutorial_vehicle_;     // the car of a race for which none is selected

		// ---- the events ----
		AiConfig ai_config = SceneFile.Asset(new AiConfig
		{
			name = "StreetAI",
			profile_collection_ = new AISetup[]
			{
				aiSetup(1, "Rico", vehicles_[0]),
				aiSetup(2, "Mara", vehicles_[1]),
				aiSetup(3, "Jules", vehicles_[0]),
			},
		});

		// a cup of three races, a group each, and the race against the friends' best times that every series has,
		// in the fourth group: the event selection shows the friends' ranking on that group's cards
		EventSeries street_cup = SceneFile.Asset(new EventSeries
		{
			name = "StreetCup",
			id_ = 0,
			series_name_ = "STREET_1",
			pic_ = "STREET_1",
			ai_config_ = ai_config,
			req_vehicle_ = new int[] { 0, 1, 2 },
			performanceindex_range_ = new int[] { 0, 1000 },
			event_groups_ = new EventGroupDescription[]
			{
				new EventGroupDescription { group_id_ = 0, events_ = new EventConfig[] { raceEvent(1, 101, GameModeTypes.LADDER_RACE) }, ai_upgrades_ = new float[] { 0f, 0f, 0f, 0f } },
				new EventGroupDescription { group_id_ = 1, events_ = new EventConfig[] { raceEvent(2, 102, GameModeTypes.LADDER_RACE) }, ai_upgrades_ = new float[] { 0f, 0f, 0f, 0f } },
				new EventGroupDescription { group_id_ = 2, events_ = new EventConfig[] { raceEvent(3, 103, GameModeTypes.LADDER_RACE) }, ai_upgrades_ = new float[] { 0f, 0f, 0f, 0f } },
				new EventGroupDescription
				{
					group_id_ = 3,
					events_ = new EventConfig[] { raceEvent(4, 104, GameModeTypes.TIME_ATTACK_FRIENDS) },
					ai_upgrades_ = new float[] { 0.1f, 0.1f, 0.1f, 0.1f },
				},
			},
		});
		// the special races, a group of their own with a series for each mode (so that its first event is open):
		// a time trial (and a longer one once it is done), a drift and a crash event
		EventConfig long_time_trial = raceEvent(25, -1, GameModeTypes.TIME_TRIAL);
		long_time_trial.override_criteria_ = 3;     // laps
		EventSeries time_trial = specialSeries(1, "TIME_TRIAL_1", ai_config, raceEvent(21, -1, GameModeTypes.TIME_TRIAL), long_time_trial);
		// the drift event is raced on the drift bike, the only vehicle its garage offers
		EventConfig drift_event = raceEvent(22, -1, GameModeTypes.DRIFT_MODE);
		drift_event.targetvehicle_ = DRIFT_BIKE;
		EventSeries drift = specialSeries(2, "DRIFT_1", ai_config, drift_event);
		drift.req_vehicle_ = new int[] { DRIFT_BIKE };
		EventSeries crash = specialSeries(3, "CRASH_1", ai_config, raceEvent(23, -1, GameModeTypes.CRASH_MODE));
		EventSeries elimination = specialSeries(4, "ELIMINATION_1", ai_config, raceEvent(24, 124, GameModeTypes.ELIMINATION));
		// the rivals' race: a lap against the ghost of an AI rival, from the slowest on to the fastest
		EventSeries rivals = specialSeries(5, "RIVALS_1", ai_config, raceEvent(26, -1, GameModeTypes.TIME_ATTACK_LOCAL));
		series_groups_ = new EventSeriesGroup[]
		{
			SceneFile.Asset(new EventSeriesGroup { name = "Street", group_name_ = "STREET", group_picture_ = "STREET", series_list_ = new EventSeries[] { street_cup, elimination } }),
			SceneFile.Asset(new EventSeriesGroup { name = "Special", group_name_ = "SPECIAL", group_picture_ = "SPECIAL", series_list_ = new EventSeries[] { time_trial, drift, crash, rivals } }),
		};

		// the tutorial mini-series: one race
		tutorial_ = SceneFile.Asset(new EventSeries
		{
			name = "Tutorial",
			id_ = 100,
			series_name_ = "TUTORIAL",
			pic_ = "STREET_1",
			ai_config_ = ai_config,
			req_vehicle_ = new int[] { 0 },
			performanceindex_range_ = new int[] { 0 },
			event_groups_ = new EventGroupDescription[]
			{
				new EventGroupDescription
				{
					events_ = new EventConfig[] { raceEvent(0, -1, GameModeTypes.TUTORIAL) },
					ai_upgrades_ = new float[] { 0f, 0f, 0f, 0f },
				},
			},
		});

		// ---- the content pack of the menu ----
		content_pack_ = SceneFile.Asset(new ContentPack
		{
			name = "ContentPackDefault",
			series_group_ = series_groups_,
			vehicle_descriptions_ = vehicles_,
			vehicle_upgrades_ = new VehicleUpgradeDescription[] { upgrades(vehicles_[0], 500), upgrades(vehicles_[1], 800), upgrades(vehicles_[2], 1500), upgrades(vehicles_[3], 500) },
			objectives_ = new Objective[]
			{
				objective(1, "CupRacesWon", "OBJ_CUP_RACES_WON", new int[] { 1, 10, 50 }, new int[] { 5, 10, 20 }),
				objective(2, "LaneSwitch", "OBJ_LANE_SWITCH", new int[] { 10, 100, 1000 }, new int[] { 2, 5, 10 }),
			},
			daily_challenges_ = new Challenge[]
			{
				SceneFile.Asset(new Challenge
				{
					name = "DailyRacesWon",
					type_ = DailyChallengeType.BRONZE_CHALLENGE,
					id_ = 1,
					requirement_ = 2,
					reward_ = 5,
					series_id_ = -1,
					showup_min_ = 0,
					showup_max_ = 10,
					statname_ = "EventsWon",
					description_ = "DAILY_EVENTS_WON",
				}),
			},
			tracks_ = new TrackDescription[] { track_ },
			// the power-ups before a race, at the index of their type; the XP booster stands in for the
			// stabilizer once the player's level gives an XP boost
			booster_ = new Booster[]
			{
				booster("TrackGuide", PowerUpTypes.TRACK_GUIDE, 100, 0, 3),
				booster("Stabilizer", PowerUpTypes.STABILIZER, 150, 0, 3),
				booster("QuickRecovery", PowerUpTypes.QUICK_RECOVERY, 100, 0, 3),
				booster("Shield", PowerUpTypes.COLLISION_SHIELD, 0, 5, 3),
				booster("XPBooster", PowerUpTypes.XP_BOOSTER, 200, 0, 3),
			},
		});

		// ---- the settings ----
		game_config_ = SceneFile.Asset(new GameConfig
		{
			name = "GameConfig",
			levelsys_ = SceneFile.Asset(new LevelSystem
			{
				name = "LevelSystem",
				level_reqs_ = new int[] { 0, 100, 600, 1500, 3000, 5000, 8000, 12000, 17000, 23000, 30000 },
				xp_boost_steps_ = new int[] { 5 },
				xp_boost_values_ = new float[] { 0.5f },
			}),
			// the race of a challenge: a lap against the time, and the ghost, of the other player on his track
			challengemode_ = SceneFile.Asset(new ChallengeModeConfig
			{
				name = "ChallengeMode", id_ = 800, lb_id_ = -1, mode_ = GameModeTypes.TIME_CHALLENGE, track_ = track_, cash_factor_ = 1f, xp_factor_ = 1f,
			}),
			event_basecash_ = 500,
			event_basexp_ = 100,
			premium_per_levelup_ = 5,
			premium_dropchance_ = 2f,
			cost_per_fuel_ = 2,
			cash_diamond_ratio_ = 100,
			community_url_ = "http://slotracer.example/forum",
		});

		// the game mode of each type of event, at the index of its type
		game_modes_ = new GameMode[(int)GameModeTypes.NUM_GAME_MODES];
		game_modes_[(int)GameModeTypes.LADDER_RACE] = SceneFile.Asset(new LadderRaceMode { name = "LadderRace", type_ = GameModeTypes.LADDER_RACE, base_laps_ = 3 });
		game_modes_[(int)GameModeTypes.ELIMINATION] = SceneFile.Asset(new EliminationMode { name = "Elimination", type_ = GameModeTypes.ELIMINATION, base_laps_ = 0, base_elimination_timer_ = 5f });
		game_modes_[(int)GameModeTypes.TUTORIAL] = SceneFile.Asset(new LadderRaceMode { name = "Tutorial", type_ = GameModeTypes.TUTORIAL, base_laps_ = 2, num_opponents_ = 1 });
		// the special modes, the player alone on the track: laps against the ghost of the best lap, drifts for
		// points, crashes for points in a given time
		game_modes_[(int)GameModeTypes.TIME_TRIAL] = SceneFile.Asset(new TimeTrialMode { name = "TimeTrial", type_ = GameModeTypes.TIME_TRIAL, base_laps_ = 2, num_opponents_ = 0, target_time_ = 30f });
		// a challenge: laps until one beats the challenger's time (or, for a new one, the mode's)
		game_modes_[(int)GameModeTypes.TIME_CHALLENGE] = SceneFile.Asset(new TimeTrialMode
		{
			name = "TimeChallenge", type_ = GameModeTypes.TIME_CHALLENGE, base_laps_ = 0, num_opponents_ = 0, target_time_ = 30f,
		});
		// the rivals' race: laps until one beats the time of the rival's ghost (GhostData/<event id>_<rival>)
		game_modes_[(int)GameModeTypes.TIME_ATTACK_LOCAL] = SceneFile.Asset(new TimeTrialMode
		{
			name = "Rivals", type_ = GameModeTypes.TIME_ATTACK_LOCAL, base_laps_ = 0, num_opponents_ = 0, target_time_ = 30f,
		});
		game_modes_[(int)GameModeTypes.COMPETITION_MODE] = SceneFile.Asset(new TimeTrialMode
		{
			name = "Competition", type_ = GameModeTypes.COMPETITION_MODE, base_laps_ = 2, num_opponents_ = 0, target_time_ = 30f,
		});
		// the friends' race: the best lap against a friend's ghost
		game_modes_[(int)GameModeTypes.TIME_ATTACK_FRIENDS] = SceneFile.Asset(new TimeTrialMode
		{
			name = "FriendsRace", type_ = GameModeTypes.TIME_ATTACK_FRIENDS, base_laps_ = 2, num_opponents_ = 0, target_time_ = 30f,
		});
		game_modes_[(int)GameModeTypes.DRIFT_MODE] = SceneFile.Asset(new DriftMode { name = "Drift", type_ = GameModeTypes.DRIFT_MODE, base_laps_ = 1, num_opponents_ = 0, collectable_prefab_ = collectiblePrefab(CollectibleType.MULTI_2X) });
		game_modes_[(int)GameModeTypes.CRASH_MODE] = SceneFile.Asset(new CrashMode { name = "Crash", type_ = GameModeTypes.CRASH_MODE, num_opponents_ = 0, event_timme_sec_ = 10f, crash_mode_effects_ = crashEffectsPrefab() });

		// the quality settings of the devices the game knows; with no device of its own, one for all
		Resources.Add("CompatibilityResources/Platforms/Default", SceneFile.Asset(new PlatformConfig { name = "Default" }));

		// the competition, a race of the best lap against the ghosts of the other players, as the game's server
		// sends it (Competition.cfg): a week from yesterday on the oval with the first kart, ranked in a leaderboard
		// of its own
		competition_ = SceneFile.Asset(new CompetitionEvent { name = "Competition", id_ = 900, mode_ = GameModeTypes.COMPETITION_MODE });
		CultureInfo us = new CultureInfo("en-US");
		competition_.UpdateFromDictionary(null, track_, string.Empty, new Dictionary<string, string>
		{
			{ "LeaderboardID", "200" }, { "LeaderboardName", "Competition" }, { "VehicleID", "0" }, { "AISkinID", "-1" },
			{ "CashFactor", "1" }, { "XPFactor", "1" }, { "IsBrireroEvent", "0" }, { "AllowUpgrades", "1" },
			{ "Criteria", "10" }, { "CashPrize", "1000" }, { "PremiumPrize", "10" },
			{ "StartDate", System.DateTime.Now.AddDays(-1).ToString(us) }, { "EndDate", System.DateTime.Now.AddDays(6).ToString(us) },
			{ "BigImage", "http://slotracer.example/images/competition.png" }, { "SmallImage", "http://slotracer.example/images/competition_small.png" },
			{ "Name", "Oval Cup" }, { "Description", "The best lap on the oval" },
		});
		// the menu's interface sounds: blank placeholders
		menu_audio_ = SceneFile.Asset(new MenuSceneAudio
		{
			name = "MenuSceneAudio",
			interface_ = new InterfaceSound
			{
				upgrade_vehicle_ = new AudioClip[] { blankClip("upgrade_topspeed"), blankClip("upgrade_acceleration"), blankClip("upgrade_brake"), blankClip("upgrade_grip") },
				add_powerup_ = new AudioClip[] { blankClip("add_powerup_0"), blankClip("add_powerup_1"), blankClip("add_powerup_2"), blankClip("add_powerup_3") },
				buy_upgrade_ = blankClip("buy"),
				add_diamonds_loop_ = blankClip("add_diamonds"),
				purchase_diamonds_ = blankClip("purchase_diamonds"),
			},
		});

		// the offers: the welcome package brings the Kart 500cc
		promotion_ = SceneFile.Asset(new PromotionDescription { name = "Promotion", welcome_vehicle_ = 2, xmas_vehicle_ = 2 });

		// the store's products, in the game's Resources folder: premium packs paid through the store's billing,
		// cash packs paid with premium, the welcome package (made once: an asset outlives the scenes)
		if (Resources.LoadAll("InAppProducts", typeof(InAppProduct)).Length == 0)
		{
			product("PremiumPack1", "premium_pack_1", InAppProduct.ProductType.PREMIUM_PACKAGE, 100, 0);
			product("PremiumPack2", "premium_pack_2", InAppProduct.ProductType.PREMIUM_PACKAGE, 500, 0);
			product("CashPack1", "cash_pack_1", InAppProduct.ProductType.CASH_PACKAGE, 5000, 0);
			product("CashPack2", "cash_pack_2", InAppProduct.ProductType.CASH_PACKAGE, 20000, 10);
			product("WelcomePackage1", "welcome_package_1", InAppProduct.ProductType.COMBO_PACKAGE, 0, 0);
		}
	}

	// A slot car: the body on its guide, pinned to the slot by a hinge.
	VehicleRoot vehiclePrefab()
	{
		var scene = new SceneFile();
		GameObject root = scene.Child(prefabs_, "SlotCar");
		VehicleRoot vehicle = scene.Add<VehicleRoot>(root);

		// the guide runs in the slot, which holds it up: no gravity pulls it off the track while the car stands
		Rigidbody guide = scene.Child<Rigidbody>(root, "Guide");
		guide.useGravity = false;
		GameObject body = scene.Child(root, "Body");
		SlotVehicle slot_vehicle = scene.Add<SlotVehicle>(body);
		scene.Add<Rigidbody>(body);
		scene.Add<BoxCollider>(body);
		scene.Add<HingeJoint>(body);
		slot_vehicle.guided_rigid_body_ = guide;
		slot_vehicle.pivot_pin_position = scene.Child(body, "PivotPin").transform;
		return vehicle;
	}

	// What the player sees of a kart: the chassis, where its trails start and its nitro.
	GameObject renderablesPrefab()
	{
		var scene = new SceneFile();
		GameObject root = scene.Child(prefabs_, "Kart");
		scene.Child(root, "Chasis");
		scene.Child(root, "LeftTrail").transform.localPosition = new Vector3(-0.3f, 0f, -0.6f);
		scene.Child(root, "RightTrail").transform.localPosition = new Vector3(0.3f, 0f, -0.6f);
		scene.Child<NitroBooster>(root, "nitro").nitro_active_time_ = 2f;     // the boost of a good start
		return root;
	}

	// the line ahead of the player's car that shows how fast it may take the next corner
	GameObject trackGuidePrefab()
	{
		var scene = new SceneFile();
		return scene.Child<TrackGuide>(prefabs_, "TrackGuide").gameObject;
	}

	GameObject collectiblePrefab(CollectibleType type)
	{
		return collectible(new SceneFile(), prefabs_, type).gameObject;
	}

	// a pickup on the track, taken when a car drives through it: wide enough for a car on either lane of the
	// place where the game puts it
	public static Collectible collectible(SceneFile scene, GameObject parent, CollectibleType type)
	{
		Collectible pickup = scene.Child<Collectible>(parent, "Collectible" + type);
		pickup.collectible_type_ = type;
		BoxCollider volume = scene.Add<BoxCollider>(pickup.gameObject);
		volume.isTrigger = true;
		volume.size = new Vector3(3f, 2f, 3f);
		return pickup;
	}

	// what a crash of the crash mode does to the car
	CrashModeBailEffects crashEffectsPrefab()
	{
		var scene = new SceneFile();
		return scene.Child<CrashModeBailEffects>(prefabs_, "CrashModeBailEffects");
	}

	GameObject shieldPrefab()
	{
		var scene = new SceneFile();
		return scene.Child<ShieldBooster>(prefabs_, "Shield").gameObject;
	}

	// the kart's engine: a loop for each range of revs, on and off the gas, its pitch from half at idle to
	// full at the motor's top revs
	static VehicleEngineSoundContainer kartEngine()
	{
		return SceneFile.Asset(new VehicleEngineSoundContainer
		{
			name = "KartEngine",
			rpm_definition_ = new RPMDefinition
			{
				rpm_def_on_idle_ = engineLoop("OnIdle"), rpm_def_on_low_ = engineLoop("OnLow"),
				rpm_def_on_mid_ = engineLoop("OnMid"), rpm_def_on_high_ = engineLoop("OnHigh"),
				rpm_def_off_idle_ = engineLoop("OffIdle"), rpm_def_off_low_ = engineLoop("OffLow"),
				rpm_def_off_mid_ = engineLoop("OffMid"), rpm_def_off_high_ = engineLoop("OffHigh"),
			},
		});
	}

	static AudioClip blankClip(string name)
	{
		return AudioClip.Create(name, 0, 1, 44100, false, false);
	}

	static RPMDef engineLoop(string name)
	{
		AudioClip clip = Resources.Load<AudioClip>(KART_ENGINE_SOUND + name);
		return SceneFile.Asset(new RPMDef { name = name, audioClip_ = clip, pitch_at_min_ = 0.5f, pitch_reference_ = 16000f, volume_ = 1f });
	}

	// a vehicle of its own name, price and level, with the kart's parts
	static VehicleDescription vehicle(VehicleDescription kart, int id, string name, string category, int performance_index, int level_required, int price)
	{
		return SceneFile.Asset(new VehicleDescription
		{
			name = name,
			id_ = id,
			name_ = name,
			category_ = category,
			performanceindex_ = performance_index,
			levelreq_ = level_required,
			price_ = price,
			physic_desc_ = kart.physic_desc_,
			crash_params_ = kart.crash_params_,
			vehicle_attributes_ = kart.vehicle_attributes_,
			paramiter_ranges_ = kart.paramiter_ranges_,
			vehicle_renderables_ = kart.vehicle_renderables_,
			vehicle_effect_params_ = kart.vehicle_effect_params_,
			audio_desc_ = kart.audio_desc_,
		});
	}

	// the upgrade prices of a vehicle
	static VehicleUpgradeDescription upgrades(VehicleDescription vehicle, int base_price)
	{
		return SceneFile.Asset(new VehicleUpgradeDescription
		{
			name = vehicle.name + "Upgrades",
			id_ = vehicle.id_,
			base_price_ = base_price,
			tiers_ = new UpgradeTier[]
			{
				new UpgradeTier { price_factor_ = 1f, delivery_time_ = 0 },
				new UpgradeTier { price_factor_ = 1.5f, delivery_time_ = 60 },
				new UpgradeTier { price_factor_ = 2f, delivery_time_ = 300 },
				new UpgradeTier { price_factor_ = 3f, delivery_time_ = 900 },
				new UpgradeTier { is_premium_ = true, price_factor_ = 10f, delivery_time_ = 0 },
			},
		});
	}

	static void product(string name, string identifier, InAppProduct.ProductType type, int amount, int percent_reduced)
	{
		Resources.Add("InAppProducts/" + name, SceneFile.Asset(new InAppProduct { name = name, identifier_ = identifier, product_type_ = type, amount_ = amount, percent_reduced_ = percent_reduced }));
	}

	static Booster booster(string name, PowerUpTypes type, int price, int premium_price, int loads)
	{
		return SceneFile.Asset(new Booster
		{
			name = name,
			name_ = "BOOSTER_" + name.ToUpper() + "_NAME",
			desc_ = "BOOSTER_" + name.ToUpper() + "_DESC",
			icon_ = "BOOSTER_" + name.ToUpper(),
			type_ = type,
			price_ = price,
			premiumprice_ = premium_price,
			loads_per_purchase_ = loads,
		});
	}

	static Objective objective(int id, string stat, string description, int[] requirements, int[] rewards)
	{
		return SceneFile.Asset(new Objective { name = stat, id_ = id, statname_ = stat, description_ = description, requirements_ = requirements, rewards_ = rewards });
	}

	static AISetup aiSetup(int id, string user_name, VehicleDescription vehicle)
	{
		return new AISetup
		{
			profile_ = SceneFile.Asset(new AiProfile { name = user_name, id_ = id, user_name_ = user_name, skill_factor_ = 0.5f }),
			vehicle_ = vehicle,
		};
	}

	// a series of one group of events, open to the karts, and the friends' race that every series has
	EventSeries specialSeries(int id, string series_name, AiConfig ai_config, params EventConfig[] race_events)
	{
		return SceneFile.Asset(new EventSeries
		{
			name = series_name,
			id_ = id,
			series_name_ = series_name,
			pic_ = series_name,
			ai_config_ = ai_config,
			req_vehicle_ = new int[] { 0, 1, 2 },
			performanceindex_range_ = new int[] { 0, 1000 },
			event_groups_ = new EventGroupDescription[]
			{
				new EventGroupDescription { group_id_ = 0, events_ = race_events, ai_upgrades_ = new float[] { 0f, 0f, 0f, 0f } },
				new EventGroupDescription { group_id_ = 1, events_ = new EventConfig[] { raceEvent(30 + id, 130 + id, GameModeTypes.TIME_ATTACK_FRIENDS) }, ai_upgrades_ = new float[] { 0.1f, 0.1f, 0.1f, 0.1f } },
			},
		});
	}

	EventConfig raceEvent(int id, int lb_id, GameModeTypes mode)
	{
		return SceneFile.Asset(new EventConfig { name = "Event" + id, id_ = id, lb_id_ = lb_id, mode_ = mode, track_ = track_, cash_factor_ = 1f, xp_factor_ = 1f });
	}
}
