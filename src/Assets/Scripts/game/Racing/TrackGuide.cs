/*
 * Maintains a ring buffer of guide samples ahead of the player's vehicle. The samples are spaced
 * min_line_distance_ apart along lane control points and cover roughly guide_distance_ of track.
 * Each frame Update frees samples the vehicle has passed and slides the first remaining one
 * forward. It then refills the ring from the track's indexed lane positions. Finally it colors
 * samples by comparing the vehicle's speed with what each corner's angle allows. A lap change
 * schedules a full rebuild that waits for a short delay and an attached vehicle; AI and ghost
 * vehicles disable the component.
 */
using UnityEngine;

public class TrackGuideBufferItem
{
	/// <summary>
	/// Marks a filled slot; an unfilled slot ends both the freeing loop and the filling loop.
	/// </summary>
	public bool valid_section_;

	/// <summary>
	/// Once set, samples with a zero angle factor are not recolored.
	/// </summary>
	public bool last_color_eval_checked_;

	public Vector3 position_ = Vector3.zero;

	/// <summary>
	/// Keeps the sampled position, so freeBuffer can interpolate from it each frame instead of from
	/// an already moved position.
	/// </summary>
	public Vector3 original_position_ = Vector3.zero;

	public Vector3 up_ = Vector3.up;

	public float item_angle_factor_;

	public Color last_color_eval_ = Color.red;

	public float distance_in_race_;

	public TrackGuideBufferItem()
	{
	}

	public void clearBufferItem()
	{
		this.distance_in_race_ = 0f;
		this.valid_section_ = false;
		this.last_color_eval_checked_ = false;
	}
}

public class TrackGuide : MonoBehaviour
{
	public bool debug_color_;

	private Track track_;

	public SlotVehicle attached_Vehicle_;

	public ObjectMarker warning_marker_;

	public bool rebuild_buffer_;

	public Gradient collor_range_ = new Gradient();

	public float guide_distance_ = 10f;

	public float guide_up_offset_ = 0.1f;

	public float guide_width_ = 0.2f;

	public float guide_lod_ = 0.33f;

	public float min_line_distance_ = 0.33f;

	public bool render_ = true;

	private float current_buffer_distance_;

	private int buffer_end_index_;

	public int buffer_start_index_;

	private IndexedLanePosition new_buffer_start_position_;

	private IndexedLanePosition new_buffer_next_position_;

	public TrackGuideBufferItem[] new_line_buffer_;

	public int new_buffer_length_;

	public float placeholder_speed_factor_ = 0.2f;

	private int cached_lap_;

	private float lane_build_timer_;

	public TrackGuide()
	{
	}

	private void Start()
	{
		// The ring size is guide_distance_ divided by sample spacing, truncated; the defaults of
		// 10 and 0.33 give 30 slots.
		this.new_buffer_length_ = (int)(this.guide_distance_ / this.min_line_distance_);
		this.new_line_buffer_ = new TrackGuideBufferItem[this.new_buffer_length_];
		for (int i = 0; i < this.new_buffer_length_; i++)
		{
			this.new_line_buffer_[i] = new TrackGuideBufferItem();
		}
		// The vehicle is looked up among the children of this object's parent.
		this.attached_Vehicle_ = base.transform.parent.GetComponentInChildren<SlotVehicle>();
		if (this.attached_Vehicle_)
		{
			this.track_ = this.attached_Vehicle_.getTrack();
		}
		this.warning_marker_ = SingletonManager.GameScene.ingame_ui_.obj_marker_;
	}

	private void Update()
	{
		if (this.attached_Vehicle_ && (this.attached_Vehicle_.isAIControlled || this.attached_Vehicle_.isGhostControlled))
		{
			base.enabled = false;
			return;
		}
		if (!this.attached_Vehicle_.getRegisteredSlotVehicle())
		{
			return;
		}
		// Freeing runs first so slots released this frame can be refilled at once; coloring comes
		// last so it sees the final samples.
		this.freeBuffer();
		this.fillBuffer();
		this.updateBufferColor();
	}

