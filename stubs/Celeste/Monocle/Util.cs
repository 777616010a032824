// Stand-in for the engine's helpers: Calc, Ease, Draw (not rendered), SimpleCurve, Camera and StateMachine.
using System;
using System.Globalization;
using Microsoft.Xna.Framework;

namespace Monocle;

public static class Calc
{
    public static Random Random = new Random();

    public static float NextFloat(this Random random) => (float)random.NextDouble();
    public static float NextFloat(this Random random, float max) => random.NextFloat() * max;
    public static float NextAngle(this Random random) => random.NextFloat() * MathF.PI * 2f;
    public static float Range(this Random random, float min, float max) => min + random.NextFloat(max - min);
    public static int Range(this Random random, int min, int max) => min + random.Next(max - min);
    public static T Choose<T>(this Random random, params T[] choices) => choices[random.Next(choices.Length)];

    public static float Approach(float val, float target, float maxMove) =>
        val > target ? Math.Max(val - maxMove, target) : Math.Min(val + maxMove, target);

    public static float Clamp(float value, float min, float max) => Math.Min(Math.Max(value, min), max);
    public static float Map(float val, float min, float max, float newMin = 0f, float newMax = 1f) =>
        (val - min) / (max - min) * (newMax - newMin) + newMin;
    public static float ClampedMap(float val, float min, float max, float newMin = 0f, float newMax = 1f) =>
        MathHelper.Clamp((val - min) / (max - min), 0f, 1f) * (newMax - newMin) + newMin;
    public static float LerpClamp(float value1, float value2, float lerp) => MathHelper.Lerp(value1, value2, MathHelper.Clamp(lerp, 0f, 1f));

    public static Vector2 AngleToVector(float angleRadians, float length) =>
        new(MathF.Cos(angleRadians) * length, MathF.Sin(angleRadians) * length);
    public static Vector2 Perpendicular(this Vector2 vector) => new(-vector.Y, vector.X);
    public static Vector2 Floor(this Vector2 val) => new(MathF.Floor(val.X), MathF.Floor(val.Y));

    public static Color HexToColor(string hex)
    {
        hex = hex.TrimStart('#');
        uint value = uint.Parse(hex.Substring(0, 6), NumberStyles.HexNumber);
        return new Color((int)(value >> 16) & 255, (int)(value >> 8) & 255, (int)value & 255);
    }
}

public static class Ease
{
    public delegate float Easer(float t);

    public static readonly Easer SineOut = t => MathF.Sin(t * MathF.PI / 2f);
    public static readonly Easer SineInOut = t => -(MathF.Cos(MathF.PI * t) - 1f) / 2f;
    public static readonly Easer CubeIn = t => t * t * t;
    public static readonly Easer CubeOut = Invert(CubeIn);
    public static readonly Easer CubeInOut = Follow(CubeIn, CubeOut);
    public static readonly Easer ExpoIn = t => t <= 0f ? 0f : MathF.Pow(2f, 10f * (t - 1f));
    public static readonly Easer ExpoOut = Invert(ExpoIn);
    public static readonly Easer ExpoInOut = Follow(ExpoIn, ExpoOut);

    public static Easer Invert(Easer easer) => t => 1f - easer(1f - t);
    public static Easer Follow(Easer first, Easer second) => t => t <= 0.5f ? first(t * 2f) / 2f : second(t * 2f - 1f) / 2f + 0.5f;
}

/// <summary>Drawing is not rendered by the stand-in.</summary>
public static class Draw
{
    public static void Line(Vector2 start, Vector2 end, Color color) { }
    public static void Rect(Rectangle rect, Color color) { }
    public static void HollowRect(Vector2 position, float width, float height, Color color) { }
    public static void Point(Vector2 at, Color color) { }
}

/// <summary>A quadratic Bézier curve.</summary>
public struct SimpleCurve
{
    public Vector2 Begin, End, Control;

    public SimpleCurve(Vector2 begin, Vector2 end, Vector2 control)
    {
        Begin = begin;
        End = end;
        Control = control;
    }

    public Vector2 GetPoint(float percent)
    {
        float reverse = 1f - percent;
        return reverse * reverse * Begin + 2f * reverse * percent * Control + percent * percent * End;
    }
}

public class Camera
{
    public Vector2 position;
    public Vector2 Position { get => position; set => position = value; }
}

public class StateMachine : Component
{
    private int state;
    public bool Locked;

    /// <summary>
    /// Monocle's StateMachine takes a state count and is built active so it can run per-state
    /// update callbacks; this one takes no arguments, is built inactive and keeps no callbacks.
    /// </summary>
    public StateMachine() : base(false, false) { }

    public int State
    {
        get => state;
        // A set here only stores the value when not Locked; Monocle's setter also skips an
        // unchanged value and runs the old state's end callback and the new state's begin
        // callback.
        set
        {
            if (!Locked)
                state = value;
        }
    }
}
