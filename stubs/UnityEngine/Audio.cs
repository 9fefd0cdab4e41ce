// Stand-in for Unity's audio (AudioClip, AudioSource, UnityEngine.Audio's AudioMixer and AudioMixerGroup): nothing
// is heard. A source plays from Play until Stop or until its clip's length has passed on the unscaled clock (a looping
// source plays on); mixers keep their exposed values.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = frequency == 0 ? 0f : (float)lengthSamples / frequency };
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop, playOnAwake = true;
        bool playing, wakePending;
        float startedAt, wokeAt;

        public bool isPlaying
        {
            get
            {
                Wake();
                if (!playing || clip == null) return false;
                if (!loop && Time.unscaledTime - startedAt >= clip.length) playing = false;
                return playing;
            }
        }

        public void Play() { wakePending = false; if (clip == null) return; playing = true; startedAt = Time.unscaledTime; }
        public void Stop() { wakePending = playing = false; }

        // Play on awake: a source that comes alive or is enabled (made, cloned, activated) with playOnAwake and a clip
        // plays from that moment; whether it does is settled when it is first used, so that settings made right after
        // count. Going inactive or disabled stops it.
        internal override void OnAliveChanged(bool alive) { Changed(); }
        internal override void OnEnabledChanged() { Changed(); }
        internal override void AfterClone(Component original) { playing = false; }
        void Changed()
        {
            if (!isActiveAndEnabled) Stop();
            else if (!playing) { wakePending = true; wokeAt = Time.unscaledTime; }
        }
        void Wake()
        {
            if (!wakePending) return;
            wakePending = false;
            if (playOnAwake && clip != null && isActiveAndEnabled) { playing = true; startedAt = wokeAt; }
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();

        // An exposed parameter keeps what was set; one never set reads as missing (false), as an unexposed one does.
        public bool SetFloat(string name, float value) { values[name] = value; return true; }
        public bool GetFloat(string name, out float value) { return values.TryGetValue(name, out value); }
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer;
    }
}
