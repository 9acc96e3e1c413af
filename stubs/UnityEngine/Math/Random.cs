// Stand-in for UnityEngine's Random (engine not available here): one seedable generator (InitState) behind Unity's API.
using System;

namespace UnityEngine
{
    public static class Random
    {
        static System.Random rng = new System.Random();
        /// <summary>
        /// InitState wraps System.Random, so a given seed produces a different sequence from the
        /// one the same seed gives in Unity, whose generator is another algorithm.
        /// </summary>
        public static void InitState(int seed) { rng = new System.Random(seed); }

        // [0, 1], both ends inclusive as in Unity.
        public static float value { get { return (float)(rng.Next(0x1000001) / (double)0x1000000); } }
        public static float Range(float min, float max) { return min + (max - min) * value; }
        // min inclusive, max exclusive (when max < min: max exclusive, min inclusive).
        public static int Range(int min, int max)
        {
            if (min == max) return min;
            return min < max ? rng.Next(min, max) : min - rng.Next(0, min - max);
        }
        public static Vector2 insideUnitCircle
        {
            get { double a = rng.NextDouble() * 2 * Math.PI, r = Math.Sqrt(rng.NextDouble()); return new Vector2((float)(r * Math.Cos(a)), (float)(r * Math.Sin(a))); }
        }
        public static Vector3 onUnitSphere
        {
            get
            {
                double z = rng.NextDouble() * 2 - 1, a = rng.NextDouble() * 2 * Math.PI, s = Math.Sqrt(1 - z * z);
                return new Vector3((float)(s * Math.Cos(a)), (float)(s * Math.Sin(a)), (float)z);
            }
        }
        public static Vector3 insideUnitSphere { get { return onUnitSphere * (float)Math.Pow(rng.NextDouble(), 1.0 / 3.0); } }
        // Uniformly distributed rotation.
        public static Quaternion rotation
        {
            get
            {
                double u1 = rng.NextDouble(), u2 = rng.NextDouble() * 2 * Math.PI, u3 = rng.NextDouble() * 2 * Math.PI;
                double a = Math.Sqrt(1 - u1), b = Math.Sqrt(u1);
                return new Quaternion((float)(a * Math.Sin(u2)), (float)(a * Math.Cos(u2)), (float)(b * Math.Sin(u3)), (float)(b * Math.Cos(u3)));
            }
        }
    }
}
