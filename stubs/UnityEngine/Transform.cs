// Stand-in for the Unity engine: Transform, the hierarchy with its local and world position, rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform parent_;
		internal List<Transform> children_ = new List<Transform>();
		Vector3 local_position_ = new Vector3(0f, 0f, 0f);
		Quaternion local_rotation_ = new Quaternion(0f, 0f, 0f, 1f);
		Vector3 local_scale_ = Vector3.one;

		internal override void ResetEngineState() { children_ = new List<Transform>(); }

		public Vector3 localPosition { get { return local_position_; } set { local_position_ = value; } }
		public Quaternion localRotation { get { return local_rotation_; } set { local_rotation_ = value; } }
		public Vector3 localScale { get { return local_scale_; } set { local_scale_ = value; } }

		public Transform parent
		{
			get { return parent_; }
			set { SetParent(value, true); }
		}

		public void SetParent(Transform new_parent, bool worldPositionStays)
		{
			if (new_parent == parent_)
				return;
			Vector3 world_position = position;
			Quaternion world_rotation = rotation;
			Vector3 world_scale = lossyScale;
			bool was_active = gameObject.activeInHierarchy;
			parent_?.children_.Remove(this);
			parent_ = new_parent;
			parent_?.children_.Add(this);
			if (worldPositionStays)
			{
				position = world_position;
				rotation = world_rotation;
				Vector3 parent_scale = parent_ == null ? Vector3.one : parent_.lossyScale;
				local_scale_ = new Vector3(Div(world_scale.x, parent_scale.x), Div(world_scale.y, parent_scale.y), Div(world_scale.z, parent_scale.z));
			}
			if (was_active != gameObject.activeInHierarchy)
				gameObject.Propagate(!was_active);
		}

		static float Div(float a, float b) { return b == 0f ? a : a / b; }

		public Transform root { get { return parent_ == null ? this : parent_.root; } }
		public int childCount { get { return children_.Count; } }
		public Transform GetChild(int index) { return children_[index]; }
		public IEnumerator GetEnumerator() { return children_.ToArray().GetEnumerator(); }

		public Transform Find(string name)
		{
			Transform current = this;
			foreach (string part in name.Split('/'))
			{
				Transform next = null;
				foreach (Transform child in current.children_)
				{
					if (child.name == part)
					{
						next = child;
						break;
					}
				}
				if (next == null)
					return null;
				current = next;
			}
			return current;
		}

		public Transform FindChild(string name) { return Find(name); }

		/// <summary>
		/// Scales are multiplied axis by axis here and rotation is ignored. Unity derives
		/// lossyScale from the world matrix, so under a rotated, non-uniformly scaled parent the
		/// two differ.
		/// </summary>
		public Vector3 lossyScale
		{
			get
			{
				if (parent_ == null)
					return local_scale_;
				Vector3 p = parent_.lossyScale;
				return new Vector3(p.x * local_scale_.x, p.y * local_scale_.y, p.z * local_scale_.z);
			}
		}

		public Vector3 position
		{
			get { return parent_ == null ? local_position_ : parent_.TransformPoint(local_position_); }
			set { local_position_ = parent_ == null ? value : parent_.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parent_ == null ? local_rotation_ : parent_.rotation * local_rotation_; }
			set { local_rotation_ = parent_ == null ? value : Quaternion.Inverse(parent_.rotation) * value; }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 localEulerAngles { get { return local_rotation_.eulerAngles; } set { local_rotation_ = Quaternion.Euler(value); } }

		public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
		/// <summary>
		/// right and up here apply the turn from the world axis to the value on top of the current
		/// rotation, while Unity sets rotation to that turn alone.
		/// </summary>
		public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation(Vector3.right, value) * rotation; } }
		public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value) * rotation; } }

		public Vector3 TransformPoint(Vector3 point)
		{
			Vector3 s = lossyScale;
			return position + rotation * new Vector3(point.x * s.x, point.y * s.y, point.z * s.z);
		}

		public Vector3 InverseTransformPoint(Vector3 point)
		{
			Vector3 s = lossyScale;
			Vector3 p = Quaternion.Inverse(rotation) * (point - position);
			return new Vector3(Div(p.x, s.x), Div(p.y, s.y), Div(p.z, s.z));
		}

		public void Rotate(Vector3 eulerAngles) { local_rotation_ = local_rotation_ * Quaternion.Euler(eulerAngles); }
		public void Rotate(Vector3 axis, float angle) { local_rotation_ = local_rotation_ * Quaternion.AngleAxis(angle, axis); }

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}

		public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }

		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 direction = worldPosition - position;
			if (direction.sqrMagnitude > 0f)
				rotation = Quaternion.LookRotation(direction, worldUp);
		}
	}
}
