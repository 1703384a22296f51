/*
 * Scores a timed crash mode for the first vehicle in the scene. While the vehicle is detached,
 * distance traveled and full rotations on each axis pile up as accumulating points. When it is
 * attached again, those points are multiplied, banked into the total, and tracking restarts. The
 * clock only advances while the vehicle is attached. Pickups can add time, raise the multiplier or
 * add points. When the clock passes FullEventTime, the main player is finished and the total is
 * shown.
 */
using UnityEngine;

public class CrashMode : GameMode
{
	public BailEffectsBase crash_mode_effects_;

	#region VehicleTrack

	private SlotVehicle vehicle_;

	#endregion //VehicleTrack

	#region Track
	#endregion //Track

	#region Points
	private DriftModeUI crash_mode_ui_;
	private float total_points_;
	private float accumulating_points_;
	private float accumulating_points_multi_ = 1;
	/// <summary>
	/// Per-type breakdown indexed by CrashPointsType; it is sized by NUM_POINTS_TYPES, which must
	/// stay the last enum member.
	/// </summary>
	private float[] accumulating_points_by_type_ = new float[(int)CrashPointsType.NUM_POINTS_TYPES];
	private float[] total_points_by_type_ = new float[(int)CrashPointsType.NUM_POINTS_TYPES];
	public float pick_up_points_ = 1000;
	public float spin_points_ = 1000;
	public float distance_points = 10;

	public enum CrashPointsType
	{
		//	sum by distance traveled
		CRASH_DISTANCE_,

		//	pickup value
		PICKUP_,

		//	sum by rotation
		SPINS_,

		NUM_POINTS_TYPES
	};
	#endregion //Points

	#region Modifiers
	public float time_pickup_value_;
	#endregion //Modifiers

	#region Event
	private float current_time_;
	private float aditional_time_;
	private int roll_rolls_;
	private int pitch_rolls_;
	private int yaw_rolls_;
	/// <summary>
	/// Base event time plus whatever TIME_ pickups have added.
	/// </summary>
	public float FullEventTime { get { return event_timme_sec_ + aditional_time_; } }
	public float bumper_force_factor_ = 1.1f;
	public float event_timme_sec_ = 60;

	private Vector3 last_position_ = Vector3.zero;
	private Vector3 last_euler_ = Vector3.zero;
	private Vector3 total_euler_ = Vector3.zero;
	#endregion //Event

	#region GameMode Members
	public override void LoadMode()
	{
		base.LoadMode();
	}

	public override void SetupVehicles()
	{
		// Only the first vehicle in the manager is scored and tracked.
		vehicle_ = SingletonManager.GameScene.vehicle_mgr_.vehicles_[0];
		vehicle_.initBailEffects(crash_mode_effects_.gameObject);

		base.SetupVehicles();
	}
	#endregion //GameMode Members

	#region StateMachine
	public override void StartMode()
	{
		base.StartMode();
		crash_mode_ui_ = ui_.current_mode_ui_.GetComponent<DriftModeUI>();

		clearTotalPoints();
		clearCurrentAccumulatingPoints();

		current_time_ = 0;
		laps_ = -1;
		aditional_time_ = 0;
	}

	public override void UpdateMode()
	{
		if (!is_active_ || is_finished_)
			return;

		base.UpdateMode();

		if (vehicle_.current_state_ == CarState.ATTACHED)
		{
			// The space bar triggers a crash only while the vehicle is attached.
			if (Input.GetKeyDown(KeyCode.Space))
			{
				triggerGameModeCrash();
			}

			if (accumulating_points_ != 0)
			{
				// Banking happens on the first attached frame: for example, 1000 pickup points
				// plus 500 distance points at multiplier 2 add 3000 to the total, then the buffer
				// clears and the multiplier returns to 1.
				addTotalPoints(accumulating_points_, accumulating_points_multi_, ref accumulating_points_by_type_);
				clearCurrentAccumulatingPoints();
			}

			// Zero vectors mark that there is no previous sample, so the next detachment measures
			// fresh instead of counting the jump from here. total_euler_ is not cleared, so
			// partial rotation carries over to the next detachment.
			last_position_ = Vector3.zero;
			last_euler_ = Vector3.zero;
			roll_rolls_ = 0;
			pitch_rolls_ = 0;
			yaw_rolls_ = 0;

			// Time only runs while attached, so time spent detached does not count toward the
			// event limit.
			current_time_ += Time.deltaTime;
		}
		else if (vehicle_.current_state_ == CarState.DETACHED)
		{
			updateCrashTracking();
		}

		crash_mode_ui_.setCurrentPoints(
			(int)total_points_,
			(int)(accumulating_points_ * accumulating_points_multi_),
			(int)accumulating_points_multi_,
			1);
		crash_mode_ui_.countdown_.text = Utils.ConvertTimeString(FullEventTime - current_time_, Utils.TimeType.MIN_SEC);

		// OnPlayerFinished ignores players whose quadrant_ is not 0.
		if (current_time_ > FullEventTime)
		{
			OnPlayerFinished(SingletonManager.PlayerManager.getMainPlayer());
		}
	}

	protected override void OnPlayerFinished(Player finished_player)
	{
		if (finished_player.quadrant_ != 0)
			return;
		
		finished_player.FinishedRace(finished_player.BestLapTime);
		finish_time_ = Time.time;
		SetEndCam();
		ui_.ShowEndResult("Drift Test", "points" + (int)total_points_);
	}

