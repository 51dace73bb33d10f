// Stand-in for the Unity engine's audio: nothing is heard. Sources keep their settings and know what they
// play and for how long.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; private set; }
        public int frequency { get; private set; }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, frequency = frequency, length = (float)lengthSamples / frequency };
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        float vol = 1f;
        public float pitch = 1f;
        public bool loop;
        public float minDistance = 1f;
        public float maxDistance = 500f;
        bool playing;
        float startTime;

        /// <summary>Clips started with PlayOneShot, newest last (not in Unity; tests read it).</summary>
        public readonly System.Collections.Generic.List<AudioClip> oneShots = new System.Collections.Generic.List<AudioClip>();

        public float volume { get { return vol; } set { vol = Mathf.Clamp01(value); } }
        public bool isPlaying { get { return playing && (loop || clip == null || Time.time - startTime < clip.length); } }
        public void Play() { playing = true; startTime = Time.time; }
        public void Stop() { playing = false; }
        public void PlayOneShot(AudioClip oneShotClip) { PlayOneShot(oneShotClip, 1f); }
        public void PlayOneShot(AudioClip oneShotClip, float volumeScale) { oneShots.Add(oneShotClip); }

        internal override void OnCloned() { oneShots.Clear(); }
    }

    public class AudioHighPassFilter : Behaviour
    {
        public float cutoffFrequency = 5000f;
        public float highpassResonanceQ = 1f;
    }
}
