/*
 * Settings popup that loads the saved sound and music flags into its toggles, forwards toggle
 * changes to the audio manager, and passes restart and quit clicks to the UI manager.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Pelneno
{
    /// <summary>
    /// RequireComponent makes Unity add a UI_Popup to this object; the popup field still needs
    /// assigning in the inspector.
    /// </summary>
    [RequireComponent(typeof(UI_Popup))]
    public class UI_SettingsPopup : MonoBehaviour
    {
        [Header("Components References")]
        [SerializeField] private UI_Popup popup;
        [SerializeField] private UI_Toggle soundToggle;
        [SerializeField] private UI_Toggle musicToggle;
        [SerializeField] private Button restartBtn;
        [SerializeField] private Button quitBtn;

        public UI_Popup Popup { get => popup;  }

        private void Start()
        {
            // The toggles are set before their listeners are attached, so loading the saved values
            // does not call into AudioManager.
            soundToggle.Set(SettingsHelper.GetBool(SettingsHelper.SFX_SETTING), false);
            musicToggle.Set(SettingsHelper.GetBool(SettingsHelper.MUSIC_SETTING), false);

            soundToggle.OnToggleChanged.AddListener(ChangeSoundState);
            musicToggle.OnToggleChanged.AddListener(ChangeMusicState);

            restartBtn.onClick.AddListener(OnRestartButtonClicked);
            quitBtn.onClick.AddListener(OnQuitButtonClicked);
        }

        private void ChangeSoundState (bool isOn)
        {
            AudioManager.Instance.SetSfxActiveState(isOn);
        }

        private void ChangeMusicState(bool isOn)
        {
            AudioManager.Instance.SetMusicActiveState(isOn);
        }

        private void OnRestartButtonClicked ()
        {
            GameLoopManager.Instance.UIManager.ShowRestart();
        }

        private void OnQuitButtonClicked()
        {
            GameLoopManager.Instance.UIManager.ShowQuit();
        }
    }
}
