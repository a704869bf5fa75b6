/*
 * Shows the count of one resource type as a clickable HUD slot. On Start it takes the current
 * count from GameLoopManager's inventory, sets the token sprite, hands itself to the drag listener
 * and subscribes to changes of that resource, so the label follows later updates. A click collects
 * pending resources when HasResourcesToCollect is set, and shows the type's tooltip otherwise.
 * Other code drives the visual cues through Flash and HasResourcesToCollect.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Pelneno
{
    public class UI_ResourceInventory : MonoBehaviour
    {
        [Header("Components References")]
        [SerializeField] private UI_ResourceToken token;
        [SerializeField] private TMP_Text valueTMP;
        [SerializeField] private Image bgIMG;
        [SerializeField] private CanvasGroup bgOverlayCanvasGroup;
        [SerializeField] private UI_InventoryDragListener dragListener;
        [SerializeField] private Animator animator;
        [SerializeField] private RectTransform tooltipOriginRT;

        [Header("References")]
        [SerializeField] private Sprite bgNormal;
        [SerializeField] private Sprite bgRed;
        [SerializeField] private TextsSO textsSO;

        [Header("Setup")]
        [SerializeField] private ResourceType type;
        [SerializeField] private TooltipOrigin tooltipOrigin;

        private int value;
        private float flashDuration;
        private int animatorRotateHash;
        private bool hasResourcesToCollect;
        private string tooltipText;
        private UI_TooltipHandler tooltipHandler;

        public int Value => value;
        public ResourceType Type => type;
        public UI_ResourceToken Token => token;
        public Vector2 TooltipPosition => tooltipOriginRT.position;

        private void Start()
        {
            Initialize();
        }

        private void Initialize()
        {
            // GameLoopManager.Instance, its Inventory and its Config must already exist when Start
            // runs.
            value = GameLoopManager.Instance.Inventory.Get(type);
            valueTMP.SetText(value.ToString());
            token.Set(type);
            dragListener.Initialize(this);
            flashDuration = GameLoopManager.Instance.Config.unavailableFlashingStepDuration;
            // The hash is computed once here, so SetRaysAnimation does not hash the parameter name
            // on every call.
            animatorRotateHash = Animator.StringToHash("rotate");
            tooltipText = GetTooltipText();
            tooltipHandler = new UI_TooltipHandler();

            GameLoopManager.Instance.Inventory.ListenToResourceChanges(type, OnValueChange);
        }

        /// <summary>
        /// Happiness, None and any combined flag value have no text and return an empty string.
        /// </summary>
        private string GetTooltipText()
        {
            switch (type)
            {
                case ResourceType.Citizens:
                    return textsSO.citizens;
                case ResourceType.Energy:
                    return textsSO.energy;
                case ResourceType.Food:
                    return textsSO.food;
                case ResourceType.PotableWater:
                    return textsSO.potableWater;
                case ResourceType.FertigationWater:
                    return textsSO.fertigationWater;
                case ResourceType.NonPotableWater:
                    return textsSO.nonPotableWater;
                case ResourceType.IrrigationWater:
                    return textsSO.irrigationWater;
                default:
                    return string.Empty;
            }
        }

        private void OnValueChange(int newValue)
        {
            value = newValue;
            valueTMP.SetText(newValue.ToString());
        }

        /// <summary>
        /// Fades the overlay toward full opacity and back twice, using four yoyo loops of
        /// flashDuration each, so it ends at its starting alpha; e.g. 0.2 s per step takes 0.8 s.
        /// </summary>
        public async UniTask Flash()
        {
            await bgOverlayCanvasGroup.DOFade(1, flashDuration)
                                      .SetLoops(4, LoopType.Yoyo)
                                      .ToUniTask();
        }

        public bool HasResourcesToCollect
        {
            get => hasResourcesToCollect;
            set
            {
                // Returning early when the value is unchanged means the animator is only set when
                // the state really flips.
                if (hasResourcesToCollect == value) return;
                hasResourcesToCollect = value;
                SetRaysAnimation(hasResourcesToCollect);
            }
        }

        private void SetRaysAnimation(bool active)
        {
            animator.SetBool(animatorRotateHash, active);
        }

        public void OnPointerClick()
        {
            if (hasResourcesToCollect)
            {
                CollectResources();
                return;
            }
            tooltipHandler.Show(tooltipText, tooltipOrigin, tooltipOriginRT.position);
        }

        /// <summary>
        /// The flag, and with it the rays animation, is cleared only after GameLoopManager has
        /// finished the collection.
        /// </summary>
        private async void CollectResources()
        {
            AudioManager.Instance.PlayResourceCollected();
            await GameLoopManager.Instance.CollectResources(type);
            HasResourcesToCollect = false;
        }
    }
}
