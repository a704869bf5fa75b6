/*
 * Turns pointer input on a UI element into either a click or a hold. A press records the real
 * time; Update fires OnHold once the press has lasted holdThreshold seconds, and releasing earlier
 * fires OnClick. Firing a hold or starting a drag clears pointerIsDown, so the later release does
 * nothing. With disableTouchCamera set, a press marks the touch as on a locked area of the
 * TouchInputController and a drag clears that mark.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using BitBenderGames;

namespace Pelneno
{
    public class UI_InputHandler : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
    {
        [SerializeField]
        private bool disableTouchCamera = default;

        public UnityEvent OnClick = new UnityEvent();
        public UnityEvent OnHold = new UnityEvent();

        float holdThreshold = default;

        float pointerDownTime;
        bool pointerIsDown = false;

        TouchInputController touchInputController = default;

        void Awake()
        {
            if (disableTouchCamera)
            {
                touchInputController = FindObjectOfType<TouchInputController>();

                if(touchInputController == null)
                {
                    Debug.LogError("Failed to find TouchInputController. Make sure the reference is assigned via inspector or by ensuring the Find method works.", gameObject);
                    // Turns the feature off so later pointer handlers never use the missing
                    // controller.
                    disableTouchCamera = false;
                }
            }
        }

        void Start()
        {
            holdThreshold = GameLoopManager.Instance.Config.holdThreshold;
        }

        void Update()
        {
            // Uses real time, so Time.timeScale does not affect it; with a 0.5 s threshold, a
            // press held 0.5 s fires OnHold here.
            if (pointerIsDown && Time.realtimeSinceStartup - pointerDownTime >= holdThreshold)
            {
                pointerIsDown = false;
                OnHold?.Invoke();
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (disableTouchCamera)
            {
                touchInputController.IsInputOnLockedArea = true;
            }

            pointerIsDown = true;
            pointerDownTime = Time.realtimeSinceStartup;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (!pointerIsDown)
            {
                return;
            }

            pointerIsDown = false;

            // Checked again on release, for a hold that crossed the threshold after the last
            // Update.
            if (Time.realtimeSinceStartup - pointerDownTime >= holdThreshold)
            {
                OnHold?.Invoke();
            }
            else
            {
                OnClick?.Invoke();
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (!pointerIsDown)
            {
                return;
            }

            pointerIsDown = false;

            if (disableTouchCamera)
            {
                touchInputController.IsInputOnLockedArea = false;
            }
        }
    }
}
