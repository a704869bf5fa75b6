/*
 * Base popup wrapped by the other popups. Show activates the object, waits one frame, raises
 * OnBeforeShow and fades in, then raises OnAfterShow. Close raises OnBeforeClose, fades out, then
 * raises OnAfterClose and deactivates the object. Start closes instantly, so each popup begins
 * hidden.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Pelneno
{
    public class UI_Popup : MonoBehaviour
    {
        public UnityEvent<UI_Popup> OnBeforeShow = new UnityEvent<UI_Popup>();
        public UnityEvent<UI_Popup> OnAfterShow = new UnityEvent<UI_Popup>();
        public UnityEvent<UI_Popup> OnBeforeClose = new UnityEvent<UI_Popup>();
        public UnityEvent<UI_Popup> OnAfterClose = new UnityEvent<UI_Popup>();

        [Header("Component References")]
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private Button closeBtn;
        [SerializeField] private Button blockerBtn;

        [Header("Setup")]
        [SerializeField] private float fadeDuration = 0.3f;

        private void Start()
        {
            closeBtn.onClick.AddListener(() => Close());
            blockerBtn.onClick.AddListener(() => Close());

            // The instant close hides the popup at once and still raises both close events, with
            // no fade.
            Close(true);
        }

        public async void Show()
        {
            canvasGroup.gameObject.SetActive(true);

            // OnBeforeShow listeners run one frame after activation, while the canvas group still
            // has the alpha left by the last close.
            await UniTask.NextFrame();

            OnBeforeShow?.Invoke(this);

            canvasGroup.DOFade(1, fadeDuration).OnComplete(() => OnAfterShow?.Invoke(this));
        }

        public void Close(bool instant = false)
        {
            OnBeforeClose?.Invoke(this);

            if (instant)
            {
                canvasGroup.alpha = 0;

                OnAfterClose?.Invoke(this);

                canvasGroup.gameObject.SetActive(false);

                return;
            }

            canvasGroup.DOFade(0, fadeDuration).OnComplete(() =>
            {
                OnAfterClose?.Invoke(this);

                canvasGroup.gameObject.SetActive(false);
            });
        }        
    }
}
