// Plain stand-in for Unity's Random (engine stand-in): one seedable generator; EngineHost.Reset re-seeds it with 0.
using System;

namespace UnityEngine
{
    public static class Random
    {
        static System.Random rng = new System.Random(0);

        static Random()
        {
            EngineHost.ResetHook += () => rng = new System.Random(0);
        }

        public static void InitState(int seed) { rng = new System.Random(seed); }

        // 0..1 inclusive, like Unity.
        public static float value => (float)(rng.Next() / (double)(int.MaxValue - 1));

        public static float Range(float min, float max) => min + (max - min) * value;

        // Max is exclusive; an empty range gives min.
        public static int Range(int min, int max) => max <= min ? min : (int)rng.NextInt64(min, max);

        public static Vector2 insideUnitCircle
        {
            get
            {
                double a = rng.NextDouble() * Math.PI * 2, r = Math.Sqrt(value);
                return new Vector2((float)(Math.Cos(a) * r), (float)(Math.Sin(a) * r));
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                double z = rng.NextDouble() * 2 - 1, a = rng.NextDouble() * Math.PI * 2, r = Math.Sqrt(1 - z * z);
                return new Vector3((float)(Math.Cos(a) * r), (float)(Math.Sin(a) * r), (float)z);
            }
        }

        public static Vector3 insideUnitSphere => onUnitSphere * (float)Math.Pow(value, 1.0 / 3.0);
    }
}
