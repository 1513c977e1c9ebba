// Stand-in for Unity's UnityEngine Mathf and Random (the engine is not available here).
using System;

namespace UnityEngine;

public static class Mathf
{
    public const float PI = (float)Math.PI;
    public const float Deg2Rad = PI * 2f / 360f;
    public const float Rad2Deg = 1f / Deg2Rad;
    public static readonly float Epsilon = float.Epsilon;

    public static float Abs(float f) => Math.Abs(f);

    // Unlike Math.Sign, returns 1 for zero.
    public static float Sign(float f) => f >= 0f ? 1f : -1f;

    public static float Clamp(float value, float min, float max)
    {
        if (value < min) return min;
        if (value > max) return max;
        return value;
    }

    public static int Clamp(int value, int min, int max)
    {
        if (value < min) return min;
        if (value > max) return max;
        return value;
    }

    public static float Clamp01(float value) => Clamp(value, 0f, 1f);

    public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);

    public static float Min(float a, float b) => a < b ? a : b;
    public static float Max(float a, float b) => a > b ? a : b;
    public static int Max(int a, int b) => a > b ? a : b;

    public static float Round(float f) { return (float)Math.Round(f); } // banker's rounding, as Unity
    public static int FloorToInt(float f) => (int)Math.Floor(f);
    public static int RoundToInt(float f) => (int)Math.Round(f);

    public static float Pow(float f, float p) => (float)Math.Pow(f, p);
    public static float Sqrt(float f) => (float)Math.Sqrt(f);
    public static float Sin(float f) => (float)Math.Sin(f);
    public static float Cos(float f) => (float)Math.Cos(f);
    public static float Acos(float f) => (float)Math.Acos(f);
    public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);

    public static float MoveTowards(float current, float target, float maxDelta)
    {
        if (Math.Abs(target - current) <= maxDelta)
            return target;
        return current + Sign(target - current) * maxDelta;
    }

    // Wraps t into 0..length.
    public static float Repeat(float t, float length)
    {
        return Clamp(t - (float)Math.Floor(t / length) * length, 0f, length);
    }

    // Shortest signed difference between two angles in degrees (-180..180].
    public static float DeltaAngle(float current, float target)
    {
        float delta = Repeat(target - current, 360f);
        if (delta > 180f)
            delta -= 360f;
        return delta;
    }
}

// Seeded with 0 at start so runs repeat; InitState re-seeds.
public static class Random
{
    static System.Random rng = new System.Random(0);

    public static void InitState(int seed) { rng = new System.Random(seed); }

    // 0..1 inclusive.
    public static float value => rng.Next(0, 16777217) / 16777216f;

    // max inclusive.
    public static float Range(float min, float max) => min + (max - min) * value;

    // max exclusive; returns min if max <= min.
    public static int Range(int min, int max)
    {
        if (max <= min)
            return min;
        return rng.Next(min, max);
    }
}
