// Stands in for UnityEngine.Mathf and UnityEngine.Random (System.Random underneath, seeded by InitState, state
// saved and restored through Random.State).
using System;

namespace UnityEngine
{
    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Infinity = float.PositiveInfinity;
        public const float Deg2Rad = PI / 180f;
        public const float Rad2Deg = 180f / PI;

        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Cos(float f) => (float)Math.Cos(f);
        public static float Tan(float f) => (float)Math.Tan(f);
        public static float Acos(float f) => (float)Math.Acos(f);
        public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
        public static float Sqrt(float f) => (float)Math.Sqrt(f);
        public static float Abs(float f) => Math.Abs(f);
        public static int Abs(int v) => Math.Abs(v);
        public static float Min(float a, float b) => a < b ? a : b;
        public static int Min(int a, int b) => a < b ? a : b;
        public static int Min(params int[] values) { int m = values.Length > 0 ? values[0] : 0; foreach (int v in values) if (v < m) m = v; return m; }
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;
        public static float Pow(float f, float p) => (float)Math.Pow(f, p);
        public static float Ceil(float f) => (float)Math.Ceiling(f);
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
        public static int RoundToInt(float f) => (int)Math.Round(f, MidpointRounding.ToEven);
        public static float Sign(float f) => f >= 0f ? 1f : -1f;
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float LerpUnclamped(float a, float b, float t) => a + (b - a) * t;
        public static float InverseLerp(float a, float b, float value) => a != b ? Clamp01((value - a) / (b - a)) : 0f;
        internal static float Repeat(float t, float length) => Clamp(t - (float)Math.Floor(t / length) * length, 0f, length);
        public static float DeltaAngle(float current, float target)
        {
            float d = Repeat(target - current, 360f);
            return d > 180f ? d - 360f : d;
        }
        public static bool Approximately(float a, float b)
            => Math.Abs(b - a) < Math.Max(1E-06f * Math.Max(Math.Abs(a), Math.Abs(b)), float.Epsilon * 8f);
    }

    public static class Random
    {
        static System.Random rng = new System.Random(0);
        static int seed;
        static long draws;

        [Serializable]
        public struct State
        {
            internal int seed;
            internal long draws;
        }
        public static State state
        {
            get => new State { seed = seed, draws = draws };
            set
            {
                InitState(value.seed);
                for (long i = 0; i < value.draws; i++) Next();
            }
        }
        public static void InitState(int newSeed)
        {
            seed = newSeed;
            draws = 0;
            rng = new System.Random(newSeed);
        }
        static double Next()
        {
            draws++;
            return rng.NextDouble();
        }
        public static float value => (float)Next();
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)Next() * (maxInclusive - minInclusive);
        public static int Range(int minInclusive, int maxExclusive)
            => maxExclusive <= minInclusive ? minInclusive : minInclusive + (int)Math.Min(Math.Floor(Next() * ((long)maxExclusive - minInclusive)), (long)maxExclusive - minInclusive - 1);
        public static Vector2 insideUnitCircle
        {
            get
            {
                double angle = Next() * 2 * Math.PI, r = Math.Sqrt(Next());
                return new Vector2((float)(Math.Cos(angle) * r), (float)(Math.Sin(angle) * r));
            }
        }
        internal static void Reset() => InitState(0);
    }
}
