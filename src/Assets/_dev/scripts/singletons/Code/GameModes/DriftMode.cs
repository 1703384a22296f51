/*
 * Scores drifting for the first vehicle in the scene. MonitoredVehicle runs a per-frame state
 * machine that builds pending points while the vehicle tilts or slips. It banks them when the
 * drift ends with the car still attached, and discards them and the multiplier if the car
 * detaches. DriftMode drives that update and shows scaled points and multiplier time in the UI. It
 * places one multiplier pickup from a pooled buffer at start and after each lap, and optionally
 * fills a lap-by-corner grid of debug labels.
 */
using UnityEngine;

public struct MonitoredVehicle
{
	public enum MonitoredState
	{
		NONE,
		DRIFTING,
		COMPLETED,
		FAILED
	};

	public SlotVehicle vehicle_;
	public float total_point_;
	public float generating_points_;
	public MonitoredState current_state_;
	public float min_change_;
	public float current_multiplier_;
	public float current_multiplier_time_;
	public float[][] debug_points_;

	public void set(SlotVehicle vehicle)
	{
		min_change_ = 0.0001f;
		vehicle_ = vehicle;
		total_point_ = 0.0f;
		generating_points_ = 0.0f;
		current_state_ = MonitoredState.NONE;
		setMultiplier(1.0f);
	}
	public void setMultiplier(float amount)
	{
		current_multiplier_ = amount;
		// Every multiplier change refills its timer to DriftMode.multi_time_.
		current_multiplier_time_ = DriftMode.multi_time_;
	}
	public void updateVehicleScore()
	{
		// Drift strength is half the absolute tilt, or slip times 33 for trucks.
		float factor = Mathf.Abs(vehicle_.tilt_factor_) * 0.5f;
		if (vehicle_.physic_params_.vehicle_type == VehicleType.TRUCK)
		{
			factor = vehicle_.slip_factor_ * 33.0f;
		}

		switch (current_state_)
		{
			case MonitoredState.NONE:
				if (factor > min_change_)
				{
					current_state_ = MonitoredState.DRIFTING;
				}
				break;
			case MonitoredState.DRIFTING:
				// Pending points grow with the square of the factor; for example, factor 0.2,
				// speed 10, multiplier 2 and a 0.02 s frame add 0.016, shown as 16 after
				// point_scale_.
				generating_points_ += factor * factor * vehicle_.current_speed_ * current_multiplier_ * Time.deltaTime;
				// Falling below min_change_ ends the drift successfully, while detaching during a
				// drift fails it. COMPLETED and FAILED are acted on in the following update.
				if (factor < min_change_)
				{
					current_state_ = MonitoredState.COMPLETED;
				}
				else if (vehicle_.current_state_ != CarState.ATTACHED)
				{
					current_state_ = MonitoredState.FAILED;
				}
				break;
			case MonitoredState.FAILED:
				// Failure drops the pending points and returns the multiplier to 1.
				generating_points_ = 0.0f;
				setMultiplier(1.0f);
				current_state_ = MonitoredState.NONE;
				break;
			case MonitoredState.COMPLETED:
				addPoints(generating_points_);
				generating_points_ = 0.0f;
				current_state_ = MonitoredState.NONE;
				break;
		}

		// The multiplier only decays between drifts; for example, 3 drops to 2 after 2 s idle and
		// to 1 after 4 s.
		if (current_multiplier_ > 1 && generating_points_ == 0.0f)
		{
			current_multiplier_time_ -= Time.deltaTime;
			if(current_multiplier_time_ <= 0)
			{
				setMultiplier(current_multiplier_ - 1);
			}
		}
	}

	private void addPoints(float points_to_add)
	{
		total_point_ += points_to_add;

		// debug_points_ is only allocated when show_debug_ is on; cells are indexed by current lap
		// and upcoming corner.
		if (debug_points_ != null)
		{
			debug_points_[vehicle_.reg_vehicle_.current_lap_][vehicle_.reg_vehicle_.CurrentTrackSection().upcoming_corner_index_] += points_to_add;
		}
	}
};

public class DriftMode : GameMode
{
	/// <summary>
	/// Seconds a multiplier level lasts without drifting; it is static so the struct can read it.
	/// </summary>
	public static float multi_time_ = 2.0f;

	/// <summary>
	/// Stored points are small fractions and are multiplied by this for display and the end result.
	/// </summary>
	private float point_scale_ = 1000.0f;

	private DriftModeUI drift_ui_;
	/// <summary>
	/// A struct held in a field: calls through the field mutate it in place, whereas copying it to
	/// a local would update only the copy.
	/// </summary>
	private MonitoredVehicle monitored_vehicle_;

	#region Pickup functions
	public GameObject collectable_prefab_;
	/// <summary>
	/// Size of the pickup pool; it is set to 0 when the prefab is unusable, which disables
	/// placement.
	/// </summary>
	private int max_num_collectables_ = 10;
	private Collectible[] collectables_buffer_;
	/// <summary>
	/// Starts at -1 so the first activation uses slot 0.
	/// </summary>
	private int last_activated_collectable_ = -1;
	#endregion //Pickup functions

	#region Debug Functions
	public bool show_debug_ = false;
	private int width_;
	private int height_;
	private UILabel[][] debug_lbls_;
	#endregion //Debug Functions


	#region GameMode Members
	public override void LoadMode()
	{
		base.LoadMode();
		createCollectableBuffer();
	}
	#endregion //GameMode Members

