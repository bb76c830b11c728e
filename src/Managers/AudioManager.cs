/*
 * Keeps one saved volume level and applies it to two AudioSources, with a slider and an icon that
 * show it, and plays clips by index for both sound effects and music. Awake claims the static
 * Instance. Start then loads the stored value, pushes it to the slider, both sources and the icon,
 * and after that routes slider moves through OnVolumeChanged, which applies the value again,
 * updates the icon and writes it to PlayerPrefs. The SFXType and MusicType overloads cast their
 * enum to an int and index the same aClips array.
 */
using UnityEngine;
using UnityEngine.UI;
using Cysharp.Threading.Tasks;
using Teltevel.UI;

namespace Teltevel.Managers
{
    public class AudioManager : MonoBehaviour
    {
        /// <summary>
        /// Set by the first instance to run Awake; any later copy destroys its own GameObject, so
        /// this keeps pointing at the first one.
        /// </summary>
        public static AudioManager Instance { get; private set; }

        [Header("Audio")]
        [SerializeField] AudioSource aSource;
        [SerializeField] AudioSource MusicSource;
        /// <summary>
        /// Shared by PlaySound and PlayMusic, so SFXType and MusicType values must match positions
        /// in this single array.
        /// </summary>
        [SerializeField] AudioClip[] aClips;

        [Header("Volume UI")]
        [SerializeField] Slider volumeSlider;
        [SerializeField] Image volumeIconDisplay;
        [SerializeField] Sprite[] volumeIcons; // Index 0: Mute, 1: Low, 2: Medium, 3: High

        [Header("Panel Reference")]
        [SerializeField] PanelController optionsPanel;

        // Settings keys
        private const string VOLUME_KEY = "SFXVolume";
        /// <summary>
        /// Used when no value has been saved yet, so a first run starts at full volume.
        /// </summary>
        private const float DEFAULT_VOLUME = 1f;

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
                return;
            }

            // Destroys the whole GameObject, not just this component, so anything else on a
            // duplicate object goes with it.
            Destroy(gameObject);
        }

        private void Start()
        {
            InitializeVolume();
        }

        /// <summary>
        /// The saved value goes to the slider before the listener is attached, so setting it here
        /// does not re-save it; both sources are given it below.
        /// </summary>
        private void InitializeVolume()
        {
            // Load saved volume or default
            float savedVolume = PlayerPrefs.GetFloat(VOLUME_KEY, DEFAULT_VOLUME);

            // Setup UI
            if (volumeSlider != null)
            {
                volumeSlider.value = savedVolume;
                volumeSlider.onValueChanged.AddListener(OnVolumeChanged);
            }

            // Apply volume
            if (aSource != null)
            {
                aSource.volume = savedVolume;
            }
            if (MusicSource != null) MusicSource.volume = savedVolume;

            // Initialize Icon
            UpdateVolumeIcon(savedVolume);
        }

        /// <summary>
        /// Runs on every slider change, so dragging saves and flushes PlayerPrefs once per step.
        /// </summary>
        public void OnVolumeChanged(float value)
        {
            // Apply volume to audio sources
            if (aSource != null)
            {
                aSource.volume = value;
            }

            MusicSource.volume = value;

            // Update UI Icon
            UpdateVolumeIcon(value);

            // Save settings
            PlayerPrefs.SetFloat(VOLUME_KEY, value);
            PlayerPrefs.Save();
        }

        private void UpdateVolumeIcon(float value)
        {
            if (volumeIcons == null || volumeIcons.Length == 0 || volumeIconDisplay == null) return;

            // Exactly 0 selects mute, and everything below 0.33 selects low; for example 0.2 gives
            // 1, 0.5 gives 2, and both 0.66 and 1 give 3.
            int iconIndex = 0;
            if (value == 0) iconIndex = 0;
            else if (value < 0.33f) iconIndex = 1;
            else if (value < 0.66f) iconIndex = 2;
            else iconIndex = 3;

            // Safety check just in case
            if (iconIndex < volumeIcons.Length)
            {
                // With fewer than four sprites, the higher levels are skipped and the previously
                // shown sprite stays.
                volumeIconDisplay.sprite = volumeIcons[iconIndex];
            }
        }

        public void PlaySound(int clipIndex)
        {
            // Out-of-range indexes and a missing source return silently instead of throwing.
            if (aSource == null || clipIndex < 0 || clipIndex >= aClips.Length)
            {
                return;
            }

            // Swapping the clip and calling Play restarts aSource, so a new effect cuts off one
            // that is still playing.
            aSource.clip = aClips[clipIndex];
            aSource.Play();
        }

        public void PlaySound(SFXType sound) => PlaySound((int)sound);

        /// <summary>
        /// HidePopup is started and not awaited; nothing happens when either the panel or
        /// UIManager.Instance is missing.
        /// </summary>
        public void OnOptionsBackClicked()
        {
            if (optionsPanel != null)
            {
                UIManager.Instance?.HidePopup(optionsPanel).Forget();
            }
        }

        // Müzik Fonksiyonu
        public void PlayMusic(int clipIndex)
        {
            // Takes its clip from aClips as well, so music and effect indexes share one numbering.
            MusicSource.clip = aClips[clipIndex];
            MusicSource.Play();
        }

        public void PlayMusic(MusicType music) => PlayMusic((int)music);
    }
}
