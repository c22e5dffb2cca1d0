// Stand-in for the engine's audio (UnityEngine, UnityEngine.Audio): nothing is heard. A source
// keeps its clip and the clips it played, and plays for the clip's length. Not the engine itself.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float pitch = 1f;
        [NonSerialized] double playingUntil;
        /// <summary>Every clip played, for the host to read.</summary>
        [NonSerialized] public readonly List<AudioClip> played = new List<AudioClip>();

        public bool isPlaying => Time.unscaledTime < playingUntil;

        public void Play()
        {
            if (clip == null) return;
            played.Add(clip);
            playingUntil = Time.unscaledTime + clip.length;
        }

        public void Stop() => playingUntil = 0;

        public void PlayOneShot(AudioClip oneShot)
        {
            if (oneShot != null) played.Add(oneShot);
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
    }
}
