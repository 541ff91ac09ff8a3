// Stand-in for the Unity engine's audio classes (AudioSource, AudioClip, AudioListener), so the game builds and
// runs headless on .NET. No sound is made: a source only keeps its settings and when it was started, so isPlaying
// turns false once a non-looping clip has run its length.
using System;

namespace UnityEngine
{
    public enum FFTWindow { Rectangular, Triangle, Hamming, Hanning, Blackman, BlackmanHarris }

    public sealed class AudioClip : Object
    {
        internal float clipLength = 1f;
        internal AudioClip() { }
        internal AudioClip(string name, float length) { this.name = name; clipLength = length; }
        public float length { get { return clipLength; } }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool _3D, bool stream)
        {
            return new AudioClip(name, (float)lengthSamples / frequency);
        }
    }

    public class AudioSource : Behaviour
    {
        [NonSerialized] bool started;
        [NonSerialized] float startTime;
        float sourceVolume = 1f;

        public AudioClip clip { get; set; }
        public float volume { get { return sourceVolume; } set { sourceVolume = Mathf.Clamp01(value); } }
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }

        // True from Play until Stop, or until a non-looping clip's length (scaled by pitch) has passed.
        public bool isPlaying
        {
            get
            {
                if (!started || clip == null) return false;
                if (loop || pitch == 0f) return true;
                return Time.time - startTime < clip.length / Mathf.Abs(pitch);
            }
        }

        public void Play()
        {
            started = true;
            startTime = Time.time;
        }
        public void Stop() { started = false; }

        // There is no sound to analyse: the spectrum is silent.
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window)
        {
            Array.Clear(samples, 0, samples.Length);
        }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }
}
