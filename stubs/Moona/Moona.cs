// Stand-in for Moona, the sound designer's audio plug-in: nothing is heard. An MObject is a sound as authored (its
// length and loop count); playing it gives an MHandle that keeps where it plays, its volume and input parameter,
// and plays until stopped (after the fade) or until the sound has run its passes. MRtpcManager keeps RTPC values.
using System;
using System.Collections.Generic;
using UnityEngine;

public class MObject : ScriptableObject
{
    public float length = 1f; // seconds, one pass
    public int loops;         // passes after the first; -1 = loops endlessly

    // loops: -1 keeps the authored count. dopplerScale and reverb only colour how it would sound.
    public MHandle Play(Vector3 position, float loops = -1f, float dopplerScale = 1f, float reverb = 0f) { return new MHandle(this, position, null, loops); }
    public MHandle Play(Transform parent, float loops = -1f, float dopplerScale = 1f, float reverb = 0f) { return new MHandle(this, parent.position, parent, loops); }
    public MHandle Play2D(float pan = 0f, float loops = -1f, float dopplerScale = 1f, float reverb = 0f) { return new MHandle(this, Vector3.zero, null, loops); }
}

public class MHandle
{
    readonly float endsAt;
    float stopAt = float.PositiveInfinity;
    readonly Vector3 startPosition;
    readonly Transform parent;
    public readonly MObject sound;
    public float volume { get; private set; }
    public float InputParameter { get; set; }

    internal MHandle(MObject sound, Vector3 position, Transform parent, float loops)
    {
        this.sound = sound; startPosition = position; this.parent = parent;
        volume = 1f;
        int passes = loops >= 0 ? (int)loops : sound.loops;
        endsAt = passes < 0 ? float.PositiveInfinity : Time.unscaledTime + sound.length * (passes + 1);
    }

    // A sound played on a transform follows it (while the transform lives).
    public Vector3 position { get { return parent != null ? parent.position : startPosition; } }
    public bool isPlaying { get { float now = Time.unscaledTime; return now < endsAt && now < stopAt; } }

    // fade: seconds to fade out; below zero, the sound's own (none here): it stops at once.
    public void Stop(float fade = -1f) { stopAt = Math.Min(stopAt, Time.unscaledTime + Math.Max(0f, fade)); }
    public void SetVolume(float volume) { this.volume = volume; }
}

namespace Moona
{
    public static class MRtpcManager
    {
        static readonly Dictionary<uint, float> values = new Dictionary<uint, float>();
        public static void SetRtpc(uint id, float value) { values[id] = value; }
        public static float GetRtpc(uint id) { float v; values.TryGetValue(id, out v); return v; }
    }
}
