// Stand-in for Unity's ParticleSystem (+ the modules the game sets) and ParticleSystemRenderer: no particle is
// simulated or drawn. The system keeps its play state on the clock (a non-looping system ends after duration plus the
// longest start lifetime, its last particles live that long after Stop), and every module setting the game writes.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Only the two constant modes are defined here; Unity's enum also has Curve and TwoCurves, and
    /// MinMaxCurve in this stub holds no curve for them to use.
    /// </summary>
    public enum ParticleSystemCurveMode { Constant = 0, TwoConstants = 3 }

    public class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode;
            public float constantMin, constantMax;
            public MinMaxCurve(float constant) { mode = ParticleSystemCurveMode.Constant; constantMin = 0; constantMax = constant; }
            public MinMaxCurve(float min, float max) { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; }
            public float constant { get { return constantMax; } set { constantMax = value; } } // one value with constantMax, as Unity's
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        /// <summary>
        /// Holds a single colour only; Unity's MinMaxGradient also carries a mode, a second colour
        /// and gradients, none of which this stub keeps.
        /// </summary>
        public struct MinMaxGradient
        {
            public Color color;
            public MinMaxGradient(Color color) { this.color = color; }
            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        }

        /// <summary>
        /// Unity's Burst also carries cycleCount, repeatInterval and probability; this stub keeps
        /// only the time and count range, and since nothing is emitted, bursts have no effect on
        /// isPlaying or IsAlive.
        /// </summary>
        public struct Burst
        {
            public float time;
            public short minCount, maxCount;
            public Burst(float time, short count) { this.time = time; minCount = maxCount = count; }
        }

        // Module views: each writes straight into its system, as Unity's do.
        public struct MainModule
        {
            readonly ParticleSystem p;
            internal MainModule(ParticleSystem p) { this.p = p; }
            public float duration { get { return p.mDuration; } set { p.mDuration = value; } }
            public bool loop { get { return p.mLoop; } set { p.mLoop = value; } }
            public bool playOnAwake { get { return p.mPlayOnAwake; } set { p.mPlayOnAwake = value; } }
            public MinMaxCurve startLifetime { get { return p.mLifetime; } set { p.mLifetime = value; } }
            public MinMaxCurve startSize { get { return p.mSize; } set { p.mSize = value; } }
            public MinMaxCurve startSpeed { get { return p.mSpeed; } set { p.mSpeed = value; } }
            public MinMaxGradient startColor { get { return p.mColor; } set { p.mColor = value; } }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem p;
            internal EmissionModule(ParticleSystem p) { this.p = p; }
            public bool enabled { get { return p.mEmit; } set { p.mEmit = value; } }
            /// <summary>
            /// Stored but never read. With no particles simulated, the play state here depends only
            /// on duration, loop, playOnAwake and startLifetime; emission, rate and every other
            /// module setting leave isPlaying and IsAlive unchanged.
            /// </summary>
            public MinMaxCurve rate { get { return p.mRate; } set { p.mRate = value; } }
            public void SetBursts(Burst[] bursts) { p.mBursts = (Burst[])bursts.Clone(); }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem p;
            internal ShapeModule(ParticleSystem p) { this.p = p; }
            public Mesh mesh { get { return p.mShapeMesh; } set { p.mShapeMesh = value; } }
            public MeshRenderer meshRenderer { get { return p.mShapeRenderer; } set { p.mShapeRenderer = value; } }
        }

        public struct NoiseModule
        {
            readonly ParticleSystem p;
            internal NoiseModule(ParticleSystem p) { this.p = p; }
            public MinMaxCurve strength { get { return p.mNoiseX; } set { p.mNoiseX = p.mNoiseY = value; } }
            public MinMaxCurve strengthX { get { return p.mNoiseX; } set { p.mNoiseX = value; } }
            public MinMaxCurve strengthY { get { return p.mNoiseY; } set { p.mNoiseY = value; } }
            public MinMaxCurve scrollSpeed { get { return p.mScroll; } set { p.mScroll = value; } }
            public MinMaxCurve remapMultiplier { get { return p.mRemap; } set { p.mRemap = value; } }
            public float octaveScale { get { return p.mOctaveScale; } set { p.mOctaveScale = value; } }
            public float frequency { get { return p.mFrequency; } set { p.mFrequency = value; } }
        }

        public struct SizeOverLifetimeModule
        {
            readonly ParticleSystem p;
            internal SizeOverLifetimeModule(ParticleSystem p) { this.p = p; }
            public MinMaxCurve size { get { return p.mSizeOverLife; } set { p.mSizeOverLife = value; } }
        }

        public struct VelocityOverLifetimeModule
        {
            readonly ParticleSystem p;
            internal VelocityOverLifetimeModule(ParticleSystem p) { this.p = p; }
            public MinMaxCurve x { get { return p.mVelX; } set { p.mVelX = value; } }
            public MinMaxCurve y { get { return p.mVelY; } set { p.mVelY = value; } }
            public MinMaxCurve z { get { return p.mVelZ; } set { p.mVelZ = value; } }
        }

        // Settings (plain fields, so that Instantiate copies them).
        internal float mDuration = 5f, mOctaveScale = 0.5f, mFrequency = 0.5f;
        internal bool mLoop = true, mPlayOnAwake = true, mEmit = true;
        internal MinMaxCurve mLifetime = 5f, mSize = 1f, mSpeed = 5f, mRate = 10f, mNoiseX = 1f, mNoiseY = 1f, mScroll, mRemap = 1f,
            mSizeOverLife = 1f, mVelX, mVelY, mVelZ;
        internal MinMaxGradient mColor = Color.white;
        internal Burst[] mBursts = new Burst[0];
        internal Mesh mShapeMesh;
        internal MeshRenderer mShapeRenderer;

        // Play state: elapsed system time = acc (+ time since resumed while running).
        enum State { Stopped, Playing, Paused }
        State state;
        float acc, resumedAt, aliveUntil = float.NegativeInfinity, wokeAt;
        bool wakePending;

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public ShapeModule shape { get { return new ShapeModule(this); } }
        public NoiseModule noise { get { return new NoiseModule(this); } }
        public SizeOverLifetimeModule sizeOverLifetime { get { return new SizeOverLifetimeModule(this); } }
        public VelocityOverLifetimeModule velocityOverLifetime { get { return new VelocityOverLifetimeModule(this); } }

        // The older direct properties.
        public Color startColor { get { return mColor.color; } set { mColor = value; } }
        public float startLifetime { get { return mLifetime.constantMax; } set { mLifetime = value; } }
        public float emissionRate { get { return mRate.constantMax; } set { mRate = value; } }

        float Now { get { return Time.time; } }
        float Elapsed { get { return acc + (state == State.Playing ? Now - resumedAt : 0f); } }
        float Lifetime { get { return Math.Max(mLifetime.constantMin, mLifetime.constantMax); } }

        public bool isPlaying { get { Wake(); return state == State.Playing && (mLoop || Elapsed < mDuration + Lifetime); } }
        public bool IsAlive() { return IsAlive(true); }
        public bool IsAlive(bool withChildren)
        {
            foreach (ParticleSystem s in Systems(withChildren))
                if (s.isPlaying || s.state == State.Paused || s.Now < s.aliveUntil) return true;
            return false;
        }

        ParticleSystem[] Systems(bool withChildren)
        {
            ParticleSystem[] a = withChildren && gameObject != null ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
            foreach (ParticleSystem s in a) s.Wake();
            return a;
        }

        public void Play() { Play(true); }
        public void Play(bool withChildren)
        {
            foreach (ParticleSystem s in Systems(withChildren))
            {
                if (s.state == State.Playing && !s.isPlaying) s.End();
                if (s.state == State.Stopped) s.acc = 0;
                if (s.state != State.Playing) { s.state = State.Playing; s.resumedAt = s.Now; }
            }
        }
        void End() { aliveUntil = Now + Lifetime; state = State.Stopped; }

        public void Pause() { Pause(true); }
        public void Pause(bool withChildren)
        {
            foreach (ParticleSystem s in Systems(withChildren))
                if (s.state == State.Playing) { s.acc = s.Elapsed; s.state = State.Paused; }
        }

        public void Stop() { Stop(true); }
        public void Stop(bool withChildren)
        {
            foreach (ParticleSystem s in Systems(withChildren))
                if (s.state != State.Stopped) s.End();
        }

        public void Clear() { Clear(true); }
        public void Clear(bool withChildren) { foreach (ParticleSystem s in Systems(withChildren)) s.aliveUntil = float.NegativeInfinity; }

        // Moves the system's time on by t (from its start if restart) and leaves it paused, as Unity does.
        public void Simulate(float t) { Simulate(t, true, true); }
        public void Simulate(float t, bool withChildren) { Simulate(t, withChildren, true); }
        public void Simulate(float t, bool withChildren, bool restart)
        {
            foreach (ParticleSystem s in Systems(withChildren))
            {
                s.acc = (restart ? 0f : s.Elapsed) + t;
                s.state = State.Paused;
            }
        }

        // Play on awake: a system whose object comes alive (made, cloned or activated) with playOnAwake plays from that
        // moment; whether it does is settled when it is first used, so that settings made right after count.
        // An object going inactive stops and clears its system, as Unity's.
        internal override void OnAliveChanged(bool alive)
        {
            wakePending = alive;
            wokeAt = Now;
            if (!alive) { state = State.Stopped; aliveUntil = float.NegativeInfinity; }
        }
        internal override void AfterClone(Component original) { state = State.Stopped; aliveUntil = float.NegativeInfinity; }
        void Wake()
        {
            if (!wakePending) return;
            wakePending = false;
            if (mPlayOnAwake && state == State.Stopped) { state = State.Playing; acc = 0; resumedAt = wokeAt; }
        }
    }

    /// <summary>
    /// Only a mesh field exists here; Unity's ParticleSystemRenderer also has renderMode and many
    /// other settings that this stub lacks.
    /// </summary>
    public class ParticleSystemRenderer : Renderer
    {
        public Mesh mesh;
    }
}
