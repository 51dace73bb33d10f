/*
 * Plays one-shot sound effects through the AudioSource on the same GameObject and keeps an on/off
 * setting in PlayerPrefs under "SoundEffects". Awake loads the setting, with on as the default,
 * and publishes the static ins reference. Each play method checks the flag first, and the two
 * toggle methods update both the flag and the saved value.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour
{
    public AudioClip countPrizeSound;
    public AudioClip singleCoinSound;
    public AudioClip buttonClickSound;
    public AudioClip bonusSound;
    public AudioClip zombieHitSound;
    public AudioClip crashSound;

    bool bSoundEffectsEnabled;

    AudioSource audioSource;

    /// <summary>
    /// Set in Awake, so the instance that woke last wins.
    /// </summary>
    public static SoundManager ins;

    void Awake()
    {
        ins = this;

        audioSource = GetComponent<AudioSource>();

        // Any stored value other than 1 counts as disabled.
        int bSoundEffects = PlayerPrefs.GetInt("SoundEffects", 1);
        bSoundEffectsEnabled = bSoundEffects == 1 ? true : false;
    }

    void Start()
    {
        
    }

    public void playSound(AudioClip sound)
    {
        if (!soundEffectsEnabled())
        {
            return;
        }
        // PlayOneShot lets clips overlap instead of cutting each other off.
        audioSource.PlayOneShot(sound);
    }

    public void playCountPrizeSound()
    {
        if (!soundEffectsEnabled())
        {
            return;
        }
        audioSource.PlayOneShot(countPrizeSound);
    }

    public void playSingleCoinSound()
    {
        if (!soundEffectsEnabled())
        {
            return;
        }
        audioSource.PlayOneShot(singleCoinSound);
    }

    public void playButtonClickSound()
    {
        if (!soundEffectsEnabled())
        {
            return;
        }
        audioSource.PlayOneShot(buttonClickSound);
    }

    public void playBonusSound()
    {
        if (!soundEffectsEnabled())
        {
            return;
        }
        audioSource.PlayOneShot(bonusSound);
    }

    public void playSoundEffects()
    {
        bSoundEffectsEnabled = true;
        PlayerPrefs.SetInt("SoundEffects", 1);
        // Saving right away keeps the choice even if the app exits before PlayerPrefs would
        // otherwise be written.
        PlayerPrefs.Save();
    }

    public void stopSoundEffects()
    {
        bSoundEffectsEnabled = false;
        PlayerPrefs.SetInt("SoundEffects", 0);
        PlayerPrefs.Save();
    }

    public bool soundEffectsEnabled()
    {
        return bSoundEffectsEnabled;
    }
    
}
