// Stand-in for UnityEngine's Random (real): Range on a seeded System.Random, so runs repeat.
namespace UnityEngine
{
    public static class Random
    {
        static System.Random rng = new System.Random(0);

        // Host-side (Unity's own API shape): reseeds the generator, e.g. between tests.
        public static void InitState(int seed) { rng = new System.Random(seed); }

        // Both ends included, as Unity.
        public static float Range(float min, float max) => min + (max - min) * (float)(rng.Next(0, (1 << 24) + 1) / (double)(1 << 24));

        // max excluded (min when equal), as Unity.
        public static int Range(int min, int max) => max > min ? rng.Next(min, max) : max < min ? rng.Next(max + 1, min + 1) : min;
    }
}