	private void freeBuffer()
	{
		if (this.new_buffer_start_position_ == null)
		{
			return;
		}
		int current_lap_ = this.attached_Vehicle_.reg_vehicle_.current_lap_;
		if (current_lap_ != this.cached_lap_)
		{
			this.rebuild_buffer_ = true;
		}
		this.cached_lap_ = current_lap_;
		float current_race_distance_ = this.attached_Vehicle_.getRegisteredSlotVehicle().current_race_distance_;
		for (int i = 0; i < this.new_buffer_length_; i++)
		{
			// Stops at the first unfilled slot, and the loop bound limits the work to one pass
			// over the ring.
			if (!this.new_line_buffer_[this.buffer_start_index_].valid_section_)
			{
				break;
			}
			int startBufferIndexNext = this.getStartBufferIndexNext();
			// Half the race distance is passed so the pass test can cope with samples around the
			// lap start line.
			if (this.isFurtherThanSample(current_race_distance_, this.track_.total_race_distance_ * 0.5f, this.buffer_start_index_, startBufferIndexNext))
			{
				this.new_line_buffer_[this.buffer_start_index_].clearBufferItem();
				this.addStartBufferIndex();
				this.current_buffer_distance_ -= this.min_line_distance_;
			}
			else
			{
				// The first remaining sample slides toward the next one by the vehicle's progress
				// between their race distances. For example, samples at 5.0 and 5.33 with the
				// vehicle at 5.1 give t ≈ 0.3.
				float t = (current_race_distance_ - this.new_line_buffer_[this.buffer_start_index_].distance_in_race_) / (this.new_line_buffer_[startBufferIndexNext].distance_in_race_ - this.new_line_buffer_[this.buffer_start_index_].distance_in_race_);
				this.new_line_buffer_[this.buffer_start_index_].position_ = Vector3.Lerp(this.new_line_buffer_[this.buffer_start_index_].original_position_, this.new_line_buffer_[startBufferIndexNext].position_, t);
				break;
			}
		}
	}

	/// <summary>
	/// True when the vehicle's race distance is past both samples. If s_1 lies more than one
	/// spacing ahead while the vehicle is within the first spacing of the lap, s_1 counts as last
	/// lap, so only s_2 must be behind. For example, current 0.1, spacing 0.33, s_1 at 99.8 and s_2
	/// at 0.05 returns true. A s_2 within the first spacing also requires the vehicle to be in the
	/// first half of the race distance.
	/// </summary>
	private bool isFurtherThanSample(float current, float half_total_distance_, int s_1, int s_2)
	{
		return (this.new_line_buffer_[s_2].distance_in_race_ >= this.min_line_distance_ || current <= half_total_distance_) && ((this.new_line_buffer_[s_1].distance_in_race_ <= current + this.min_line_distance_ || current >= this.min_line_distance_) ? (current > this.new_line_buffer_[s_1].distance_in_race_ && current > this.new_line_buffer_[s_2].distance_in_race_) : (current < this.new_line_buffer_[s_1].distance_in_race_ && current > this.new_line_buffer_[s_2].distance_in_race_));
	}

