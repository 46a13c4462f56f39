// Stand-in for the Unity engine (not Unity's code): a real seeded random source (xorshift128) with Unity's ranges.
using System;

namespace UnityEngine
{
    public static class Random
    {
        /// <summary>
        /// Unity's Random can be used only from the main thread, but in this stub the lock lets any
        /// thread draw from the one shared state.
        /// </summary>
        static readonly object gate = new object();
        static uint s0, s1, s2, s3;
        static int lastSeed;

        static Random() { InitState(Environment.TickCount); }

        public static void InitState(int seed)
        {
            lock (gate)
            {
                lastSeed = seed;
                s0 = (uint)seed;
                s1 = s0 * 1812433253u + 1u;
                s2 = s1 * 1812433253u + 1u;
                s3 = s2 * 1812433253u + 1u;
            }
        }
        public static int seed { get => lastSeed; set => InitState(value); }

        static uint Next()
        {
            lock (gate)
            {
                uint t = s0 ^ (s0 << 11);
                s0 = s1; s1 = s2; s2 = s3;
                return s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
            }
        }

        // 0..1, both ends included.
        public static float value => (Next() & 0x7FFFFFu) / (float)0x7FFFFF;
        // min..max, both ends included.
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;
        // min..max-1; min when they are equal; when min > max, max+1..min.
        public static int Range(int minInclusive, int maxExclusive)
        {
            long span = (long)maxExclusive - minInclusive;
            if (span == 0) return minInclusive;
            return span > 0 ? (int)(minInclusive + Next() % span) : (int)(minInclusive - Next() % -span);
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                double angle = value * 2.0 * Math.PI, r = Math.Sqrt(value);
                return new Vector2((float)(r * Math.Cos(angle)), (float)(r * Math.Sin(angle)));
            }
        }
        public static Vector3 onUnitSphere
        {
            get
            {
                double z = Range(-1f, 1f), angle = value * 2.0 * Math.PI, r = Math.Sqrt(Math.Max(0.0, 1.0 - z * z));
                return new Vector3((float)(r * Math.Cos(angle)), (float)(r * Math.Sin(angle)), (float)z);
            }
        }
        public static Vector3 insideUnitSphere => onUnitSphere * (float)Math.Pow(value, 1.0 / 3.0);
        // Uniformly distributed over all rotations.
        public static Quaternion rotation
        {
            get
            {
                double u1 = value, u2 = value * 2.0 * Math.PI, u3 = value * 2.0 * Math.PI, a = Math.Sqrt(1.0 - u1), b = Math.Sqrt(u1);
                return new Quaternion((float)(a * Math.Sin(u2)), (float)(a * Math.Cos(u2)), (float)(b * Math.Sin(u3)), (float)(b * Math.Cos(u3)));
            }
        }
        /// <summary>
        /// This stub returns the same draw as rotation, while in Unity rotationUniform is the
        /// rotation documented as uniform and rotation is not.
        /// </summary>
        public static Quaternion rotationUniform => rotation;
    }
}
