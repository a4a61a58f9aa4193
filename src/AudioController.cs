/*
 * Sets up three audio sources and drives them: ambient sound and music loop, while effects play as
 * overlapping one-shots. Start configures the sources, starts the ambient loop and the menu music,
 * then subscribes to the game controller's start and game-over events. Those events switch the
 * music through a fade coroutine and play the death sound. Other scripts reach the single instance
 * through the static Instance property to trigger effects or change volumes. Only one music fade
 * runs at a time, because starting a new one stops the previous one.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Contrôle le système audio du jeu.
/// Gère la musique, les bruits ambiants et les effets sonores.
/// </summary>
public class AudioController : MonoBehaviour
{
    [Header("Audio Sources")]
    [SerializeField] private AudioSource ambientSource;
    [SerializeField] private AudioSource musicSource;
    [SerializeField] private AudioSource sfxSource;

    [Header("Ambient")]
    [SerializeField] private AudioClip ambientClip;
    [SerializeField, Range(0f, 1f)] private float ambientVolume = 0.3f;

    [Header("Music")]
    [SerializeField] private AudioClip menuMusic;
    [SerializeField] private AudioClip gameMusic;
    [SerializeField, Range(0f, 1f)] private float musicVolume = 0.5f;
    [SerializeField] private float musicFadeDuration = 1f;

    [Header("SFX")]
    [SerializeField] private AudioClip damageClip;
    [SerializeField] private AudioClip bonusPickupClip;
    [SerializeField] private AudioClip buttonClickClip;
    [SerializeField] private AudioClip deathClip;
    [SerializeField] private AudioClip countdownTickClip;
    [SerializeField] private AudioClip countdownGoClip;
    [SerializeField, Range(0f, 1f)] private float sfxVolume = 1f;

    /// <summary>
    /// Set in Awake. A later duplicate destroys its own GameObject, so the first instance stays the
    /// one other scripts call.
    /// </summary>
    public static AudioController Instance { get; private set; }

    /// <summary>
    /// Handle of the running fade, kept so PlayMusic can stop it; the fade clears it when it
    /// completes.
    /// </summary>
    private Coroutine musicFadeCoroutine;

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    private void Start()
    {
        // Sources are configured before playback, so loop flags and volumes are already in place
        // when the first clips start.
        SetupAudioSources();
        PlayAmbient();
        PlayMenuMusic();

        // Subscription happens only if the game controller exists when Start runs; otherwise game
        // events never switch the music.
        if (GameController.Instance != null)
        {
            GameController.Instance.OnGameStart += OnGameStart;
            GameController.Instance.OnGameOver += OnGameOver;
        }
    }

    private void OnDestroy()
    {
        if (GameController.Instance != null)
        {
            GameController.Instance.OnGameStart -= OnGameStart;
            GameController.Instance.OnGameOver -= OnGameOver;
        }
    }

    private void SetupAudioSources()
    {
        if (ambientSource != null)
        {
            ambientSource.loop = true;
            ambientSource.playOnAwake = false;
            ambientSource.volume = ambientVolume;
        }

        if (musicSource != null)
        {
            musicSource.loop = true;
            musicSource.playOnAwake = false;
            musicSource.volume = musicVolume;
        }

        if (sfxSource != null)
        {
            sfxSource.loop = false;
            sfxSource.playOnAwake = false;
            sfxSource.volume = sfxVolume;
        }
    }

    #region Ambient

    private void PlayAmbient()
    {
        if (ambientSource == null || ambientClip == null) return;

        ambientSource.clip = ambientClip;
        ambientSource.Play();
    }

    #endregion

    #region Music

    private void PlayMenuMusic()
    {
        if (menuMusic != null)
        {
            PlayMusic(menuMusic);
        }
    }

    private void PlayGameMusic()
    {
        if (gameMusic != null)
        {
            PlayMusic(gameMusic);
        }
    }

    private void PlayMusic(AudioClip clip)
    {
        if (musicSource == null) return;

        // Stopping the old fade leaves the volume wherever it was. The new fade then fades out
        // from that level, so switching tracks mid-fade causes no jump.
        if (musicFadeCoroutine != null)
        {
            StopCoroutine(musicFadeCoroutine);
        }

        musicFadeCoroutine = StartCoroutine(FadeToNewMusic(clip));
    }

    /// <summary>
    /// Fade time is split in halves: with musicFadeDuration 1, the old clip fades out over 0.5 s
    /// and the new one fades in over 0.5 s. Unscaled time keeps the fade moving while
    /// Time.timeScale is 0. With a duration of 0, both loops are skipped and the new clip starts
    /// straight at musicVolume.
    /// </summary>
    private IEnumerator FadeToNewMusic(AudioClip newClip)
    {
        // Fade out
        if (musicSource.isPlaying)
        {
            float startVolume = musicSource.volume;
            float elapsed = 0f;

            while (elapsed < musicFadeDuration / 2f)
            {
                elapsed += Time.unscaledDeltaTime;
                musicSource.volume = Mathf.Lerp(startVolume, 0f, elapsed / (musicFadeDuration / 2f));
                yield return null;
            }
        }

        // Change clip
        musicSource.clip = newClip;
        musicSource.Play();

        // Fade in
        float fadeInElapsed = 0f;
        while (fadeInElapsed < musicFadeDuration / 2f)
        {
            fadeInElapsed += Time.unscaledDeltaTime;
            musicSource.volume = Mathf.Lerp(0f, musicVolume, fadeInElapsed / (musicFadeDuration / 2f));
            yield return null;
        }

        // Lerp clamps its fraction, so the last frame already reaches musicVolume. This line pins
        // the exact value, including when the loop never ran.
        musicSource.volume = musicVolume;
        musicFadeCoroutine = null;
    }

    #endregion

    #region SFX

    public void PlayDamage()
    {
        PlaySFX(damageClip);
    }

    public void PlayBonusPickup()
    {
        PlaySFX(bonusPickupClip);
    }

    public void PlayButtonClick()
    {
        PlaySFX(buttonClickClip);
    }

    public void PlayDeath()
    {
        PlaySFX(deathClip);
    }

    public void PlayCountdownTick()
    {
        PlaySFX(countdownTickClip);
    }

    public void PlayCountdownGo()
    {
        PlaySFX(countdownGoClip);
    }

    /// <summary>
    /// PlayOneShot lets effects overlap rather than cut each other off. A missing source or clip is
    /// ignored without error.
    /// </summary>
    public void PlaySFX(AudioClip clip)
    {
        if (sfxSource == null || clip == null) return;

        sfxSource.PlayOneShot(clip, sfxVolume);
    }

    public void PlaySFX(AudioClip clip, float volumeScale)
    {
        if (sfxSource == null || clip == null) return;

        // Example: sfxVolume 0.8 with volumeScale 0.5 gives a one-shot scale of 0.4.
        sfxSource.PlayOneShot(clip, sfxVolume * volumeScale);
    }

    #endregion

    #region Event Handlers

    private void OnGameStart()
    {
        PlayGameMusic();
    }

    private void OnGameOver()
    {
        // The death effect plays at once while the music fades back to the menu track.
        PlayDeath();
        PlayMenuMusic();
    }

    #endregion

    #region Volume Control

    public void SetAmbientVolume(float volume)
    {
        ambientVolume = Mathf.Clamp01(volume);
        if (ambientSource != null)
        {
            ambientSource.volume = ambientVolume;
        }
    }

    /// <summary>
    /// The new value is also the fade-in target, so a fade in progress overwrites the source volume
    /// on its next frames while moving toward it.
    /// </summary>
    public void SetMusicVolume(float volume)
    {
        musicVolume = Mathf.Clamp01(volume);
        if (musicSource != null)
        {
            musicSource.volume = musicVolume;
        }
    }

    public void SetSFXVolume(float volume)
    {
        // Only stored here; each later PlaySFX call passes it to PlayOneShot.
        sfxVolume = Mathf.Clamp01(volume);
    }

    public void SetMasterMute(bool mute)
    {
        // AudioListener.volume scales every source in the scene. Unmuting sets it to 1, not to any
        // earlier value.
        AudioListener.volume = mute ? 0f : 1f;
    }

    #endregion
}