	private void fillBuffer()
	{
		float leftover_distance = 0f;
		int items_added = 0;
		// On the first fill, start and next come from the vehicle's lane items 1 and 2, and the
		// first loop pass uses them without advancing.
		bool first_fill = this.new_buffer_start_position_ == null;
		if (first_fill)
		{
			IndexedLanePosition[] current_lane_items_ = this.attached_Vehicle_.getRegisteredSlotVehicle().current_lane_items_;
			this.new_buffer_start_position_ = new IndexedLanePosition();
			this.new_buffer_next_position_ = new IndexedLanePosition();
			this.new_buffer_start_position_.fillTrackSectionInfo(current_lane_items_[1]);
			this.new_buffer_next_position_.fillTrackSectionInfo(current_lane_items_[2]);
		}
		else if (this.rebuild_buffer_)
		{
			this.lane_build_timer_ += Time.deltaTime;
			// A rebuild waits more than 0.33 s and for an attached vehicle, then reseeds from the
			// lane items and clears the whole ring.
			if (this.lane_build_timer_ > 0.33f && this.attached_Vehicle_.current_state_ == CarState.ATTACHED)
			{
				IndexedLanePosition[] current_lane_items_ = this.attached_Vehicle_.getRegisteredSlotVehicle().current_lane_items_;
				this.new_buffer_start_position_.fillTrackSectionInfo(current_lane_items_[1]);
				this.new_buffer_next_position_.fillTrackSectionInfo(current_lane_items_[2]);
				this.setBufferDirty();
				this.rebuild_buffer_ = false;
				this.lane_build_timer_ = 0f;
			}
		}
		for (int i = 0; i < this.new_buffer_length_; i++)
		{
			// Filling stops once the covered distance exceeds guide_distance_ or the end slot
			// still holds a valid sample, meaning the ring is full.
			if (this.current_buffer_distance_ > this.guide_distance_ || this.new_line_buffer_[this.buffer_end_index_].valid_section_)
			{
				break;
			}
			if (!first_fill)
			{
				this.new_buffer_start_position_.fillTrackSectionInfo(this.new_buffer_next_position_);
				this.track_.getNextIndexedLanePosition(this.new_buffer_start_position_, this.new_buffer_next_position_);
			}
			else
			{
				first_fill = false;
			}
			float segment_length = Vector3.Distance(this.new_buffer_start_position_.getControlPointPosition(), this.new_buffer_next_position_.getControlPointPosition());
			// Leftover distance from the previous segment carries over, so spacing stays even
			// across control-point boundaries.
			float previous_leftover = leftover_distance;
			leftover_distance += segment_length;
			int samples_in_segment = 0;
			while (leftover_distance > this.min_line_distance_)
			{
				// Example with spacing 0.33: a carried 0.2 plus a 0.5 segment gives 0.7. The first
				// sample lands 0.13 in (t 0.26), the second at 0.46 (t 0.92), and 0.04 remains for
				// the next segment.
				float distance_along_segment = this.min_line_distance_ - previous_leftover + this.min_line_distance_ * samples_in_segment;
				float t = distance_along_segment / segment_length;
				leftover_distance -= this.min_line_distance_;
				samples_in_segment++;
				this.new_line_buffer_[this.buffer_end_index_].valid_section_ = true;
				this.new_line_buffer_[this.buffer_end_index_].up_ = Vector3.Lerp(this.new_buffer_start_position_.control_point_.getUp(), this.new_buffer_next_position_.control_point_.getUp(), t);
				this.new_line_buffer_[this.buffer_end_index_].position_ = Vector3.Lerp(this.new_buffer_start_position_.getControlPointPosition(), this.new_buffer_next_position_.getControlPointPosition(), t) + this.new_line_buffer_[this.buffer_end_index_].up_ * this.guide_up_offset_;
				this.new_line_buffer_[this.buffer_end_index_].original_position_ = this.new_line_buffer_[this.buffer_end_index_].position_;
				this.new_line_buffer_[this.buffer_end_index_].item_angle_factor_ = this.new_buffer_start_position_.getControlPoint().angular_movement_factor_;
				float start_distance = this.new_buffer_start_position_.getDistanceInRace();
				float next_distance = this.new_buffer_next_position_.getDistanceInRace();
				// A smaller next distance means the segment crosses the lap start, so
				// interpolation starts from 0 to stay in the new lap's range.
				if (next_distance < start_distance)
				{
					start_distance = 0f;
				}
				this.new_line_buffer_[this.buffer_end_index_].distance_in_race_ = Mathf.Lerp(start_distance, next_distance, t);
				this.addNextBufferIndex();
				items_added++;
				this.current_buffer_distance_ += this.min_line_distance_;
				// Stops after a full ring's worth of writes or when the next slot is still
				// occupied.
				if (items_added > this.new_buffer_length_ - 1 || this.new_line_buffer_[this.buffer_end_index_].valid_section_)
				{
					break;
				}
			}
		}
	}

