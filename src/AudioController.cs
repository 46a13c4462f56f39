using System.Collections;
using UnityEngine;
using Mibelia;
using UnityEngine.Audio;

/// <summary>
/// Singleton class to allow static-like access to the AudioMixer parent
/// and play AudioClips.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class AudioController : MonoBehaviour
{
    public static AudioController instance;

    // Singleton access to the audio mixer to play sounds with.
    public static AudioMixer masterMixer;

    public AudioSource musicSource;

    #region Star Pitch

    float pitch;
    float lastStarTime;

    #endregion

    // Music clips
    AudioClip ambientMusic;
    AudioClip gameMusic;
    AudioClip idleMusic;
    AudioClip scoreMusic;

    Music currentMusic;
    float musicVolume = 0.15f;
    bool musicMute;
    bool idleMute = true;

    /// <summary>
    /// Keeps one instance alive across scene loads. Later duplicates destroy themselves before
    /// loading any clips.
    /// </summary>
    private void Awake()
    {
        //if the instance reference has not been set, yet, set it to this instance
        //this means that this is the first instance and the one that will be used from now on
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(this.gameObject);
        }
        // instance reference has already been set and this is not it, so let this instance destroy itself
        // this makes sure that only one AudioController exists at any given time
        else if (instance != this)
        {
            Destroy(this.gameObject);
            return;
        }

        //gets the mixer from the clip we have as a child.
        if (masterMixer == null)
        {
            if (!GetComponent<AudioSource>().outputAudioMixerGroup)
            {
                Debug.LogError("No Audio Mixer found");
            }
            else
            {
                masterMixer = GetComponent<AudioSource>().outputAudioMixerGroup.audioMixer;
            }
        }
        // get references
        if (musicSource == null)
        {
            musicSource = GetComponent<AudioSource>();
        }

        // load Audio Clips
        ambientMusic = Resources.Load<AudioClip>("Audio/Forest");
        gameMusic = Resources.Load<AudioClip>("Audio/Music/gamesong2");
        idleMusic = Resources.Load<AudioClip>("Audio/Music/music5");
        scoreMusic = Resources.Load<AudioClip>("Audio/Music/music2");

    }

    void Start()
    {
        if (musicSource && masterMixer)
        {
            musicSource.loop = true;
            // Mixer parameters are in decibels, so linear volumes go through 20 * log10. 0.5 gives
            // about -6 dB and 1 gives 0 dB.
            masterMixer.SetFloat("musicVol", Mathf.Log10(0.5f) * 20);
            masterMixer.SetFloat("sfxVol", Mathf.Log10(1f) * 20);
            // Master volume from the saved config replaces the default only when a config is
            // loaded.
            if (JSONHandler.instance != null && JSONHandler.instance.currentConfig != null)
            {
                UpdateAudioVolume(JSONHandler.instance.currentConfig.AudioSettings.masterVolume);
            }
        }
    }

    #region Public Methods

    /// <summary>
    /// Mutes the master volume group on the mixer.
    /// </summary>
    public void MuteMasterVolume()
    {
        if (masterMixer == null)
            return;

        // -80 dB acts as silence on the mixer.
        masterMixer.SetFloat("masterVolume", -80);
    }

    /// <summary>
    /// Unmutes the master volume group on the mixer.
    /// </summary>
    public void UnMuteMasterVolume()
    {
        if (masterMixer == null)
            return;

        masterMixer.SetFloat("masterVolume", 0);
    }

    /// <summary>
    /// Returns the star pitch from the currently stored amount. This has to be explicitly called to increment the internal counter when invoked.
    /// </summary>
    public float GetPitch()
    {

        // If more than 1s passed, reset star pitch to 0.9
        if (Time.time - lastStarTime > 1)
        {
            pitch = 0.9f;
        }
        // Else do the star pitch.
        else
        {
            // Stars less than a second apart raise the pitch by 0.02 each, e.g. 0.9, 0.92, 0.94.
            // Once it passes 1.2 it wraps to 0.9.
            pitch += 0.02f;

            if (pitch > 1.2f)
            {
                pitch = 0.9f;
            }
        }

        lastStarTime = Time.time;

        return pitch;
    }

    /// <summary>
    /// Updates the injected volume.
    /// </summary>
    /// <param name="volumeAmount"> Value between 0 and 1. Lesser than 0 or more than 1 will be clamped between the two </param>
    public void UpdateAudioVolume(float volumeAmount)
    {
        // Log10 of zero is negative infinity, so zero or less becomes 0.0001, and 20 *
        // log10(0.0001) = -80 dB.
        if (volumeAmount <= 0)
        {
            volumeAmount = 0.0001f; // ~80dB
        }

        if (volumeAmount > 1)
        {
            volumeAmount = 1f;
        }

        masterMixer.SetFloat("masterVolume", Mathf.Log10(volumeAmount) * 20);

    }

    /// <summary>
    /// Sets the idle music to be silent
    /// </summary>
    public void SetIdleMute(bool mute)
    {
        idleMute = mute;
    }

    /// <summary>
    /// Sets the currently playing music.
    /// </summary>
    public void ChangeMusicTo(Music music)
    {

        // Asking for the current music again is ignored, so the clip keeps playing instead of
        // restarting.
        if (currentMusic == music)
        {
            return;
        }

        currentMusic = music;

        // Any music change first fades a muted music group back in.
        if (musicMute) UnMuteMusic();

        switch (music)
        {
            case Music.None:
                musicSource.Stop();
                break;

            case Music.Game:
                musicSource.Stop();
                // A cognitive difficulty of 0.4 or less plays the ambient track instead of the
                // game song.
                if (MibevikData.Difficulty.cognitiveDifficulty <= 0.4f)
                {
                    musicSource.clip = ambientMusic;
                }
                else
                {
                    musicSource.clip = gameMusic;
                }
                musicSource.Play();
                break;

            case Music.Idle:
                musicSource.Stop();
                // currentMusic still becomes Idle here. Calling ChangeMusicTo(Idle) again after
                // SetIdleMute(false) returns early without playing.
                if (!idleMute)
                {
                    musicSource.clip = idleMusic;
                    musicSource.Play();
                }
                break;

            case Music.Score:
                musicSource.Stop();
                musicSource.clip = scoreMusic;
                musicSource.Play();
                break;

            default:
                break;
        }
    }

    public void MuteMusic()
    {
        if (musicMute == true)
        {
            return;
        }

        musicMute = true;

        // Stopping a running fade first keeps a mute fade and an unmute fade from writing musicVol
        // at the same time.
        StopAllCoroutines();
        StartCoroutine(MusicMuted(true));
    }

    public void UnMuteMusic()
    {
        if (musicMute == false)
        {
            return;
        }

        musicMute = false;

        StopAllCoroutines();
        StartCoroutine(MusicMuted(false));
    }

    /// <summary>
    /// Fades musicVol over about one second between silence and musicVolume, then sets the exact
    /// end value. 0.15 is about -16.5 dB.
    /// </summary>
    IEnumerator MusicMuted(bool muted)
    {
        float timer = 0;

        if (muted)
        {
            // Fade Music down
            while (timer < 1)
            {
                masterMixer.SetFloat("musicVol", Mathf.Log10(musicVolume - (timer * musicVolume)) * 20);
                timer += Time.deltaTime;
                yield return null;
            }
            // The last loop step stays above silence, so -80 is set explicitly.
            masterMixer.SetFloat("musicVol", -80);
        }
        else
        {
            // Fade Music Up
            while (timer < 1)
            {
                timer += Time.deltaTime;
                masterMixer.SetFloat("musicVol", Mathf.Log10(timer * musicVolume) * 20);
                yield return null;
            }
            masterMixer.SetFloat("musicVol", Mathf.Log10(musicVolume) * 20);
        }

    }

    /// <summary>
    /// Returns the length of the audio clip played.
    /// </summary>
    public float PlayLocalizedVoice(string voice)
    {
        // An empty name, voice instructions turned off, or no localized clip all return 0 as the
        // length.
        if (voice == null || voice.Length == 0)
        {
            return 0; // No error needed.
        }

        if (MibevikData.Difficulty.enableVoiceInstructions == false)
        {
            return 0;
        }

        AudioClip clip = LocalizationManager.instance.GetLocalizedClip(voice);

        if (clip == null)
        {
            return 0;
        }

        PlayClip2d(clip, 1f);
        return clip.length;
    }

    #endregion

    #region Public Static Methods

    /// <summary>
    /// Plays a clip at a defined position in the world. Useful for sound effects and voices.
    /// </summary>
    public static AudioSource PlayClipAt(AudioClip clip, Vector3 pos, float volume = 1, float pitch = 1)
    {
        GameObject tempGO = new GameObject("TempAudio");
        tempGO.transform.position = pos;
        AudioSource audioSource = tempGO.AddComponent<AudioSource>();
        // Routes through the first mixer group matching "Sound". The temporary object is destroyed
        // after the clip's length has passed.
        audioSource.outputAudioMixerGroup = masterMixer.FindMatchingGroups("Sound")[0];
        audioSource.clip = clip;
        audioSource.volume = volume;
        audioSource.pitch = pitch;
        audioSource.Play();
        Destroy(tempGO, clip.length);
        return audioSource;
    }

    /// <summary>
    /// Plays a clip statically. Useful for music.
    /// </summary>
    public static AudioSource PlayClip2d(AudioClip clip, float volume)
    {

        // Plays as a one-shot on the UIController's AudioSource, so overlapping clips don't cut
        // each other off. StopClip2d stops that same source.
        AudioSource source = UIController.instance.GetComponent<AudioSource>();
        source.PlayOneShot(clip, volume);
        return null;

    }

    /// <summary>
    /// Stop clip on static Source.
    /// </summary>
    public static void StopClip2d()
    {
        UIController.instance.GetComponent<AudioSource>().Stop();
    }

    #endregion
}
