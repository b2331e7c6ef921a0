/*
 * Plays looping background music by crossfading between two AudioSources kept in a stack of idle
 * sources. The Instance accessor creates a GameObject hosting the handler when none exists, and
 * Awake keeps only the first instance. Start fills the pool and reads the saved music preference.
 * changeBGMusic by ID loads a clip from Resources or from an asset bundle. The clip overload then
 * fades the old source out, returns it to the pool when that fade completes, and fades a popped
 * source in after a delay. updateBGMusicStatus fades the active source up or down to match the
 * preference.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// A BackgroundMusic AudioManager that crossfades between track when requested
/// </summary>

public class BGMusicHandler : MonoBehaviour
{
    /// <summary>
    /// Sources that are not playing. A source comes back here only when its fade-out completes, so
    /// rapid changes can empty the pool.
    /// </summary>
    private Stack<AudioSource> idleTracks = new Stack<AudioSource>();

    /// <summary>
    /// Source fading in or playing the current music, or null when no music is set.
    /// </summary>
    private AudioSource activeTrack;
    private const int NUMBER_OF_TRACK = 2;
    public float FadeDuration = 4f;
    /// <summary>
    /// Overlap of the two fades. With FadeDuration 4 and CrossDuration 1, the new track starts
    /// fading in 3 seconds after the old one starts fading out.
    /// </summary>
    public float CrossDuration = 1.0f;

    /// <summary>
    /// Name of the active clip, compared by changeBGMusic(String) against the requested ID to skip
    /// repeat requests.
    /// </summary>
    [SerializeField]
    [ReadOnlyAttribute]
    private string currentMusicID=string.Empty;

    private bool soundOn;


    static BGMusicHandler instance;

    public static BGMusicHandler Instance
    {
        get
        {
            if (instance == null)
            {
                // With no handler in the scene, one is created on first access, and its Start then
                // builds the source pool.
                var handler = new GameObject();
                handler.name = "BGMusicHandler";
                instance = handler.AddComponent<BGMusicHandler>();
            }

            return instance;
        }

    }

    /// <summary>
    /// Called when the script is being loaded. Keeps a single instance.
    /// </summary>
    void Awake()
    {

        if (instance == null)
        {
            instance = this;
        }
        else
        {
            // Destroy(this) removes only this duplicate component; its GameObject stays.
            Destroy(this);
        }
    }

    void Start()
    {
        // Two sources let one fade out while the other fades in.
        for (int i = 0; i < NUMBER_OF_TRACK; i++)
        {
            idleTracks.Push(gameObject.AddComponent<AudioSource>());
        }

        updateBGMusicStatus();
    }


    /// <summary>
    /// Update the BG music state should it be on/off
    /// </summary>

    public void updateBGMusicStatus()
    {
        string audioValue = GamePlayerPrefs.loadCustomPlayerData(
            GameData.GAME_DATA_PLAY_MUSIC_KEY, "true");


        // Any stored value other than exactly "true" counts as music off.
        soundOn = audioValue.Equals("true");


        if (activeTrack != null)
        {
            if (soundOn)
            {
                // DOKill stops any running volume tween so this fade is the only one acting on the
                // source.
                activeTrack.DOKill();
                activeTrack.DOFade(1.0f, FadeDuration);
            }
            else
            {
                activeTrack.DOKill();
                activeTrack.DOFade(0.0f, FadeDuration);

            }
        }
    }


    /// <summary>
    /// Plays Background AudioClip using AudioID
    /// </summary>
    /// <param name="musicID"></param>
    public void changeBGMusic(String musicID)
    {
        if (musicID == currentMusicID)
        {
            return;
        }
        // Resources is tried first, and the bundle named by bookMasterData is the fallback.
        AudioClip audioClip = (AudioClip)Resources.Load("Sounds/Music/" + musicID, typeof(AudioClip));
        if (audioClip == null)
        {
            // load object from AssetBundle
            if(GameData.accountData==null && Application.isEditor)
            {
                changeBGMusic((AudioClip)null);
                return;
            }

            audioClip = (AudioClip)AssetBundleManager.Instance.GetLoadedBundle(GameData.bookMasterData.bundle_name).LoadAsset(musicID, typeof(AudioClip));

        }
        changeBGMusic(audioClip);
    }


    /// <summary>
    /// Changes the BG music using AudioClip. By performing a crossfade transition of an idle AudioSource.
    /// </summary>
    /// <param name="bgMusicClip"></param>
    public void changeBGMusic(AudioClip bgMusicClip)
    {

        if (activeTrack != null && bgMusicClip == activeTrack.clip)
        {
            return;
        }


        float delayBeforePlay = 0.0f;
        if (activeTrack != null)
        {
            AudioSource previousTrack = activeTrack;
            previousTrack.DOKill();

            // The delay is clamped to zero when CrossDuration exceeds FadeDuration.
            delayBeforePlay = FadeDuration - CrossDuration;
            delayBeforePlay = delayBeforePlay < 0 ? 0 : delayBeforePlay;
            // The lambda holds previousTrack, so the right source is stopped and pooled even after
            // activeTrack has changed.
            previousTrack.DOFade(.0f, FadeDuration).OnComplete(() =>
            {
                previousTrack.Stop();
                idleTracks.Push(previousTrack);
            });
        }
        // Cleared before the checks below, so a null clip or an empty pool leaves silence with no
        // current ID.
        currentMusicID = string.Empty;
        activeTrack = null;

        if (bgMusicClip == null)
        {
            return;
        }

        if (idleTracks.Count <= 0)
        {
            Debug.LogWarning("BGM Changes too fast, trackpool is out of track!");
            return;
        }
        currentMusicID = bgMusicClip.name;
        activeTrack = idleTracks.Pop();

        if (activeTrack == null)
        {
            return;
        }

        activeTrack.clip = bgMusicClip;
        activeTrack.loop = true;
        // The source starts silent and stays at zero while sound is off, until updateBGMusicStatus
        // fades it up.
        activeTrack.volume = 0.0f;

        activeTrack.Play();
        if (soundOn)
        {
            activeTrack.DOFade(1.0f, FadeDuration).SetDelay(delayBeforePlay);
        }
    }

}
