// Stand-in for the game's engine API: only the types and members that the mod uses.
namespace UnityEngine
{
    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float _x, float _y, float _z)
        {
            x = _x;
            y = _y;
            z = _z;
        }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;

        public Color(float _r, float _g, float _b)
        {
            r = _r;
            g = _g;
            b = _b;
        }

        public static Color grey => new Color(0.5f, 0.5f, 0.5f);

        public override string ToString() => System.FormattableString.Invariant($"RGB({r}, {g}, {b})");
    }

    /// <summary>
    /// The engine's clocks; the host sets them.
    /// </summary>
    public static class Time
    {
        public static float time;
        public static float realtimeSinceStartup;
    }

    public static class Mathf
    {
        public static float Max(float _a, float _b) => System.Math.Max(_a, _b);

        public static int Max(int _a, int _b) => System.Math.Max(_a, _b);

        /// <summary>
        /// Unlike Unity's Mathf.Clamp, which gives min or max without complaint, System.Math.Clamp
        /// throws ArgumentException when min is greater than max.
        /// </summary>
        public static float Clamp(float _value, float _min, float _max) => System.Math.Clamp(_value, _min, _max);

        public static float Sqrt(float _f) => System.MathF.Sqrt(_f);

        public static float Floor(float _f) => System.MathF.Floor(_f);

        public static int FloorToInt(float _f) => (int)System.MathF.Floor(_f);
    }

    public static class Debug
    {
        public static void Log(object _message)
        {
            global::Log.Out(_message?.ToString());
        }
    }

    public class AudioClip
    {
        public string name;
    }
}