	protected override void OnPlayerLapDone(Player player, bool new_best)
	{
		base.OnPlayerLapDone(player, new_best);
	}
	#endregion //StateMachine

	#region Pickups

	public override bool pickCollectible(Collectible collectible, SlotVehicle vehicle)
	{
		if (collectible.collectible_type_ == CollectibleType.MULTI_2X)
		{
			// Each MULTI_2X pickup adds one to the multiplier rather than doubling it.
			accumulating_points_multi_++;
			return true;
		}
		else if (collectible.collectible_type_ == CollectibleType.CRASH_COLLECTABLE_)
		{
			addAccumulatingPoints(pick_up_points_, CrashPointsType.PICKUP_);
			return true;
		}
		else if (collectible.collectible_type_ == CollectibleType.CRASH_BUMPER_)
		{
			// Pushes the vehicle along the bumper's up axis, scaled by bumper_force_factor_,
			// current speed and frame time. It returns false, unlike the other types handled here.
			vehicle.my_rigidbody_.AddForce(collectible.MyTransform.up * bumper_force_factor_ * vehicle.current_speed_ * Time.deltaTime);
			return false;
		}
		else if (collectible.collectible_type_ == CollectibleType.TIME_)
		{
			// Extends FullEventTime, so both the countdown and the finish check move back.
			aditional_time_ += time_pickup_value_;
			return true;
		}

		return base.pickCollectible(collectible, vehicle);
	}

	#endregion //Pickups

	#region CrashMode Methods
	private void triggerGameModeCrash()
	{
		vehicle_.DriftCrash();
	}

	private void updateCrashTracking()
	{
		Vector3 current_position = vehicle_.my_transform_.position;

		// The first sample after a reset only records the position.
		if (VectorUtils.isZero(last_position_))
		{
			last_position_ = current_position;
		}
		else
		{
			// Each unit moved earns distance_points; for example, 2.5 units at 10 gives 25.
			addAccumulatingPoints(distance_points * Vector3.Distance(current_position, last_position_), CrashPointsType.CRASH_DISTANCE_);
		}

		Vector3 current_euler = vehicle_.my_rigidbody_.rotation.eulerAngles;
		
		// Yaw is replaced by the unsigned angle between world right and the forward vector
		// flattened onto the horizontal plane.
		Vector3 projected_forward = vehicle_.my_transform_.forward;
		projected_forward.y = 0;
		current_euler.y = Vector3.Angle(Vector3.right, projected_forward);

		if (VectorUtils.isZero(last_euler_))
		{
			last_euler_ = current_euler;
		}
		else
		{
			// DeltaAngle wraps each difference into -180..180, so crossing 0/360 is not counted as
			// a near-full turn.
			total_euler_.x += Mathf.DeltaAngle(last_euler_.x, current_euler.x);
			total_euler_.y += Mathf.DeltaAngle(last_euler_.y, current_euler.y);
			total_euler_.z += Mathf.DeltaAngle(last_euler_.z, current_euler.z);
		}

		// Each axis that exceeds a full turn in either direction awards spin_points_ once and
		// restarts from 0, so any rotation past 360 is dropped.
		if (Mathf.Abs(total_euler_.y) > 360)
		{
			yaw_rolls_++;
			addAccumulatingPoints(spin_points_, CrashPointsType.SPINS_);
			total_euler_.y = 0;
		}
		if (Mathf.Abs(total_euler_.x) > 360)
		{
			pitch_rolls_++;
			addAccumulatingPoints(spin_points_, CrashPointsType.SPINS_);
			total_euler_.x = 0;
		}
		if (Mathf.Abs(total_euler_.z) > 360)
		{
			roll_rolls_++;
			addAccumulatingPoints(spin_points_, CrashPointsType.SPINS_);
			total_euler_.z = 0;
		}

		last_euler_ = current_euler;
		last_position_ = current_position;
	}

	private void addAccumulatingPoints(float points, CrashPointsType type)
	{
		accumulating_points_by_type_[(int)type] += points;
		accumulating_points_ += points;
	}
	private void addTotalPoints(float points, float points_multi, ref float[] points_by_type)
	{
		total_points_ += points * points_multi;
		// Each per-type amount is scaled by the same multiplier as the total.
		for (uint i = 0; i < (int)CrashPointsType.NUM_POINTS_TYPES; i++)
		{
			total_points_by_type_[i] += points_by_type[i] * points_multi;
		}
	}
	private void clearCurrentAccumulatingPoints()
	{
		accumulating_points_ = 0;
		// The array is reallocated only if it is missing or empty, then zeroed.
		if (accumulating_points_by_type_ == null || accumulating_points_by_type_.Length <= 0)
		{
			accumulating_points_by_type_ = new float[(int)CrashPointsType.NUM_POINTS_TYPES];
		}

		for (uint i = 0; i < (int)CrashPointsType.NUM_POINTS_TYPES; i++)
		{
			accumulating_points_by_type_[i] = 0;
		}
		accumulating_points_multi_ = 1;
	}
	private void clearTotalPoints()
	{
		total_points_ = 0;
		if (total_points_by_type_ == null || total_points_by_type_.Length <= 0)
		{
			total_points_by_type_ = new float[(int)CrashPointsType.NUM_POINTS_TYPES];
		}

		for (uint i = 0; i < (int)CrashPointsType.NUM_POINTS_TYPES; i++)
		{
			total_points_by_type_[i] = 0;
		}
	}
	#endregion //CrashMode Methods
}
