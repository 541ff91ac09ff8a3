// Headless stand-in for UnityEngine.Random (Unity 4.x semantics), backed by System.Random.
// The generator starts from the time, as the engine's does; set Random.seed for a reproducible run.
namespace UnityEngine
{
    public static class Random
    {
        private static int s_Seed = System.Environment.TickCount;
        private static System.Random s_Rng = new System.Random(s_Seed);

        public static int seed
        {
            get { return s_Seed; }
            set { s_Seed = value; s_Rng = new System.Random(value); }
        }

        // Uniform float in [0, 1], both ends inclusive like Unity.
        public static float value
        {
            get { return NextInclusive(); }
        }

        private static float NextInclusive()
        {
            // 24 random bits mapped onto [0,1] with both ends reachable.
            int bits = s_Rng.Next(0, 16777216);
            return bits / 16777215f;
        }

        // Inclusive [min, max].
        public static float Range(float min, float max)
        {
            float t = NextInclusive();
            return min + (max - min) * t;
        }

        // [min, max) when min < max; (max, min] when min > max; min when equal.
        public static int Range(int min, int max)
        {
            if (min < max) return (int)s_Rng.NextInt64(min, max);
            if (min > max) return (int)(min - s_Rng.NextInt64(0, (long)min - max));
            return min;
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                double z = s_Rng.NextDouble() * 2.0 - 1.0;
                double ang = s_Rng.NextDouble() * 2.0 * System.Math.PI;
                double r = System.Math.Sqrt(System.Math.Max(0.0, 1.0 - z * z));
                return new Vector3((float)(r * System.Math.Cos(ang)), (float)(r * System.Math.Sin(ang)), (float)z);
            }
        }

        // Uniformly distributed unit quaternion (Shoemake).
        public static Quaternion rotation
        {
            get
            {
                double u1 = s_Rng.NextDouble(), u2 = s_Rng.NextDouble() * 2.0 * System.Math.PI, u3 = s_Rng.NextDouble() * 2.0 * System.Math.PI;
                double a = System.Math.Sqrt(1.0 - u1), b = System.Math.Sqrt(u1);
                return new Quaternion((float)(a * System.Math.Sin(u2)), (float)(a * System.Math.Cos(u2)),
                                      (float)(b * System.Math.Sin(u3)), (float)(b * System.Math.Cos(u3)));
            }
        }
    }
}
