// Stand-in for UnityEngine.Random: a seedable pseudo-random source (int ranges exclude max, float ranges include it).
namespace UnityEngine
{
    public static class Random
    {
        static int s_seed = System.Environment.TickCount;
        static System.Random s_rng = new System.Random(s_seed);

        public static int seed
        {
            get => s_seed;
            set { s_seed = value; s_rng = new System.Random(value); }
        }

        // In [0, 1], both ends included.
        public static float value => (float)(s_rng.Next(0, 1 << 24) / (double)((1 << 24) - 1));

        public static float Range(float min, float max) => min + (max - min) * value;
        public static int Range(int min, int max) => min < max ? s_rng.Next(min, max) : min;
    }
}
