/*
 * Serves as both the restart and the quit confirmation. Setup picks the title and description for
 * the chosen mode and remembers it; the OK button then either reloads the active scene or quits
 * the application.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Pelneno
{
    [RequireComponent(typeof(UI_Popup))]
    public class UI_RestartPopup : MonoBehaviour
    {
        [Header("Components References")]
        [SerializeField] private UI_Popup popup;
        [SerializeField] private Button okBtn;
        [SerializeField] private TMP_Text titleTMP;
        [SerializeField] private TMP_Text descTMP;

        [SerializeField] private string restartTitle;
        [SerializeField, TextArea(3, 5)] private string restartDesc;
        [SerializeField] private string quitTitle;
        [SerializeField, TextArea(3, 5)] private string quitDesc;

        /// <summary>
        /// Set only by Setup; before Setup is called it is false, so OK quits.
        /// </summary>
        private bool isRestartPopup;

        public UI_Popup Popup => popup;

        private void Start()
        {
            okBtn.onClick.AddListener(OnClick);
        }

        public void Setup(bool isRestart)
        {
            isRestartPopup = isRestart;

            if (isRestart)
            {
                titleTMP.SetText(restartTitle);
                descTMP.SetText(restartDesc);

                return;
            }

            titleTMP.SetText(quitTitle);
            descTMP.SetText(quitDesc);
        }

        private void OnClick()
        {
            if (isRestartPopup)
            {
                Restart();

                return;
            }

            Quit();
        }

        private void Restart()
        {
            // Reloads the active scene by its own name, so whichever scene is running starts
            // again.
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);

            popup.Close();
        }

        private void Quit()
        {
            Application.Quit();
        }
    }
}
