// Stand-in for the Unity engine: Rect, Bounds and Ray.
using System.Globalization;

namespace UnityEngine
{
	public struct Rect
	{
		public float x;
		public float y;
		public float width;
		public float height;

		public Rect(float x, float y, float width, float height)
		{
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}

		public float xMin { get { return x; } }
		public float yMin { get { return y; } }
		public float xMax { get { return x + width; } }
		public float yMax { get { return y + height; } }

		// The minimum edges are inside, the maximum edges are not.
		public bool Contains(Vector2 point)
		{
			return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
		}
	}

	// Axis-aligned box.
	public struct Bounds
	{
		Vector3 center_;
		Vector3 extents_;

		public Bounds(Vector3 center, Vector3 size)
		{
			center_ = center;
			extents_ = size * 0.5f;
		}

		public Vector3 center { get { return center_; } set { center_ = value; } }
		public Vector3 size { get { return extents_ * 2f; } set { extents_ = value * 0.5f; } }
		public Vector3 min { get { return center_ - extents_; } }
		public Vector3 max { get { return center_ + extents_; } }

		public bool Contains(Vector3 point)
		{
			Vector3 lo = min;
			Vector3 hi = max;
			return point.x >= lo.x && point.x <= hi.x && point.y >= lo.y && point.y <= hi.y && point.z >= lo.z && point.z <= hi.z;
		}

		public bool Intersects(Bounds bounds)
		{
			Vector3 lo = min, hi = max, other_lo = bounds.min, other_hi = bounds.max;
			return lo.x <= other_hi.x && hi.x >= other_lo.x && lo.y <= other_hi.y && hi.y >= other_lo.y && lo.z <= other_hi.z && hi.z >= other_lo.z;
		}

		public override string ToString()
		{
			return "Center: " + center_ + ", Extents: " + extents_;
		}
	}

	public struct Ray
	{
		Vector3 origin_;
		Vector3 direction_;

		public Ray(Vector3 origin, Vector3 direction)
		{
			origin_ = origin;
			direction_ = direction.normalized;
		}

		public override string ToString()
		{
			return "Origin: " + origin_ + ", Dir: " + direction_;
		}
	}
}
