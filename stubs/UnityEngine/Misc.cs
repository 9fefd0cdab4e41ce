// Stand-in for Unity's small services: Random (seeded, so runs repeat), LayerMask and the project's layer names,
// AnimationCurve/Keyframe, Application, Input (keyboard keys the scripts poll), GeometryUtility.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Random
    {
        /// <summary>
        /// Seeded with 0, so every run repeats the same sequence; Unity seeds its generator
        /// differently at each start unless InitState is called.
        /// </summary>
        static System.Random rng = new System.Random(0);
        public static void InitState(int seed) { rng = new System.Random(seed); }
        /// <summary>
        /// The result can be 0 but never 1; Unity's value can also return 1.0.
        /// </summary>
        public static float value { get { return (float)rng.NextDouble(); } }
        /// <summary>
        /// max itself is never returned here, while Unity's float Range includes both ends.
        /// </summary>
        public static float Range(float min, float max) { return min + (float)rng.NextDouble() * (max - min); }
        public static int Range(int min, int max) { return max <= min ? min : rng.Next(min, max); }
        [Obsolete("Use Random.Range instead")] public static float RandomRange(float min, float max) { return Range(min, max); }
        [Obsolete("Use Random.Range instead")] public static int RandomRange(int min, int max) { return Range(min, max); }
        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f), a = Range(0f, 2 * Mathf.PI), r = Mathf.Sqrt(1 - z * z);
                return new Vector3(r * Mathf.Cos(a), r * Mathf.Sin(a), z);
            }
        }
        public static Vector3 insideUnitSphere { get { return onUnitSphere * Mathf.Pow(value, 1f / 3f); } }
        public static Vector2 insideUnitCircle
        {
            get { float a = Range(0f, 2 * Mathf.PI), r = Mathf.Sqrt(value); return new Vector2(r * Mathf.Cos(a), r * Mathf.Sin(a)); }
        }
        public static Quaternion rotation
        {
            get
            {
                // uniform over rotations (Shoemake)
                float u1 = value, u2 = value * 2 * Mathf.PI, u3 = value * 2 * Mathf.PI;
                float a = Mathf.Sqrt(1 - u1), b = Mathf.Sqrt(u1);
                return new Quaternion(a * Mathf.Sin(u2), a * Mathf.Cos(u2), b * Mathf.Sin(u3), b * Mathf.Cos(u3));
            }
        }
        public static Color ColorHSV() { return ColorHSV(0, 1, 0, 1, 0, 1); }
        public static Color ColorHSV(float hMin, float hMax, float sMin, float sMax, float vMin, float vMax)
        {
            return Color.HSVToRGB(Range(hMin, hMax), Range(sMin, sMax), Range(vMin, vMax));
        }
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask m) { return m.value; }
        public static implicit operator LayerMask(int v) { LayerMask m; m.value = v; return m; }
        public static int NameToLayer(string name) { return Array.IndexOf(Engine.Layers, name); }
    }


    [Serializable]
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = outTangent = 0; }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
        }
    }

    // Cubic Hermite between keys, clamped outside them, as Unity's default curve.
    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }
        public AnimationCurve() : this(new Keyframe[0]) { }
        public int length { get { return keys.Length; } }
        public Keyframe this[int i] { get { return keys[i]; } }
        public float Evaluate(float t)
        {
            if (keys.Length == 0) return 0;
            if (t <= keys[0].time) return keys[0].value;
            Keyframe last = keys[keys.Length - 1];
            if (t >= last.time) return last.value;
            int i = 1;
            while (keys[i].time < t) i++;
            Keyframe a = keys[i - 1], b = keys[i];
            float dt = b.time - a.time, s = (t - a.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2 * s3 - 3 * s2 + 1) * a.value + (s3 - 2 * s2 + s) * a.outTangent * dt
                + (-2 * s3 + 3 * s2) * b.value + (s3 - s2) * b.inTangent * dt;
        }
    }


    public static class Application
    {
        /// <summary>
        /// Always true here; Unity returns false in the editor when play mode is off.
        /// </summary>
        public static bool isPlaying { get { return true; } }
        // The player's own data folder on this machine.
        public static string persistentDataPath
        {
            get { Directory.CreateDirectory(Engine.DataPath); return Engine.DataPath; }
        }
        // Quitting is the start's to do: Engine.QuitRequested tells it.
        public static void Quit() { Engine.QuitRequested = true; }
    }

    public enum KeyCode { None = 0, Return = 13, Escape = 27, Space = 32, A = 97, I = 105, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276 }

    // Keyboard state set by the start per frame (Engine.PressKey); the game only polls a debug key.
    public static class Input
    {
        internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        internal static int downFrame;
        public static bool GetKeyDown(KeyCode key) { return downFrame == Time.frameCount && down.Contains(key); }
    }

    // The game window's size in pixels (the start may set it; nothing is shown).
    public static class Screen
    {
        public static int width = 1920, height = 1080;
    }

    public static class GeometryUtility
    {
        // Left, right, bottom, top, near, far planes of a camera's view, pointing inwards.
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            return CalculateFrustumPlanes(camera.projectionMatrix * camera.worldToCameraMatrix);
        }
        public static Plane[] CalculateFrustumPlanes(Matrix4x4 m)
        {
            Vector4 r0 = m.GetRow(0), r1 = m.GetRow(1), r2 = m.GetRow(2), r3 = m.GetRow(3);
            Vector4[] p = { r3 + r0, r3 - r0, r3 + r1, r3 - r1, r3 + r2, r3 - r2 };
            Plane[] planes = new Plane[6];
            for (int i = 0; i < 6; i++)
            {
                Vector3 n = p[i];
                float len = n.magnitude;
                planes[i] = new Plane(n, p[i].w / len);
            }
            return planes;
        }
        public static bool TestPlanesAABB(Plane[] planes, Bounds b)
        {
            foreach (Plane pl in planes)
            {
                Vector3 n = pl.normal, e = b.extents;
                float r = e.x * Math.Abs(n.x) + e.y * Math.Abs(n.y) + e.z * Math.Abs(n.z);
                if (pl.GetDistanceToPoint(b.center) < -r) return false;
            }
            return true;
        }
    }
}
