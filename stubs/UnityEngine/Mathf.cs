// Stands in for UnityEngine.Mathf and UnityEngine.Random (a seeded xorshift generator whose state is saved through
// Random.state).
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

    // Xorshift128 over four 32-bit words; the state is those words (serialized as s0..s3, as savers read them).
    public static class Random
    {
        static State current;
        /// <summary>
        /// The generator starts from seed 0 on first use, so every run gets the same sequence until
        /// InitState is called. Unity seeds it differently at each start.
        /// </summary>
        static Random() => Reset();

        [Serializable]
        public struct State
        {
            [SerializeField] internal int s0, s1, s2, s3;
        }
        /// <summary>
        /// The state can only be read here. Unity's Random.state also has a setter that restores a
        /// saved state.
        /// </summary>
        public static State state => current;

        public static void InitState(int seed)
        {
            unchecked
            {
                uint x = (uint)seed;
                current.s0 = (int)x;
                current.s1 = (int)(x = 1812433253u * x + 1u);
                current.s2 = (int)(x = 1812433253u * x + 1u);
                current.s3 = (int)(1812433253u * x + 1u);
            }
        }
        static uint Next()
        {
            unchecked
            {
                uint t = (uint)current.s0 ^ ((uint)current.s0 << 11);
                uint w = (uint)current.s3;
                current.s0 = current.s1;
                current.s1 = current.s2;
                current.s2 = current.s3;
                w = w ^ (w >> 19) ^ t ^ (t >> 8);
                current.s3 = (int)w;
                return w;
            }
        }
        public static float value => (Next() & 0x7FFFFF) / (float)0x7FFFFF;
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + value * (maxInclusive - minInclusive);
        public static int Range(int minInclusive, int maxExclusive)
            => maxExclusive <= minInclusive ? minInclusive : (int)(minInclusive + Next() % (uint)((long)maxExclusive - minInclusive));
        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = value * 2f * Mathf.PI, r = Mathf.Sqrt(value);
                return new Vector2(Mathf.Cos(angle) * r, Mathf.Sin(angle) * r);
            }
        }
        internal static void Reset() => InitState(0);
    }
}
