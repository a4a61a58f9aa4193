// Stand-in for Unity's audio (AudioSource, AudioClip, AudioListener), its ParticleSystem and UI Image.
// There is no sound device or renderer: each keeps what it plays or shows, for the host to read.
// Written here from the game's calls; it is not Unity's code.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A sound asset. Here a named blank placeholder.
    /// </summary>
    public sealed class AudioClip : Object
    {
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name };
        }
    }

    /// <summary>
    /// Plays clips: what it plays and at what volume is kept, for the host to show.
    /// </summary>
    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public bool playOnAwake = true;
        public float volume = 1f;

        /// <summary>
        /// Host: each one-shot played, with its volume scale, oldest first.
        /// </summary>
        public readonly List<(AudioClip clip, float volumeScale)> oneShots = new List<(AudioClip, float)>();

        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = clip != null;
        }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            oneShots.Add((clip, volumeScale));
        }
    }

    public static class AudioListener
    {
        /// <summary>
        /// Scales every source's volume.
        /// </summary>
        public static float volume = 1f;
    }

    /// <summary>
    /// An effect that is playing or stopped.
    /// </summary>
    public sealed class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Color color = Color.white;
    }
}
