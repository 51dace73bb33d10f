using UnityEngine;

/// <summary>
/// Makes the car sounds: each is an AudioSource on its own child object of the car.
/// </summary>
public class AudioSourceManager : MonoBehaviour
{
    public static AudioSourceManager ins;

    void Awake()
    {
        ins = this;
    }

    /// <summary>
    /// Makes a child of go called audioName holding an AudioSource so set; with destroyAfterFinished
    /// the child is destroyed after the clip's length, so clip must be set then.
    /// </summary>
    public AudioSource NewAudioSource(GameObject go, string audioName, float minDistance, float maxDistance, float volume, AudioClip clip, bool loop, bool playNow, bool destroyAfterFinished)
    {
        GameObject audioSourceObject = new GameObject(audioName);
        audioSourceObject.transform.SetParent(go.transform, false);

        AudioSource source = audioSourceObject.AddComponent<AudioSource>();
        source.minDistance = minDistance;
        source.maxDistance = maxDistance;
        source.volume = volume;
        source.clip = clip;
        source.loop = loop;

        if (playNow)
        {
            source.Play();
        }

        if (destroyAfterFinished)
        {
            Destroy(audioSourceObject, clip.length);
        }

        return source;
    }

    public void NewHighPassFilter(AudioSource source, float frequency, int level)
    {
        AudioHighPassFilter highPassFilter = source.gameObject.AddComponent<AudioHighPassFilter>();
        highPassFilter.cutoffFrequency = frequency;
        highPassFilter.highpassResonanceQ = level;
    }
}
