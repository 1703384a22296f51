// The start of the game: the track scene, as Unity loads it from its scene file into the game scene. An oval
// of two lanes (a start straight, a curve, a straight, a curve) laid out as the track editor leaves it, with its
// premium drop, the vehicle manager with its vehicle prefab, the cameras of the vehicles' intro and the camera
// manager with the race cameras.
using UnityEngine;

public static partial class Scenes
{
	const float LANE_WIDTH = 1.0f;          // between the two lanes
	const float STRAIGHT_LENGTH = 20f;
	const float CURVE_RADIUS = 8f;
	const float CP_DISTANCE = 2f;           // between the control points of a lane

	static void buildTrack()
	{
		var scene = new SceneFile();

		VehicleManager vehicles = scene.Add<VehicleManager>(scene.Root("VehicleManager"));
		vehicles.vehicle_prefab_ = content_.vehicle_prefab_;

		GameObject root = scene.Root("Track");
		Track track = scene.Add<Track>(root);
		track.vehicle_manager_ = vehicles;

		// each section starts where the one before ends, heading on
		Vector3 position = Vector3.zero;
		float heading = 0f;
		track.track_sections_ = new TrackSection[]
		{
			straight(scene, root, 0, content_.start_section_, ref position, ref heading),
			curve(scene, root, 1, content_.curve_section_, ref position, ref heading),
			straight(scene, root, 2, content_.straight_section_, ref position, ref heading),
			curve(scene, root, 3, content_.curve_section_, ref position, ref heading),
		};

		// the grid on the start straight: two rows of a car per lane
		TrackSection start = track.track_sections_[0];
		start.starting_positions_ = new VehicleStartPoint[]
		{
			startPoint(scene, start, 0, 4), startPoint(scene, start, 1, 4), startPoint(scene, start, 0, 2), startPoint(scene, start, 1, 2),
		};
		introCams(scene, start);

		// the premium that the game drops ahead of a player after a perfect corner, hidden until then
		track.randomdrop_ = Content.collectible(scene, root, CollectibleType.PREMIUM_DROP_).gameObject;
		track.randomdrop_.SetActive(false);

		cameras(scene);

		// the ground under the track, where a car off the slot comes to rest
		BoxCollider ground = scene.Add<BoxCollider>(scene.Root("Ground"));
		ground.center = new Vector3(0f, -1.5f, 0f);
		ground.size = new Vector3(200f, 1f, 200f);

		scene.Load();
	}

	static TrackSection straight(SceneFile scene, GameObject track, int index, TrackSectionDesc type, ref Vector3 position, ref float heading)
	{
		TrackSection section = trackSection(scene, track, index, type, position, heading);
		int points = Mathf.RoundToInt(STRAIGHT_LENGTH / CP_DISTANCE);
		for (int lane = 0; lane < 2; ++lane)
		{
			LaneControlPoint[] cps = new LaneControlPoint[points];
			for (int i = 0; i < points; ++i)
				cps[i] = controlPoint(scene, section, lane, i, new Vector3(laneOffset(lane), 0f, (i + 0.5f) * CP_DISTANCE));
			section.track_section_lanes_[lane].lane_control_points_ = cps;
		}
		snapPoints(scene, section, new Vector3(0f, 0f, STRAIGHT_LENGTH), 0f);

		position += Quaternion.Euler(0f, heading, 0f) * new Vector3(0f, 0f, STRAIGHT_LENGTH);
		return section;
	}

	// a half circle to the right
	static TrackSection curve(SceneFile scene, GameObject track, int index, TrackSectionDesc type, ref Vector3 position, ref float heading)
	{
		TrackSection section = trackSection(scene, track, index, type, position, heading);
		Vector3 center = new Vector3(CURVE_RADIUS, 0f, 0f);
		for (int lane = 0; lane < 2; ++lane)
		{
			float radius = CURVE_RADIUS - laneOffset(lane);
			int points = Mathf.RoundToInt(Mathf.PI * radius / CP_DISTANCE);
			LaneControlPoint[] cps = new LaneControlPoint[points];
			for (int i = 0; i < points; ++i)
			{
				float angle = (i + 0.5f) * Mathf.PI / points;
				cps[i] = controlPoint(scene, section, lane, i, center + radius * new Vector3(-Mathf.Cos(angle), 0f, Mathf.Sin(angle)));
			}
			section.track_section_lanes_[lane].lane_control_points_ = cps;
		}
		snapPoints(scene, section, 2f * center, 180f);

		position += Quaternion.Euler(0f, heading, 0f) * (2f * center);
		heading += 180f;
		return section;
	}

