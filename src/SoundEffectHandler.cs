/*
 * Plays one-shot sound effects through a single AudioSource on a singleton object. Effects can be
 * given as a Resources name, a clip, or an index into soundClips. Each path ends in
 * PlaySoundEffect(AudioClip), which reads the sound preference on every call.
 */
using UnityEngine;
using System;

public class SoundEffectHandler : MonoBehaviour
{

    public static SoundEffectHandler Instance;

    public AudioClip[] soundClips;


    private AudioSource soundAudioSource;
    void Awake()
    {
        if (Instance != null)
        {
            Destroy(this.gameObject);
        }
        else
        {
            Instance = this;
        }

        if (soundAudioSource == null)
        {
            // An AudioSource already on the object is reused; otherwise one is added.
            soundAudioSource = this.gameObject.GetComponent<AudioSource>();

            if (soundAudioSource == null)
            {
                soundAudioSource = this.gameObject.AddComponent<AudioSource>();
            }
        }

        soundAudioSource.playOnAwake = false;
    }

    public void PlaySoundEffect(string audioID)
    {
        // A name with no matching clip under Sounds/SFX plays nothing and raises no error.
        AudioClip audioClip = (AudioClip)Resources.Load("Sounds/SFX/" + audioID, typeof(AudioClip));

        if (audioClip != null)
        {
            PlaySoundEffect(audioClip);
        }
    }

    public void PlaySoundEffect(AudioClip clip)
    {
        // Read on each call, so a changed setting applies to the next effect. Any value other than
        // "true" mutes.
        string audioValue = GamePlayerPrefs.loadCustomPlayerData(GameData.GAME_DATA_PLAY_SOUND_KEY, "true");

        if (audioValue.Equals("true"))
        {
            soundAudioSource.PlayOneShot(clip);
        }
    }

    public void PlaySoundEffectByIndex(int clipsIndex)
    {
        // clipsIndex must lie within soundClips; empty slots are skipped.
        if (soundClips[clipsIndex] != null)
        {
            PlaySoundEffect(soundClips[clipsIndex]);
        }
    }
}
