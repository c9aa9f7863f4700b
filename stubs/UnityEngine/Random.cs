// Stand-in for the Unity engine: Random, one deterministic xorshift128 generator shared by the whole game.
using System;

namespace UnityEngine
{
    public static class Random
    {
        static uint sx, sy, sz, sw;

        /// Seeded from UNITY_RANDOM_SEED when set, else from the time at startup.
        static Random()
        {
            int s;
            string env = Environment.GetEnvironmentVariable("UNITY_RANDOM_SEED");
            if (env == null || !int.TryParse(env, out s)) s = (int)(DateTime.UtcNow.Ticks & 0x7fffffff);
            seed = s;
        }

        /// Read, the generator's current state (it moves on as numbers are drawn); set, it restarts the sequence, the
        /// same seed giving the same numbers in every process.
        public static int seed
        {
            get { return (int)((sx ^ sw) & 0x7fffffffu); }
            set
            {
                sx = (uint)value;
                sy = sx * 1812433253u + 1u;
                sz = sy * 1812433253u + 1u;
                sw = sz * 1812433253u + 1u;
                if ((sx | sy | sz | sw) == 0) sw = 1u;
            }
        }

        static uint Next()
        {
            uint t = sx ^ (sx << 11);
            sx = sy; sy = sz; sz = sw;
            sw = sw ^ (sw >> 19) ^ t ^ (t >> 8);
            return sw;
        }

        /// A number in [0,1], both ends included.
        public static float value { get { return (Next() & 0x7fffffu) / 8388607f; } }

        /// A number in [min,max); min when max <= min.
        public static int Range(int min, int max)
        {
            if (max <= min) return min;
            return (int)(min + (long)(Next() % (uint)((long)max - min)));
        }

        /// A number in [min,max], both ends included.
        public static float Range(float min, float max) { return min + (max - min) * value; }

        /// A point uniformly inside the circle of radius 1.
        public static Vector2 insideUnitCircle
        {
            get
            {
                float a = value * 2f * Mathf.PI, r = Mathf.Sqrt(value);
                return new Vector2(r * Mathf.Cos(a), r * Mathf.Sin(a));
            }
        }

        /// A point uniformly inside the sphere of radius 1.
        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 p;
                do p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                while (p.sqrMagnitude > 1f);
                return p;
            }
        }

        /// A uniformly random rotation.
        public static Quaternion rotation
        {
            get
            {
                float u1 = value, u2 = value * 2f * Mathf.PI, u3 = value * 2f * Mathf.PI;
                float a = Mathf.Sqrt(1f - u1), b = Mathf.Sqrt(u1);
                return new Quaternion(a * Mathf.Sin(u2), a * Mathf.Cos(u2), b * Mathf.Sin(u3), b * Mathf.Cos(u3));
            }
        }
    }
}
