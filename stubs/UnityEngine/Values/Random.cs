// Stand-in for UnityEngine.Random (Unity engine): a seeded System.Random, so runs with the same seed repeat.
namespace UnityEngine
{
	public static class Random
	{
		static int s_Seed;
		static System.Random s_Random = new System.Random(0);

		public static int seed
		{
			get { return s_Seed; }
			set { s_Seed = value; s_Random = new System.Random(value); }
		}

		// A value in [0, 1], both ends included as in Unity.
		public static float value { get { return (float)(s_Random.Next(0, 16777217) / 16777216.0); } }

		// Float range: min and max included.
		public static float Range(float min, float max) { return min + (max - min) * value; }

		// Int range: min included, max excluded; returns min when max <= min.
		public static int Range(int min, int max)
		{
			if (max <= min) return min;
			return s_Random.Next(min, max);
		}

		public static Vector2 insideUnitCircle
		{
			get
			{
				double angle = s_Random.NextDouble() * System.Math.PI * 2.0;
				double r = System.Math.Sqrt(s_Random.NextDouble());
				return new Vector2((float)(System.Math.Cos(angle) * r), (float)(System.Math.Sin(angle) * r));
			}
		}

		public static Vector3 insideUnitSphere
		{
			get
			{
				while (true)
				{
					Vector3 v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
					if (v.sqrMagnitude <= 1f) return v;
				}
			}
		}

		public static Vector3 onUnitSphere { get { Vector3 v; do { v = insideUnitSphere; } while (v.sqrMagnitude < 1E-6f); return v.normalized; } }
		public static Quaternion rotation { get { return Quaternion.Euler(Range(0f, 360f), Range(0f, 360f), Range(0f, 360f)); } }
	}
}
