/*
 * Confirms ending the turn early: the OK button ends the current round through the game loop,
 * passing true, and then closes this popup.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Pelneno
{
    [RequireComponent(typeof(UI_Popup))]
    public class UI_EndTurnConfirmationPopup : MonoBehaviour
    {
        [Header("Components References")]
        [SerializeField] private UI_Popup popup;
        [SerializeField] private Button okBtn;
        public UI_Popup Popup => popup;

        private void Start()
        {
            okBtn.onClick.AddListener(SkipTurn);
        }

        private void SkipTurn()
        {
            GameLoopManager.Instance.EndRound(true);

            popup.Close();
        }
    }
}
