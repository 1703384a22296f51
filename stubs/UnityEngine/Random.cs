// Stand-in for the Unity engine: Random (one shared generator).
namespace UnityEngine
{
	public static class Random
	{
		static int seed_ = System.Environment.TickCount;
		static System.Random generator_ = new System.Random(seed_);

		public static int seed
		{
			get { return seed_; }
			set
			{
				seed_ = value;
				generator_ = new System.Random(value);
			}
		}

		// 0..1, both ends included.
		public static float value
		{
			get { return (float)(generator_.Next(0x1000001) / (double)0x1000000); }
		}

		// min..max, both ends included.
		public static float Range(float min, float max)
		{
			return min + (max - min) * value;
		}

		// min..max-1; returns min when max <= min.
		public static int Range(int min, int max)
		{
			if (max <= min)
			{
				return min;
			}
			return (int)generator_.NextInt64(min, max);
		}
	}
}
