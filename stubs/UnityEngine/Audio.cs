// The engine's stand-in: audio sources and clips that play nothing.

namespace UnityEngine
{
    public enum AudioType { WAV = 20, OGGVORBIS = 14 }

    public sealed class AudioClip : Object
    {
        internal float mfLength;

        internal AudioClip(string psName, float pfLength) { name = psName; mfLength = pfLength; }

        public float length => mfLength;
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
