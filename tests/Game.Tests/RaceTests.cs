using System;
using System.IO;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

[Collection("Engine")]
public class RaceTests : IDisposable
{
	readonly string data_path_ = Path.Combine(Path.GetTempPath(), "race-tests-" + Guid.NewGuid().ToString("N"));
	readonly ITestOutputHelper out_;

	public RaceTests(ITestOutputHelper o)
	{
		out_ = o;
		EngineLoop.Reset();
		Application.persistentDataPath = data_path_;
		Resources.root = Scenes.RESOURCES;
		Scenes.Register();
	}

	public void Dispose()
	{
		EngineLoop.Reset();
		if (Directory.Exists(data_path_))
			Directory.Delete(data_path_, true);
	}

	string last_;
	float dt_ = 1f / 30f;
	int frame_;

	bool Until(Func<bool> cond, int max)
	{
		for (int f = 0; f < max; ++f)
		{
			if (cond())
				return true;
			string line = "frame " + frame_ + " t=" + Time.time + "\n";
			if (SingletonManager.IsCreated() && SingletonManager.PlayerManager != null)
				foreach (Player p in SingletonManager.PlayerManager.getPlayers())
					line += "  " + p.name + " " + Dump(p.vehicle_) + " lap " + p.CurrentLap + "\n";
			File.AppendAllText("/tmp/race_probe.log", line);
			EngineLoop.Step(dt_);
			++frame_;
			GameState s = Scenes.ActiveState();
			string n = s == null ? "null" : s.name;
			if (SingletonManager.IsCreated() && SingletonManager.GameStateManager != null)
				n += " / " + string.Join(",", StateNames());
			if (n != last_) { out_.WriteLine(frame_ + ": " + n + " t=" + Time.time); last_ = n; }
			if (EngineLoop.exceptions_.Count > 0) { foreach (var e in EngineLoop.exceptions_) out_.WriteLine(e.ToString()); return false; }
		}
		return cond();
	}

	static string Items(RegisteredSlotVehicle r)
	{
		if (r == null) return " noreg";
		string s = " items";
		foreach (var i in r.current_lane_items_) s += " " + i.track_section_.GetSectionIndex() + "/" + i.current_lane_index_ + "/" + i.section_cp_index_;
		return s + " lf " + r.last_factor_;
	}

	static string Dump(SlotVehicle v)
	{
		if (!v) return "none";
		Rigidbody g = v.guided_rigid_body_, b = v.rigidbody;
		return "guide " + g.position + " v " + g.velocity + " kin " + g.isKinematic + " grav " + g.useGravity + " fwd " + g.transform.forward
			+ " | body " + b.position + " v " + b.velocity + " kin " + b.isKinematic + " grav " + b.useGravity + " | spd " + v.current_speed_ + " go " + v.go_factor_ + " st " + v.current_state_ + " motor " + v.getMotorForce() + " active " + v.gameObject.activeInHierarchy + Items(v.reg_vehicle_) + " ang " + (v.my_hinge_joint_ ? v.my_hinge_joint_.angle : 0) + " bodyfwd " + v.transform.forward;
	}

	System.Collections.Generic.IEnumerable<string> StateNames()
	{
		yield break;
	}

	[Fact]
	public void Probe()
	{
		if (Environment.GetEnvironmentVariable("RACE_PROBE") == null)
			return;
		Scenes.BuildFirstScene();
		Assert.True(Until(() => Scenes.ActiveState() != null && Scenes.ActiveState().name == "RaceStart", 30 * 60));
		GameSceneBase scene = SingletonManager.GameScene;
		bool ok = Until(() => scene.intro_ui_.gameObject.activeInHierarchy && scene.intro_ui_.tutorial_opener_.gameObject.activeInHierarchy, 30 * 30);
		out_.WriteLine("opener shown " + ok);
		UICamera.Notify(scene.intro_ui_.button_msgs_[1].gameObject, "OnClick", null);
		ok = Until(() => Scenes.ActiveState().name == "RacePlaying", 30 * 30);
		out_.WriteLine("playing " + ok);
		Input.SetTouches(new Touch { fingerId = 1, position = new Vector2(1200, 100), phase = TouchPhase.Began, tapCount = 1 });
		Until(() => false, 1);
		Input.SetTouches(new Touch { fingerId = 1, position = new Vector2(1200, 100), phase = TouchPhase.Stationary, tapCount = 1 });
		out_.WriteLine("after press: status " + scene.TutorialStatus + " paused " + scene.is_paused_ + " ts " + Time.timeScale);
		foreach (TrackSection sec in scene.track_.track_sections_)
		{
			var cps = sec.track_section_lanes_[0].lane_control_points_;
			out_.WriteLine("section " + sec.GetSectionIndex() + " pos " + sec.transform.position + " rot " + sec.transform.rotation.eulerAngles + " cp0 " + cps[0].getPos() + " cp1 " + cps[1].getPos() + " last " + cps[cps.Length - 1].getPos() + " dist " + sec.section_distance_in_race_ + " amf " + cps[1].angular_movement_factor_);
		}
		dt_ = 0.02f;
		global::Probe.out_ = out_;
		global::Probe.v_ = SingletonManager.PlayerManager.getMainPlayer().vehicle_;

		for (int k = 0; k < 40; ++k)
		{
			ok = Until(() => Scenes.ActiveState().name != "RacePlaying", 25);
			foreach (Player p in SingletonManager.PlayerManager.getPlayers())
				out_.WriteLine("  t=" + Time.time.ToString("F2") + " " + p.name + " q" + p.Quadrant + " " + Dump(p.vehicle_) + " lap " + p.CurrentLap + " dist " + p.CurrentRaceDistance);
			if (ok) break;
		}
		out_.WriteLine("left playing " + ok + " " + scene.TutorialStatus + " paused " + scene.is_paused_);
		foreach (var e in EngineLoop.exceptions_) out_.WriteLine(e.ToString());
	}
}

public class Probe : MonoBehaviour
{
	public static ITestOutputHelper out_;
	public static SlotVehicle v_;
	void FixedUpdate() { out_.WriteLine("   fixed z " + v_.guided_rigid_body_.position.z + " v " + v_.guided_rigid_body_.velocity.z + " err " + v_.getTrackError()); }
	void Update() { out_.WriteLine("   update z " + v_.guided_rigid_body_.position.z + " v " + v_.guided_rigid_body_.velocity.z + " err " + v_.getTrackError()); }
}
