// Stand-in for the Unity engine: the maths that the scripts call.
using System;

namespace UnityEngine
{
    public static class Mathf
    {
        // Halves round to the even number, as Unity's does.
        public static int RoundToInt(float f)
        {
            return (int)Math.Round(f);
        }

        public static int Clamp(int value, int min, int max)
        {
            // Math.Clamp throws when min exceeds max, unlike Unity's Clamp, which returns a value
            // instead.
            return Math.Clamp(value, min, max);
        }

        public static float Clamp(float value, float min, float max)
        {
            return Math.Clamp(value, min, max);
        }

        public static float Clamp01(float value)
        {
            return Math.Clamp(value, 0f, 1f);
        }

        public static int Min(int a, int b)
        {
            return Math.Min(a, b);
        }

        public static int Max(int a, int b)
        {
            return Math.Max(a, b);
        }

        public static float Max(float a, float b)
        {
            return Math.Max(a, b);
        }

        public static float Max(params float[] values)
        {
            // An empty array throws here, unlike Unity, which returns 0.
            float max = values [0];
            foreach (var value in values)
            {
                max = Math.Max(max, value);
            }
            return max;
        }

        public static float Abs(float f)
        {
            return Math.Abs(f);
        }

        public static float Pow(float f, float p)
        {
            return (float)Math.Pow(f, p);
        }

        // Hermite interpolation between from and to.
        public static float SmoothStep(float from, float to, float t)
        {
            t = Clamp01(t);
            t = -2f * t * t * t + 3f * t * t;
            return to * t + from * (1f - t);
        }
    }
}