	private void setBufferDirty()
	{
		for (int i = 0; i < this.new_buffer_length_; i++)
		{
			this.new_line_buffer_[i].clearBufferItem();
		}
		this.current_buffer_distance_ = 0f;
		this.buffer_end_index_ = 0;
		this.buffer_start_index_ = 0;
	}

	private void updateBufferColor()
	{
		if (this.new_buffer_start_position_ == null)
		{
			return;
		}
		float speed_factor_ = this.attached_Vehicle_.speed_factor_;
		for (int i = 0; i < this.new_buffer_length_; i++)
		{
			// Walks the ring from the start index, wrapping once past the array end.
			int buffer_index = this.buffer_start_index_ + i;
			if (buffer_index >= this.new_buffer_length_)
			{
				buffer_index -= this.new_buffer_length_;
			}
			if (this.new_line_buffer_[buffer_index].valid_section_ && (this.new_line_buffer_[buffer_index].item_angle_factor_ != 0f || !this.new_line_buffer_[buffer_index].last_color_eval_checked_))
			{
				float t = 0f;
				// The sample's angle factor is scaled by handling, normalized by the track's
				// largest delta angle, clamped to 0..1 and mapped to an allowed speed factor. The
				// 0.0001 floor keeps the divisions below finite.
				float corner_speed_factor = Mathf.Max(0.0001f, this.attached_Vehicle_.vehicle_params_.evaluateSpeedAngle(Mathf.Clamp01(this.new_line_buffer_[buffer_index].item_angle_factor_ * this.attached_Vehicle_.vehicle_params_.getHandlingFactor() / this.track_.max_element_delta_angle_)));
				// While go_factor_ is below 1, only samples sharper than 0.1 get a placeholder
				// speed ratio; all others evaluate the gradient at 0.
				if (this.attached_Vehicle_.go_factor_ < 1f)
				{
					if (this.new_line_buffer_[buffer_index].item_angle_factor_ > 0.1f)
					{
						t = ((corner_speed_factor <= SlotVehicle.upper_guide_cap_) ? (this.placeholder_speed_factor_ / corner_speed_factor) : 0f);
					}
				}
				else
				{
					// Expected speed gain grows with how far ahead the sample is, i spacings from
					// the start.
					float speed_gain = Mathf.Max(0f, this.attached_Vehicle_.acceleration_ * Time.deltaTime * (i * this.min_line_distance_));
					// t is the projected speed over the allowed corner speed, for example 0.3
					// against 0.6 gives 0.5. Corners whose allowed factor exceeds the cap evaluate
					// at 0.
					t = ((corner_speed_factor <= SlotVehicle.upper_guide_cap_) ? ((speed_factor_ + speed_gain) / corner_speed_factor) : 0f);
				}
				this.new_line_buffer_[buffer_index].last_color_eval_ = ((!this.debug_color_) ? this.collor_range_.Evaluate(t) : Color.red);
				this.new_line_buffer_[buffer_index].last_color_eval_checked_ = true;
			}
		}
	}

	private void addStartBufferIndex()
	{
		// Start and end indices both wrap to 0 at the array length, which keeps them inside the
		// ring.
		this.buffer_start_index_++;
		if (this.buffer_start_index_ >= this.new_line_buffer_.Length)
		{
			this.buffer_start_index_ = 0;
		}
	}

	private int getStartBufferIndexNext()
	{
		return (this.buffer_start_index_ + 1 < this.new_line_buffer_.Length) ? (this.buffer_start_index_ + 1) : 0;
	}

	private void addNextBufferIndex()
	{
		this.buffer_end_index_++;
		if (this.buffer_end_index_ >= this.new_line_buffer_.Length)
		{
			this.buffer_end_index_ = 0;
		}
	}

	private int getNextBufferIndex()
	{
		return (this.buffer_end_index_ + 1 < this.new_line_buffer_.Length) ? (this.buffer_end_index_ + 1) : 0;
	}
}
