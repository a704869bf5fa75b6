using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Pelneno
{
    /// <summary>
    /// Manages button ending the round in the HUD.
    /// </summary>
    public class UI_EndRoundBtn : MonoBehaviour
    {
        [SerializeField]
        TMP_Text roundTMP = default;

        [SerializeField]
        Button button = default;

        void Start()
        {
            //just to be sure it's updated at least at the beggining
            UpdateRound(GameLoopManager.Instance.CurrentRound);
            GameLoopManager.Instance.onNewRoundStarted += UpdateRound;

            button.onClick.AddListener(delegate
            {
                GameLoopManager.Instance.EndRound(false);
            });
        }

        void UpdateRound(int round)
        {
            roundTMP.SetText(round.ToString(), true);
            UpdateInteractableState();
        }

        void UpdateInteractableState()
        {
            // While the round cannot be advanced, listen to inventory changes so the button
            // re-enables itself once resources allow it; the listener is removed again as soon as
            // it becomes interactable.
            button.interactable = GameLoopManager.Instance.CanAdvanceRound;

            if (!button.interactable)
            {
                // Removed first, so repeated calls while still blocked keep a single copy.
                GameLoopManager.Instance.Inventory.OnChange.RemoveListener(UpdateInteractableState);
                GameLoopManager.Instance.Inventory.OnChange.AddListener(UpdateInteractableState);
            }
            else
            {
                GameLoopManager.Instance.Inventory.OnChange.RemoveListener(UpdateInteractableState);
            }
        }
    }
}
