/*
 * Records a slot car's run as an array of GhostSample values and replays it on a vehicle.
 * setVehicle must run first: it wraps the vehicle in a GhostSampler and, if no buffer exists yet,
 * sizes one from track length, lap count and step. Update then acts on the state set through
 * setState. In RECORD, GhostSampler takes a sample each time the car has moved another step along
 * the track. In PLAY, the code finds the samples around the elapsed time, blends them and hands
 * the result to GhostSampler, which positions the car and stages crashes. The buffer can be saved
 * to and loaded from a binary stream.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;



public class SlotVehicleGhost : MonoBehaviour
{
    public enum RecorderState
    {
        IDLE = 0,
        RECORD,
        PLAY,
        PAUSE
    }

    public RecorderState ghost_state_;
    /// <summary>
    /// Used as a distance step between samples, not as a time; the inspector range keeps it above
    /// zero for the division in setVehicle.
    /// </summary>
    [Range(0.001f, float.PositiveInfinity)]
    public float sample_rate_ = 4f;
    public GhostSample[] fixed_sample_buffer_;
    /// <summary>
    /// Index of the current sample; setState resets it to 0 for any state other than PAUSE.
    /// </summary>
    public int buffer_itt_;
    /// <summary>
    /// Approximate buffer memory in kilobytes: 24 bytes per sample times the count, divided by
    /// 1024.
    /// </summary>
    public float buffer_size_;
    /// <summary>
    /// Sample count stored as a float; while it is zero or less, setVehicle allocates a new buffer.
    /// </summary>
    public float buffer_count_;
    public float elapsed_time_;
    /// <summary>
    /// Track distance credited by the last recording step; it advances in whole steps, not to the
    /// car's actual distance.
    /// </summary>
    public float last_sampled_;
    public GhostSampler attached_vehicle_;
    /// <summary>
    /// Four-sample window around buffer_itt_ used for blending during playback.
    /// </summary>
    public GhostSample[] playback_interpolation_sample_ = new GhostSample[4];
    public GhostSample interpolated_playback_sample_ = default(GhostSample);

    [Range(1f, 100f)]
    public float lap_count = 1f;
    void Start(){}

    public void setVehicle(SlotVehicle vehicle)
    {
        if (vehicle == null || vehicle.getTrack() == null)
            return;
        // A new sampler is created on every call, so crash state held by the previous one is
        // dropped.
        attached_vehicle_ = new GhostSampler(vehicle);
        if (attached_vehicle_.vehicle_.getTrack() == null)
        {
            Debug.LogError(" nees the track to calculate buffer size!");
            return;
        }
        Track track = attached_vehicle_.vehicle_.getTrack();
        // DeserializeRecording and SetGhostSamples set buffer_count_, so a buffer they supplied is
        // kept instead of being replaced by an empty one.
        if (buffer_count_ <= 0)
        {
            // Example: a 1000-unit race, 1 lap and step 4 give 250 samples; the array gets 252
            // entries, about 5.9 KB at 24 bytes each.
            int samples_count = (int)Mathf.Floor(track.total_race_distance_ * lap_count / sample_rate_);
            fixed_sample_buffer_ = new GhostSample[samples_count+2];
            buffer_count_ = fixed_sample_buffer_.Length;
            for (uint i = 0; i < fixed_sample_buffer_.Length; i++)
            {
                fixed_sample_buffer_[i] = new GhostSample();
            }
            buffer_size_ = (float)System.Runtime.InteropServices.Marshal.SizeOf(typeof(GhostSample)) * (float)fixed_sample_buffer_.Length / 1024f;
        }
    }
    void Update()
    {

        if (attached_vehicle_ == null ||
            attached_vehicle_.vehicle_ == null ||
            attached_vehicle_.vehicle_.getRegisteredSlotVehicle() == null)
            return;
        // Running past the buffer end drops to IDLE, which also rewinds the index to 0 through
        // setState.
        if (buffer_itt_ >= fixed_sample_buffer_.Length)
            setState(RecorderState.IDLE);
        // PAUSE has no case here, so time and index stay where they are.
        switch ( ghost_state_)
        {
            case RecorderState.IDLE:
                break;
            case RecorderState.RECORD:
                {
                    Record();
                    break;
                }
            case RecorderState.PLAY:
                {
                    play();
                    break;
                }


        }
    }

    private void play()
    {
        int next_itt = buffer_itt_;
        // Advances buffer_itt_ until the following sample's time is no longer before
        // elapsed_time_. This leaves buffer_itt_ on the sample just before the current time.
        while (nextSample(ref next_itt) && fixed_sample_buffer_[next_itt].sample_time_ < elapsed_time_)
        { 
            buffer_itt_++;
        }
        next_itt = buffer_itt_;
        // With no sample after the current one, playback ends and the state drops to IDLE.
        if (!nextSample(ref next_itt) )
        {
            setState(RecorderState.IDLE);
            return;
        }

         // Blend factor between the two surrounding samples: times 2.0 and 2.5 at elapsed 2.2 give
         // 0.4. The 0.0001 floor avoids dividing by zero when both samples share a time.
         float t_sample_factor = (elapsed_time_ - fixed_sample_buffer_[buffer_itt_].sample_time_) / Mathf.Max(0.0001f, fixed_sample_buffer_[next_itt].sample_time_ - fixed_sample_buffer_[buffer_itt_].sample_time_);
         SetPlaybackBuffer(ref playback_interpolation_sample_, buffer_itt_);
        interpolated_playback_sample_.Interploate(t_sample_factor, ref playback_interpolation_sample_);
        // In some crash cases setSample subtracts the frame time from elapsed_time_, so the
        // increment below cancels out and playback stands still for that frame.
        attached_vehicle_.setSample(buffer_itt_,ref interpolated_playback_sample_, ref elapsed_time_, t_sample_factor, ref playback_interpolation_sample_); 
        elapsed_time_ += Time.deltaTime;

    }

    private void Record()
    {
        // The first frame always records a sample; after that SampleNeeded decides by distance
        // travelled.
        if (elapsed_time_ == 0 || attached_vehicle_.SampleNeeded(ref last_sampled_, sample_rate_, elapsed_time_))
        {
            attached_vehicle_.getSample(ref fixed_sample_buffer_[buffer_itt_], elapsed_time_);
            // When the write fills the last slot, recording stops and the state resets to IDLE.
            if (!nextSample(ref buffer_itt_))
            {
                setState(RecorderState.IDLE);
                return;
            }
        }
        elapsed_time_ += Time.deltaTime;

        
    }

    private bool nextSample(ref int buffer_it)
    {
        // The index is incremented even when the result is false, so callers see it one past the
        // end.
        buffer_it++;
        return buffer_it < fixed_sample_buffer_.Length;
    }

    public void setState(RecorderState set_state)
    {
        ghost_state_ = set_state;
        // PAUSE keeps time, index and sampled distance; every other state, including PLAY after a
        // pause, restarts from the first sample.
        if (set_state == RecorderState.PAUSE)
            return;
        elapsed_time_ = 0.0f;
        buffer_itt_ = 0;
        last_sampled_ = 0f;
    }

    private void SetPlaybackBuffer(ref GhostSample[] playback_buffer, int current_itt)
    {
        // Clamping repeats the end samples at the edges: index 0 gives samples 0, 0, 1, 2.
        // Interploate and setSample read only slots 1 and 2.
        playback_buffer[0] = fixed_sample_buffer_[Mathf.Clamp(current_itt -1, 0,fixed_sample_buffer_.Length-1)];
        playback_buffer[1] = fixed_sample_buffer_[Mathf.Clamp(current_itt,0,fixed_sample_buffer_.Length-1)];
        playback_buffer[2] = fixed_sample_buffer_[Mathf.Clamp(current_itt + 1,0,fixed_sample_buffer_.Length - 1)];
        playback_buffer[3] = fixed_sample_buffer_[Mathf.Clamp(current_itt + 2, 0, fixed_sample_buffer_.Length - 1)];
    }
    #region FILE INTERFACE
        /// <summary>
        /// The BinaryWriter is flushed but not disposed, so the caller's stream stays open.
        /// </summary>
        public bool SerializeRecording(ref Stream stream)
    {
        BinaryWriter writer = new BinaryWriter(stream);
        SerializeRecording(ref writer);
        writer.Flush();
        return true;
    }

    /// <summary>
    /// Format: an Int32 count, then for each sample five little-endian floats and an Int32, 24
    /// bytes each; 252 samples take 4 + 6048 = 6052 bytes.
    /// </summary>
    public bool SerializeRecording(ref BinaryWriter writer)
    {
        writer.Write(fixed_sample_buffer_.Length);
        for (int i = 0; i < fixed_sample_buffer_.Length; i++)
        {
            fixed_sample_buffer_[i].Write(writer);
        }
        return true;
    }

    public bool DeserializeRecording(ref Stream stream)
    {
        BinaryReader reader = new BinaryReader(stream);
        return DeserializeRecording(ref reader);
    }

    public bool DeserializeRecording(ref BinaryReader reader)
    {
        // A negative count rejects the data. A truncated stream makes BinaryReader throw, and the
        // buffer is replaced only after every sample has been read.
        int buffer_size = reader.ReadInt32() ;
        if (buffer_size < 0)
            return false;
        List<GhostSample> samples = new List<GhostSample>();
        for (int i = 0; i < buffer_size; i++)
        {
            GhostSample sample = new GhostSample();
            sample.Read(reader);
            samples.Add(sample);
        }
        // A count of zero leaves an empty buffer with buffer_count_ 0, so a later setVehicle
        // allocates a fresh one.
        fixed_sample_buffer_ = samples.ToArray();
        buffer_count_ = fixed_sample_buffer_.Length;
        buffer_size_ = (float)System.Runtime.InteropServices.Marshal.SizeOf(typeof(GhostSample)) * (float)fixed_sample_buffer_.Length / 1024f;

        return true;
    }



    public bool SetGhostSamples(GhostSample[] samples)
    {
        if (samples == null || samples.Length <= 0)
            return false;
        // The caller's array is stored directly, not copied, so later changes to it affect
        // playback.
        fixed_sample_buffer_ = samples;
        buffer_count_ = fixed_sample_buffer_.Length;
        buffer_size_ = (float)System.Runtime.InteropServices.Marshal.SizeOf(typeof(GhostSample)) * (float)fixed_sample_buffer_.Length / 1024f;
        return true;
    }
    #endregion


}
/// <summary>
/// One recorded moment; the field order matches Read and Write, which define the binary layout.
/// </summary>
[System.Serializable]
public struct GhostSample
{
    public float sample_time_;
    public float track_distance_;
    public float time_on_track_;
    public float hinge_angle_;
    public float speed_;
    public int lane_id_;

    /// <summary>
    /// Blends slot 1 toward slot 2 of the window by t_factor; the lane is a whole number, so it is
    /// taken from slot 1 without blending.
    /// </summary>
    public void Interploate(float t_factor, ref GhostSample[] buffer_sample_)
    {
        sample_time_ = Mathf.Lerp(buffer_sample_[1].sample_time_, buffer_sample_[2].sample_time_, t_factor);
        time_on_track_ = Mathf.Lerp(buffer_sample_[1].time_on_track_, buffer_sample_[2].time_on_track_, t_factor);
        track_distance_ = Mathf.Lerp(buffer_sample_[1].track_distance_, buffer_sample_[2].track_distance_, t_factor);
        hinge_angle_ = Mathf.Lerp(buffer_sample_[1].hinge_angle_, buffer_sample_[2].hinge_angle_, t_factor);
        speed_ = Mathf.Lerp(buffer_sample_[1].speed_, buffer_sample_[2].speed_, t_factor);
        lane_id_ = buffer_sample_[1].lane_id_;
    }

    public void Read(BinaryReader reader)
    {
        sample_time_ = reader.ReadSingle();
        track_distance_ = reader.ReadSingle();
        time_on_track_ = reader.ReadSingle();
        hinge_angle_ = reader.ReadSingle();
        speed_ = reader.ReadSingle();
        lane_id_ = reader.ReadInt32();
    }

    public void Write(BinaryWriter writer)
    {
        writer.Write(sample_time_);
        writer.Write(track_distance_);
        writer.Write(time_on_track_);
        writer.Write(hinge_angle_);
        writer.Write(speed_);
        writer.Write(lane_id_);
    }
}

[System.Serializable]
public  class GhostSampler
{
    /// <summary>
    /// Track time of the previously applied sample; a drop below it during playback is treated as a
    /// crash. Starting at -1 keeps the first sample from looking like a drop.
    /// </summary>
    float last_track_time_ = -1f;
    public SlotVehicle vehicle_;
    float last_hinge_angle_sample;
    bool recording_triggered_crash_;
    /// <summary>
    /// Buffer index of the sample that last triggered a crash, or -1, so one sample cannot trigger
    /// twice.
    /// </summary>
    int last_crash_sample_triggered_;
    public GhostSampler(SlotVehicle vehicle)
    {
        vehicle_ = vehicle;
    }
    public bool SampleNeeded(ref float last_sampled_, float sample_rate, float elapsed_time_)
    {
        float current_distance = vehicle_.getRegisteredSlotVehicle().current_race_distance_;
        // Example with step 4: from 0, a car at 10 records at once (last becomes 4), again on the
        // next frame (8), then waits until its distance exceeds 12.
        if (Mathf.Abs(current_distance - last_sampled_) > sample_rate)
        {
            last_sampled_ += sample_rate;
            return true;
        }
        return false;
    }
    public void getSample(ref GhostSample sample, float elapsed_time)
    {
        sample.sample_time_ = elapsed_time;
        sample.track_distance_ = vehicle_.getRegisteredSlotVehicle().current_race_distance_;
        sample.time_on_track_ = vehicle_.getTimeOnTrack();
        sample.speed_ = vehicle_.getCurrentSpeed();
        // The lane is read from lane item 3 of the registered vehicle; setSample writes the same
        // item during playback.
        sample.lane_id_ = vehicle_.getRegisteredSlotVehicle().current_lane_items_[3].current_lane_index_;

        // Without a hinge joint, the stored last_hinge_angle_sample is used instead.
        if (vehicle_.hingeJoint)
        {
            sample.hinge_angle_ = vehicle_.hingeJoint.angle;
        }
        else
        {
            sample.hinge_angle_ = last_hinge_angle_sample;
        }
    }

    public void setSample(int buffer_itt, ref GhostSample sample, ref float elapsed_time, float sample_factor, ref GhostSample[] sample_buffer)
    {
        // The crash branch runs when the recorded track time falls back on a sample that has not
        // already triggered, after playback started, or whenever the car is already detached.
        if ((last_crash_sample_triggered_ != buffer_itt && 
            elapsed_time != 0f && 
            sample.time_on_track_ < last_track_time_) || 
            vehicle_.current_state_ == CarState.DETACHED)
        {
            // For an attached car, DriftCrash is called with crashes enabled, and the car gets the
            // recorded speed along the guided body's forward direction. The index is stored so
            // this sample cannot crash it again.
            if (vehicle_.current_state_ == CarState.ATTACHED)
            {
                vehicle_.vehicle_params_.crash_enabled_ = true;
                StaticDbg.__LOG(" Ghost Crash");
                recording_triggered_crash_ = true;
                vehicle_.DriftCrash();
                vehicle_.rigidbody.velocity = vehicle_.guided_rigid_body_transform_.forward * sample.speed_;
                last_crash_sample_triggered_ = buffer_itt;
            }
            else
            {
                // Once the detached car's crash time reaches 0.5 s it respawns, and the track time
                // baseline resets to 0.
                if ( vehicle_.getBailEffects().crash_time_ >= 0.5f && vehicle_.current_state_ == CarState.DETACHED)
                {
                    vehicle_.RespawnVehicle();
                    last_track_time_ = 0;
                    return;
                }
            }

            // When the recording did not cause the detachment, playback is held still by taking
            // back this frame's time.
            if (recording_triggered_crash_ == false)
            {
                elapsed_time -= Time.deltaTime;
                StaticDbg.__LOG(" recording_triggered_crash_ == false ");
            }
            last_track_time_ = sample.time_on_track_;
            return;
        }
        else
        {
            // Moving on to a new sample clears the stored crash index.
            if (last_crash_sample_triggered_ != buffer_itt)
            {
                last_crash_sample_triggered_ = -1;
            }
        }
        // Normal playback: crashes are disabled so the ghost follows the slot.
        vehicle_.vehicle_params_.crash_enabled_ = false;
        recording_triggered_crash_ = false;
        last_track_time_ = sample.time_on_track_;
        if ( elapsed_time == 0 )
        {
            setFirstFrameInfo(ref sample);
        }
        int same_line_ = sample.lane_id_;
        // A lane number beyond the current section's lanes is stepped down by 2 and floored at 0:
        // lane 3 on a two-lane section becomes 1, lane 4 becomes 0.
        while (same_line_ >= vehicle_.getRegisteredSlotVehicle().current_lane_items_[3].track_section_.track_section_lanes_.Length)
        {
            same_line_-=2;
        }
        same_line_ = Mathf.Max(0, same_line_);
        vehicle_.getRegisteredSlotVehicle().current_lane_items_[3].current_lane_index_ = same_line_;
        float sampled_track_distance_ = sample.track_distance_;
        // On a reversed track the distance is mirrored from the total race distance.
        if (!vehicle_.track_forward_)
        {
            sampled_track_distance_ = vehicle_.getTrack().total_race_distance_ - sampled_track_distance_;
        }
        // When the distance drops between the two window samples, the ghost blends from the first
        // sample toward the total race distance instead of moving backwards.
        if (sample_buffer[1].track_distance_ > sample_buffer[2].track_distance_)
        {
            sampled_track_distance_ = Mathf.Lerp(sample_buffer[1].track_distance_, vehicle_.getTrack().total_race_distance_, sample_factor);
        }
        vehicle_.setVehicleAtRaceDistance(sampled_track_distance_);
        vehicle_.guided_rigid_body_.velocity = vehicle_.guided_rigid_body_transform_.forward * sample.speed_;
        // go_factor_ is 1 while speed holds or rises between the two samples, else 0.
        vehicle_.go_factor_ = (sample_buffer[1].speed_ <= sample_buffer[2].speed_) ? 1 : 0;
    }


    /// <summary>
    /// Puts all four lane items on the recorded starting lane after the vehicle's first-frame
    /// setup.
    /// </summary>
    private void setFirstFrameInfo(ref GhostSample sample)
    {
        vehicle_.setGhostFirstFrame();
        vehicle_.getRegisteredSlotVehicle().current_lane_items_[0].current_lane_index_ = sample.lane_id_;
        vehicle_.getRegisteredSlotVehicle().current_lane_items_[1].current_lane_index_ = sample.lane_id_;
        vehicle_.getRegisteredSlotVehicle().current_lane_items_[2].current_lane_index_ = sample.lane_id_;
        vehicle_.getRegisteredSlotVehicle().current_lane_items_[3].current_lane_index_ = sample.lane_id_;
    }

}
