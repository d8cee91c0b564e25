// Plain stand-in for Unity's Random (engine stand-in): one seedable generator; EngineHost.Reset re-seeds it with 0.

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
    }
}
