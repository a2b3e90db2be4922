// The engine's stand-in: audio sources and clips that play nothing.

namespace UnityEngine
{
    public enum AudioType { WAV = 20, OGGVORBIS = 14 }

    public sealed class AudioClip : Object
    {
        internal float mfLength;

        internal AudioClip(string psName, float pfLength) { name = psName; mfLength = pfLength; }

        public float length => mfLength;
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        /// <summary>The samples set on a clip that was made in code, interleaved by channel.</summary>
        internal float[] mafData;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip(name, lengthSamples / (float)frequency)
            {
                samples = lengthSamples, channels = channels, frequency = frequency, mafData = new float[lengthSamples * channels]
            };
        }

        /// <summary>Kept from offsetSamples on, going round to the clip's start past its end.</summary>
        public bool SetData(float[] data, int offsetSamples)
        {
            if (mafData == null || data == null || mafData.Length == 0) return false;
            int liAt = offsetSamples * channels;
            for (int i = 0; i < data.Length; i++) mafData[(liAt + i) % mafData.Length] = data[i];
            return true;
        }
    }

    public static class AudioSettings
    {
        /// <summary>The mixer's rate; the stand-in plays nothing, so it is the common one.</summary>
        public static int outputSampleRate => 48000;
    }

    /// <summary>A sound source that plays nothing; it counts as playing for the clip's length.</summary>
    public sealed class AudioSource : Behaviour
    {
        double mdStartedAt = -1.0;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float volume { get; set; } = 1f;
        public float spatialBlend { get; set; }

        public bool isPlaying
        {
            get
            {
                if (mdStartedAt < 0.0 || clip == null || !isActiveAndEnabled) return false;
                return loop || Time.realtimeSinceStartupAsDouble - mdStartedAt < clip.length;
            }
        }

        public void Play() { mdStartedAt = Time.realtimeSinceStartupAsDouble; }
        public void Stop() { mdStartedAt = -1.0; }
    }

    public sealed class AudioListener : Behaviour { }
}
