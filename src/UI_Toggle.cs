/*
 * A two-state button that swaps between on and off sprites and reports changes through
 * OnToggleChanged.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Pelneno
{
    public class UI_Toggle : MonoBehaviour
    {
        [Header("Component References")]
        [SerializeField] private Button button;
        [SerializeField] private Image image;

        [Header("Sprites References")]
        [SerializeField] private Sprite offSprite;
        [SerializeField] private Sprite onSprite;

        public UnityEvent<bool> OnToggleChanged = new UnityEvent<bool>();

        private bool isOn;

        /// <summary>
        /// The listener is added in Start, so clicks before then do nothing, and the sprite is
        /// redrawn for any state that Set stored earlier.
        /// </summary>
        private void Start()
        {
            button.onClick.AddListener(Toggle);
            UpdateVisual();
        }

        /// <summary>
        /// Updates the state and sprite without firing the event unless fireEvent is true, so code
        /// can show a loaded setting without triggering its handlers.
        /// </summary>
        public void Set(bool state, bool fireEvent = false)
        {
            isOn = state;
            UpdateVisual();

            if (fireEvent)
            {
                OnToggleChanged?.Invoke(isOn);
            }
        }

        /// <summary>
        /// A click always fires the event with the new state.
        /// </summary>
        private void Toggle()
        {
            isOn = !isOn;
            UpdateVisual();

            OnToggleChanged?.Invoke(isOn);
        }

        private void UpdateVisual()
        {
            image.sprite = isOn ? onSprite : offSprite;
        }
    }
}
