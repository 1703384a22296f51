// Stand-in for the Unity engine: cameras, lights, renderers, particle systems and animations. Nothing is drawn;
// values set are kept, and the camera projects points with plain perspective math.
using System;
using System.Linq;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }
	public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3 }
	public enum LightShadows { None = 0, Hard = 1, Soft = 2 }

	public class Camera : Behaviour
	{
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public float depth { get; set; }
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public int cullingMask { get; set; } = -1;
		public RenderTexture targetTexture { get; set; }

		public int pixelWidth { get { return targetTexture ? targetTexture.width : Screen.width; } }
		public int pixelHeight { get { return targetTexture ? targetTexture.height : Screen.height; } }
		public float aspect { get { return pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f; } }

		// The first enabled camera tagged "MainCamera".
		public static Camera main { get { return allCameras.FirstOrDefault(c => c.CompareTag("MainCamera")); } }

		public static Camera[] allCameras
		{
			get { return Object.FindObjectsOfType(typeof(Camera)).Cast<Camera>().Where(c => c.enabled).OrderBy(c => c.depth).ToArray(); }
		}

		public void Render() { }

		// Half the view's height and width at distance 1 (perspective) or in world units (orthographic).
		float HalfHeight { get { return orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 d = position - transform.position;
			float x = Vector3.Dot(d, transform.right), y = Vector3.Dot(d, transform.up), z = Vector3.Dot(d, transform.forward);
			float scale = orthographic ? 1f : (z != 0f ? 1f / z : 0f);
			float h = HalfHeight;
			return new Vector3(x * scale / (h * aspect) * 0.5f + 0.5f, y * scale / h * 0.5f + 0.5f, z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float h = HalfHeight;
			float vx = (position.x * 2f - 1f) * h * aspect, vy = (position.y * 2f - 1f) * h;
			float scale = orthographic ? 1f : position.z;
			return transform.position + transform.right * (vx * scale) + transform.up * (vy * scale) + transform.forward * position.z;
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z));
		}

		// The ray starts on the near plane and goes through the screen point.
		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 near = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			if (orthographic)
				return new Ray(near, transform.forward);
			return new Ray(near, near - transform.position);
		}
	}

	public class Light : Behaviour
	{
		public LightType type { get; set; } = LightType.Point;
		public Color color { get; set; } = Color.white;
		public float intensity { get; set; } = 1f;
		public LightShadows shadows { get; set; } = LightShadows.None;
	}

	public class Renderer : Component
	{
		Material[] materials_ = new Material[0];
		bool instanced_;

		public bool enabled { get; set; } = true;

		// Visible when enabled, active and in front of an enabled camera, inside its view.
		public bool isVisible
		{
			get
			{
				if (!enabled || !gameObject.activeInHierarchy)
					return false;
				foreach (Camera c in Camera.allCameras)
				{
					Vector3 v = c.WorldToViewportPoint(transform.position);
					if (v.z >= c.nearClipPlane && v.z <= c.farClipPlane && v.x >= 0f && v.x <= 1f && v.y >= 0f && v.y <= 1f)
						return true;
				}
				return false;
			}
		}

		public Material sharedMaterial
		{
			get { return materials_.Length > 0 ? materials_[0] : null; }
			set
			{
				if (materials_.Length == 0)
					materials_ = new Material[1];
				materials_[0] = value;
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])materials_.Clone(); }
			set { materials_ = value == null ? new Material[0] : (Material[])value.Clone(); }
		}

		// Like Unity, the first use of material(s) gives this renderer its own copies of the shared materials.
		public Material material
		{
			get { Instance(); return sharedMaterial; }
			set { sharedMaterial = value; instanced_ = true; }
		}

		public Material[] materials
		{
			get { Instance(); return sharedMaterials; }
			set { sharedMaterials = value; instanced_ = true; }
		}

		void Instance()
		{
			if (instanced_)
				return;
			instanced_ = true;
			if (materials_.Length == 0)
				materials_ = new Material[] { new Material(Shader.Find("Diffuse")) { name = "Default-Diffuse" } };
			for (int i = 0; i < materials_.Length; ++i)
				if (materials_[i] != null)
					materials_[i] = new Material(materials_[i]) { name = materials_[i].name + " (Instance)" };
		}

		internal override void ResetEngineState()
		{
			materials_ = (Material[])materials_.Clone();
			instanced_ = false;
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class TrailRenderer : Renderer
	{
	}

	public class ParticleSystemRenderer : Renderer
	{
		public Mesh mesh { get; set; }
	}

	// Plays without particles: particleCount stays 0; time counts the seconds since Play.
	public class ParticleSystem : Component
	{
		bool playing_;
		float start_time_;

		public struct Particle
		{
		}

		public bool loop { get; set; } = true;
		public bool enableEmission { get; set; } = true;
		public float startSize { get; set; } = 1f;
		public int particleCount { get { return 0; } }
		public bool isPlaying { get { return playing_; } }
		public bool isStopped { get { return !playing_; } }
		public float time { get { return playing_ ? Time.time - start_time_ : 0f; } }

		public void Play()
		{
			if (playing_)
				return;
			playing_ = true;
			start_time_ = Time.time;
		}

		public void Stop() { playing_ = false; }

		public int GetParticles(Particle[] particles) { return 0; }

		internal override void ResetEngineState() { playing_ = false; }
	}

	// No animation clips exist in the stand-in: Play finds none, so nothing plays (Play returns false, as in Unity).
	public class Animation : Behaviour
	{
		public bool isPlaying { get { return false; } }
		public bool Play(string animation) { return false; }
	}
}
