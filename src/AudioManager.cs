/*
 * Plays the game's music and one-shot sound effects through two audio sources, held as a single
 * instance that survives scene loads. The mute state of each source is read from SettingsHelper at
 * startup and written back whenever it is toggled, so the saved setting and the live source stay
 * in step. Every effect goes through one shared one-shot call, and the win sound lowers the music
 * volume until its clip has finished.
 */
using UnityEngine;
using Cysharp.Threading.Tasks;
using Random = UnityEngine.Random;

namespace Pelneno
{
    public class AudioManager : MonoBehaviour
    {
        [Header("Components")]
        [SerializeField]
        private AudioSource musicAudioSource;
        [SerializeField]
        private AudioSource sfxAudioSource;

        [Header("Audio Clips")]
        [SerializeField] private AudioClip collectResource;
        [SerializeField] private AudioClip addResource;
        [SerializeField] private AudioClip removeResource;
        [SerializeField] private AudioClip invalidMove;
        [SerializeField] private AudioClip newMonth;
        [SerializeField] private AudioClip winGame;
        [SerializeField] private AudioClip endRound;

        public static AudioManager Instance { get; private set; }

        private void Awake()
        {
            // A second copy, for example one from reloading a scene that contains this object,
            // destroys itself so Instance keeps pointing at the first one.
            if (Instance != null)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;

            DontDestroyOnLoad(gameObject);

            InitializeSettings();
        }

        private void InitializeSettings()
        {
            // A stored true means enabled, so mute is its negation.
            musicAudioSource.mute = !SettingsHelper.GetBool(SettingsHelper.MUSIC_SETTING);
            sfxAudioSource.mute = !SettingsHelper.GetBool(SettingsHelper.SFX_SETTING);
        }

        public void SetMusicActiveState(bool active)
        {
            SettingsHelper.SetBool(SettingsHelper.MUSIC_SETTING, active);
            musicAudioSource.mute = !active;
        }
        
        public void SetSfxActiveState(bool active)
        {
            SettingsHelper.SetBool(SettingsHelper.SFX_SETTING, active);
            sfxAudioSource.mute = !active;
        }
        
        public void PlayResourceCollected() => PlaySFX(collectResource);
        public void PlayResourceRemoved() => PlaySFX(removeResource);
        public void PlayResourceAdded() => PlaySFX(addResource);
        public void PlayInvalidMove() => PlaySFX(invalidMove);
        public void PlayNewMonth() => PlaySFX(newMonth);
        public void PlayEndRound() => PlaySFX(endRound);
        
        /// <summary>
        /// This is async void, so callers cannot await it and the method returns at the delay.
        /// </summary>
        public async void PlayWinGame()
        {
            float originalVolume = musicAudioSource.volume;
            musicAudioSource.volume = .4f;
            PlaySFX(winGame);

            // Clip length is in seconds and Delay takes milliseconds, so a 2.5 s clip waits 2500
            // ms before the music volume is restored.
            await UniTask.Delay(Mathf.RoundToInt(winGame.length * 1000));
            musicAudioSource.volume = originalVolume;
        }
        
        public void PlaySFX(AudioClip clip)
        {
            // PlayOneShot lets effects overlap on the one source instead of cutting each other
            // off.
            sfxAudioSource.PlayOneShot(clip);
        }
    }
}
