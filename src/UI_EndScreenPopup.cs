/*
 * Runs the end-of-game popup. Stars start transparent at 30% scale, and just before the popup
 * shows, the winning text is formatted with the current round. Once the popup is fully shown, a
 * win sound plays and the stars pop in one after another. The OK button loads the Menu scene.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;

namespace Pelneno
{
    [RequireComponent(typeof(UI_Popup))]
    public class UI_EndScreenPopup : MonoBehaviour
    {
        [Header("Components References")]
        [SerializeField] private UI_Popup popup;
        [SerializeField] private Button okBtn;
        [SerializeField] private Image[] stars;
        [SerializeField] private TMP_Text textTMP;

        [Header("Setup")]
        [SerializeField] private string winningText;

        private int round; 

        public UI_Popup Popup => popup;

        private void Start()
        {
            InitStars();

            popup.OnBeforeShow.AddListener(GetWinningRound);
            popup.OnAfterShow.AddListener(AnimateStars);            

            okBtn.onClick.AddListener(ReturnToMainMenu);
        }

        private void InitStars()
        {
            foreach (Image star in stars)
            {
                star.color = new Color(1, 1, 1, 0);
                star.transform.localScale = Vector3.one * 0.3f;
            }
        }

        private void GetWinningRound(UI_Popup popup)
        {
            round = GameLoopManager.Instance.CurrentRound;

            // winningText is used as a format string, with the current round number as its
            // argument.
            textTMP.SetText(string.Format(winningText, round));
        }

        private void AnimateStars(UI_Popup popup)
        {
            AudioManager.Instance.PlayWinGame(); 

            Sequence mainSequence = DOTween.Sequence();

            for (int i = 0; i < stars.Length; i++)
            {
                Sequence sequence = DOTween.Sequence();

                // OutBack with overshoot 1.25 makes each star swell past full size before settling
                // at 1, while its colour fades to opaque white in 0.4 s.
                sequence.Append(stars[i].transform.DOScale(1, 0.75f).SetEase(Ease.OutBack, 1.25f)).Join(stars[i].DOColor(Color.white, 0.4f));

                // Each star starts 0.3 s after the previous one; with three stars they start at 0,
                // 0.3 and 0.6 s, and the last ends at 1.35 s.
                mainSequence.Insert(i * 0.3f, sequence);
            }
        }

        private void ReturnToMainMenu()
        {
            SceneManager.LoadScene("Menu");
        }
    }
}