	#region GameMode Overrides
	public override void StartMode()
	{
		base.StartMode();

		drift_ui_ = ui_.current_mode_ui_.GetComponent<DriftModeUI>();

		monitored_vehicle_.set(SingletonManager.GameScene.vehicle_mgr_.vehicles_[0]);

		if (show_debug_)
		{
			//	Initialize debug values and arrays
			width_ = laps_ + 2;
			// The grid is laps_+2 wide and corner sections+2 tall.
			height_ = SingletonManager.GameScene.track_.number_of_calculated_corner_sections_ + 2;
			UILabel base_lbl = drift_ui_.debugUI;

			monitored_vehicle_.debug_points_ = new float[width_][];
			for (int i = 0; i < width_; i++)
			{
				monitored_vehicle_.debug_points_[i] = new float[height_];
			}

			debug_lbls_ = new UILabel[width_][];
			for(int i = 0; i < width_; i++)
			{
				debug_lbls_[i] = new UILabel[height_];
			}
			Vector3 base_pos = base_lbl.cachedTransform.localPosition;
			for(int i = 0; i < width_; i++)
			{
				for (int j = 0; j < height_; j++)
				{
					debug_lbls_[i][j] = (GameObject.Instantiate(base_lbl.gameObject) as GameObject).GetComponent<UILabel>();
					debug_lbls_[i][j].transform.parent = base_lbl.transform.parent;
					// Labels are laid out in a column per lap and a row per corner, offset 10
					// units from the template label.
					Vector3 local_pos = new Vector3(i * (base_lbl.width) + 10, -( j * (base_lbl.cachedTransform.localScale.y) + 10), debug_lbls_[i][j].cachedTransform.position.z);
					debug_lbls_[i][j].cachedTransform.localPosition = base_pos + local_pos;
					debug_lbls_[i][j].cachedTransform.localScale = base_lbl.cachedTransform.localScale;
				}
			}
		}

		addMultiplierCollectable();
	}

	public override void UpdateMode()
	{
		if (!is_active_ || is_finished_)
			return;

		base.UpdateMode();

		monitored_vehicle_.updateVehicleScore();

		if (drift_ui_)
		{
			drift_ui_.setCurrentPoints(
				(int)(monitored_vehicle_.total_point_ * point_scale_),
				(int)(monitored_vehicle_.generating_points_ * point_scale_),
				(int)(monitored_vehicle_.current_multiplier_),
				Mathf.Clamp01(monitored_vehicle_.current_multiplier_time_ / multi_time_));
		}

		ui_.speedbar_.SetMarker(monitored_vehicle_.vehicle_.corner_controller_.AllowedCorneringSpeedFactor);

		if (show_debug_)
		{
			//	Update debug values
			for (int i = 0; i < width_; i++)
			{
				for (int j = 0; j < height_; j++)
				{
					// Cells with no points keep the template's text.
					if (monitored_vehicle_.debug_points_[i][j] > 0)
					{
						debug_lbls_[i][j].text = "" + (int)(monitored_vehicle_.debug_points_[i][j] * point_scale_);
					}
				}
			}
		}
	}

	protected override void OnPlayerFinished(Player finished_player)
	{
		if (finished_player.quadrant_ != 0)
			return;

		finished_player.FinishedRace(finished_player.BestLapTime);
		finish_time_ = Time.time;
		SetEndCam();
		ui_.ShowEndResult("Drift Test", "points" + (int)(monitored_vehicle_.total_point_ * point_scale_));
	}

	protected override void OnPlayerLapDone(Player player, bool new_best)
	{
		// Each completed lap places another multiplier pickup; the base lap handling is not
		// called.
		addMultiplierCollectable();
	}

	#endregion GameMode Overrides

	#region Picukp functions
	public override bool pickCollectible(Collectible collectible, SlotVehicle vehicle)
	{
		// Only the monitored vehicle gains a multiplier; other vehicles fall through to the base
		// handling.
		if(collectible.collectible_type_ == CollectibleType.MULTI_2X
			&& vehicle == monitored_vehicle_.vehicle_)
		{
			monitored_vehicle_.current_multiplier_++;
			monitored_vehicle_.current_multiplier_time_ = multi_time_;
			return true;
		}
		return base.pickCollectible(collectible, vehicle);
	}

	private void addMultiplierCollectable()
	{
		if (max_num_collectables_ <= 0)
			return;
		last_activated_collectable_++;
		// Round-robin over the pool: after the last slot it wraps to 0, reusing the oldest pickup.
		last_activated_collectable_ = last_activated_collectable_ >= max_num_collectables_ ? 0 : last_activated_collectable_;
		monitored_vehicle_.vehicle_.track_.ActivateRandomDrop(monitored_vehicle_.vehicle_, collectables_buffer_[last_activated_collectable_].MyGameObject);
	}

	private void createCollectableBuffer()
	{
		if (collectable_prefab_ == null)
		{
			max_num_collectables_ = 0;
			return;
		}

		Collectible pickup = collectable_prefab_.GetComponent<Collectible>();
		// A prefab without a Collectible component disables the pool instead of being
		// instantiated.
		if (pickup == null)
		{
			Debug.LogWarning(collectable_prefab_.name + " prefab does not contain a Collectible component");
			max_num_collectables_ = 0;
		}

		if (max_num_collectables_ <= 0)
			return;

		collectables_buffer_ = new Collectible[max_num_collectables_];
		for (int i = 0; i < max_num_collectables_; i++)
		{
			collectables_buffer_[i] = (GameObject.Instantiate(collectable_prefab_) as GameObject).GetComponent<Collectible>();
		}
	}
	#endregion //Pickup functions
}
