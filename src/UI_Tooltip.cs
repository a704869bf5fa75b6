/*
 * Fading tooltip panel placed at a screen point with one of four corner origins. The content
 * overload of Show hides any visible tooltip at once, sets the text and waits two frames; the
 * positioning overload then sets the pivot, background mirroring, position and auto-hide time and
 * fades in. Hide fades out or clears at once and raises OnHide, and Update hides the tooltip when
 * its auto-hide time passes.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Pelneno
{
    public class UI_Tooltip : MonoBehaviour
    {
        [SerializeField] private Image backgroundIMG;
        [SerializeField] private TMP_Text contentTMP;
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private float fadeDuration;  // By nature, that adds a delay to compensate the fade

        private RectTransform rt;
        private RectTransform bgRT;
        /// <summary>
        /// Offset in the panel's size units from its left and top edges; UpdateOrigin turns it into
        /// a normalized pivot for the current size.
        /// </summary>
        private Vector2 pivotOrigin = new Vector2(207, 63);
        private TooltipOrigin origin;
        private bool isShown;
        /// <summary>
        /// Realtime deadline in seconds; zero means no auto-hide.
        /// </summary>
        private float timeToAutoHide;

        public bool IsShown { get => isShown; }
        /// <summary>
        /// Must be assigned before Show, as UpdatePosition scales by its size.
        /// </summary>
        public RectTransform CanvasRT;

        public UnityEvent<UI_Tooltip> OnHide = new UnityEvent<UI_Tooltip>();

        private void Awake()
        {
            rt = transform as RectTransform;
            bgRT = backgroundIMG.transform as RectTransform;
            canvasGroup.alpha = 0;
            canvasGroup.blocksRaycasts = false;
        }

        private void Update()
        {
            // Uses realtimeSinceStartup, so the timer runs even when Time.timeScale is zero.
            if (timeToAutoHide > 0 && Time.realtimeSinceStartup > timeToAutoHide)
            {
                timeToAutoHide = 0f;
                Hide(false);
            }
        }

        public void Set(string content)
        {
            contentTMP.SetText(content.Replace("\\n", "\n"));
        }

        public async void Show(string content, TooltipOrigin origin, Vector2 screenPosition, float autoHideDuration = 0)
        {
            if (isShown)
            {
                Hide(true);
            }

            // Kills a fade-out still running from a Hide, so its completion doesn't turn raycasts
            // off again.
            canvasGroup.DOKill();
            canvasGroup.blocksRaycasts = true;
            Set(content);
            // The text gets two frames to settle before UpdateOrigin reads rt.sizeDelta.
            await UniTask.DelayFrame(2);

            Show(origin, screenPosition, autoHideDuration);
        }

        public void Show(TooltipOrigin origin, Vector2 screenPosition, float autoHideDuration = 0)
        {
            UpdateOrigin(origin);
            UpdatePosition(screenPosition);
            if (autoHideDuration > 0)
            {
                // From hidden, the fade time is added: an autoHide of 3 with a fadeDuration of 0.5
                // hides 3.5 s after the call, but only 3 s after it if the tooltip is already
                // shown.
                timeToAutoHide = Time.realtimeSinceStartup + (isShown ? autoHideDuration : autoHideDuration + fadeDuration);
            }
            else
            {
                timeToAutoHide = 0;
            }

            isShown = true;
            canvasGroup.DOFade(1, fadeDuration);
        }

        public void Hide(bool instant = false)
        {
            if (!isShown)
            {
                return;
            }

            timeToAutoHide = 0;
            isShown = false;
            if (instant)
            {
                canvasGroup.alpha = 0;
                canvasGroup.blocksRaycasts = false;
            }
            else
            {
                // Raycasts stay blocked until the fade-out ends; a Show started during that window
                // kills the fade.
                canvasGroup.DOFade(0, fadeDuration).OnComplete(() => { canvasGroup.blocksRaycasts = false; });
            }
            // Raised immediately even when fading, so listeners see the tooltip as hidden before
            // it is invisible.
            OnHide?.Invoke(this);
        }

        private void UpdateOrigin(TooltipOrigin origin)
        {
            this.origin = origin;

            // Example: a width of 300 and a height of 210 give x = 207/300 = 0.69 and y = 1 -
            // 63/210 = 0.7; right origins mirror x to 0.31 and bottom origins mirror y to 0.3.
            float x = pivotOrigin.x / rt.sizeDelta.x;
            float y = 1 - pivotOrigin.y / rt.sizeDelta.y;

            switch (origin)
            {
                case TooltipOrigin.TopLeft:
                    SetPivot(x, y);
                    SetBackgroundScale(1, 1);
                    break;
                case TooltipOrigin.TopRight:
                    // A negative background scale flips the art to match the mirrored pivot.
                    SetPivot(1 - x, y);
                    SetBackgroundScale(-1, 1);
                    break;
                case TooltipOrigin.BottomLeft:
                    SetPivot(x, 1 - y);
                    SetBackgroundScale(1, -1);
                    break;
                case TooltipOrigin.BottomRight:
                    SetPivot(1 - x, 1 - y);
                    SetBackgroundScale(-1, -1);
                    break;
                default:
                    break;
            }
        }

        public void UpdatePosition(Vector2 screenPosition)
        {
            // Screen pixels become fractions of the camera size, then canvas units: (960, 540) on
            // a 1920x1080 camera with a 1600x900 canvas gives (800, 450).
            Vector2 anchored = new Vector2(screenPosition.x / Camera.main.pixelWidth, screenPosition.y / Camera.main.pixelHeight);
            rt.anchoredPosition = new Vector2(anchored.x * CanvasRT.sizeDelta.x, anchored.y * CanvasRT.sizeDelta.y);
        }

        private void SetPivot(float x, float y)
        {
            rt.pivot = new Vector2(x, y);
        }

        private void SetBackgroundScale(float x, float y)
        {
            bgRT.localScale = new Vector3(x, y, 1);
        }
    }

    public enum TooltipOrigin
    {
        TopLeft, TopRight, BottomLeft, BottomRight
    }
}