	static float laneOffset(int lane) { return (lane == 0 ? -0.5f : 0.5f) * LANE_WIDTH; }

	// a section with its two lanes, placed at its back end
	static TrackSection trackSection(SceneFile scene, GameObject track, int index, TrackSectionDesc type, Vector3 position, float heading)
	{
		TrackSection section = scene.Child<TrackSection>(track, index.ToString());
		section.SetSectionIndex(index);
		section.track_section_type_ = type;
		section.transform.position = position;
		section.transform.rotation = Quaternion.Euler(0f, heading, 0f);
		section.track_section_lanes_ = new TrackSectionLane[]
		{
			scene.Child<TrackSectionLane>(section.gameObject, "Lane0"),
			scene.Child<TrackSectionLane>(section.gameObject, "Lane1"),
		};
		return section;
	}

	static LaneControlPoint controlPoint(SceneFile scene, TrackSection section, int lane, int index, Vector3 local_position)
	{
		LaneControlPoint cp = scene.Child<LaneControlPoint>(section.track_section_lanes_[lane].gameObject, " cp_" + index);
		cp.transform.position = section.transform.TransformPoint(local_position);
		cp.transform.rotation = section.transform.rotation;
		return cp;
	}

	// the back snap point faces back, the front one on (the editor snaps sections together at them)
	static void snapPoints(SceneFile scene, TrackSection section, Vector3 front_position, float front_heading)
	{
		GameObject snaps = scene.Child(section.gameObject, "SnapPoints");
		snaps.transform.localPosition = Vector3.zero;
		snaps.transform.localRotation = Quaternion.identity;
		Transform back = scene.Child(snaps, "Back").transform;
		back.localPosition = Vector3.zero;
		back.localRotation = Quaternion.Euler(0f, 180f, 0f);
		Transform front = scene.Child(snaps, "Front").transform;
		front.localPosition = front_position;
		front.localRotation = Quaternion.Euler(0f, front_heading, 0f);
		section.snap_points_ = new Transform[] { back, front };
	}

	// a place on the grid between two control points of a lane; the car placed there faces along the
	// point's right
	static VehicleStartPoint startPoint(SceneFile scene, TrackSection section, int lane, int control_point)
	{
		VehicleStartPoint point = scene.Child<VehicleStartPoint>(section.gameObject, "Start" + lane + "_" + control_point);
		point.lane_id_ = lane;
		point.control_point_id_ = control_point;
		LaneControlPoint[] cps = section.track_section_lanes_[lane].lane_control_points_;
		point.transform.position = Vector3.Lerp(cps[control_point].transform.position, cps[control_point + 1].transform.position, 0.5f);
		point.transform.rotation = section.transform.rotation * Quaternion.Euler(0f, -90f, 0f);
		return point;
	}

	// the cameras of the vehicles' intro at the start, for a race of two cars and of four (off until the intro)
	static void introCams(SceneFile scene, TrackSection start)
	{
		foreach (string name in new string[] { "intro_cam_final", "4intro_cam_final" })
		{
			Camera cam = scene.Child<Camera>(start.gameObject, name);
			cam.transform.localPosition = new Vector3(3f, 2f, 2f);
			cam.gameObject.SetActive(false);
		}
	}

	// the race camera, the camera at the finish and the one of the intro
	static void cameras(SceneFile scene)
	{
		GameObject root = scene.Root("CameraManager");
		CameraManager cameras = scene.Add<CameraManager>(root);
		cameras.game_cams_ = new GameObject[] { scene.Child<Camera>(root, "GameCam").gameObject };
		cameras.end_race_cam_ = scene.Child<Camera>(root, "EndRaceCam").gameObject;
		cameras.intro_cam_ = scene.Child<Camera>(root, "IntroCam").gameObject;
	}
}
