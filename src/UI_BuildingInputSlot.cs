/*
 * Drives one input slot of a building's UI. It shows the slot icon as available, unavailable,
 * highlighted or flashing, and it moves a resource token between the slot, the inventory and the
 * building output. Set must run before the other methods, because it stores the
 * BuildingInputResource and builds the per-state sprite table that they read. A click returns a
 * filled resource or provides one through the inventory, guarded by the round state and by an
 * animating flag that is also written to the owning UI_Building. Dragging an inventory token
 * highlights matching empty slots; on release, a token whose screen rectangle overlaps a
 * highlighted slot fills it and is subtracted from the inventory.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Pelneno
{
    public class UI_BuildingInputSlot : MonoBehaviour
    {
        public UnityEvent OnFill = new UnityEvent();
        public UnityEvent OnReturn = new UnityEvent();

        [Header("Components References")]
        [SerializeField] private Image slotIconIMG;
        [SerializeField] private Image slotIconOverlayIMG;
        [SerializeField] private UI_ResourceToken resourceToken;
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private CanvasGroup slotIconOverlayCanvasGroup;
        [SerializeField] private UI_InputHandler inputHandler;

        [Header("Assets References")]
        [SerializeField] private UI_BuildingSlotsIconsSO slotIconsSO;

        private RectTransform rt;

        private BuildingInputResource buildingInputResource;
        private ResourceType type;

        /// <summary>
        /// Sprites for each icon state of this slot's resource type, built by Set; the icon methods
        /// index it directly and need Set to have run.
        /// </summary>
        private Dictionary<InputIconState, Sprite> spritesPerState;

        private bool isResourceAvailable = false;
        public bool IsResourceAvailable { get { return isResourceAvailable; } }

        private bool isHighlighted = false;

        /// <summary>
        /// Length of one fade step of Flash, read from the config in Start.
        /// </summary>
        private float flashDuration;

        public UI_Building uiBuilding;

        /// <summary>
        /// True while a click-triggered provide or return is being awaited; further clicks are
        /// ignored until it is cleared.
        /// </summary>
        public bool isAnimating = false;

        public ResourceType Type => type;

        private void Awake()
        {
            inputHandler.OnClick.AddListener(OnPointerClick);
        }

        private void Start()
        {
            // Cached for the overlap test against a dropped token.
            rt = transform as RectTransform;

            // The drag events reach every subscribed slot, and each slot filters them itself in
            // the handlers below.
            GameLoopManager.Instance.UIManager.OnInventoryResourceDragBegin.AddListener(OnInventoryResourceDragBegin);
            GameLoopManager.Instance.UIManager.OnInventoryResourceDragEnd.AddListener(OnInventoryResourceDragEnd);

            flashDuration = GameLoopManager.Instance.Config.unavailableFlashingStepDuration;
        }

        public void Set(BuildingInputResource buildingInputResource)
        {
            this.buildingInputResource = buildingInputResource;
            type = buildingInputResource.resourceToFill; 

            // A fresh table on each call lets Set be called again with another input resource
            // without Add hitting duplicate keys.
            spritesPerState = new Dictionary<InputIconState, Sprite>();

            spritesPerState.Add(InputIconState.Available, slotIconsSO.GetInputIconSprite(type, InputIconState.Available));
            spritesPerState.Add(InputIconState.Highlighted, slotIconsSO.GetInputIconSprite(type, InputIconState.Highlighted));
            spritesPerState.Add(InputIconState.Unavailable, slotIconsSO.GetInputIconSprite(type, InputIconState.Unavailable));
            spritesPerState.Add(InputIconState.Flashing, slotIconsSO.GetInputIconSprite(type, InputIconState.Flashing));

            // The overlay keeps the flashing sprite permanently; Flash only fades its canvas group
            // in and out.
            slotIconOverlayIMG.sprite = spritesPerState[InputIconState.Flashing];

            UpdateResourceTokenState();
        }

        public void SetResourceAvailability(bool isAvailable)
        {
            isResourceAvailable = isAvailable;

            UpdateIconState();
        }

        private void UpdateIconState()
        {
            // Highlighted is never chosen here, so calling this also ends a drag highlight.
            InputIconState iconState = isResourceAvailable ? InputIconState.Available : InputIconState.Unavailable;

            slotIconIMG.sprite = spritesPerState[iconState];

            UpdateResourceTokenState();
        }

        public void UpdateResourceTokenState()
        {
            // The token's type is updated only when some resource was used, but its visibility
            // follows IsFilled in every case.
            if (buildingInputResource.resourceUsed != ResourceType.None)
            {
                resourceToken.Set(buildingInputResource.resourceUsed);
            }

            resourceToken.gameObject.SetActive(buildingInputResource.IsFilled);
        }

        public void HideSlotIcon()
        {
            canvasGroup.alpha = 0;
        }

        public void ShowSlotIcon()
        {
            canvasGroup.DOFade(1, 0.5f);
        }

        public async void OnPointerClick()
        {
            // Clicks are ignored outside the Round state, during an animation, or while
            // HideSlotIcon has set alpha to exactly 0; during the ShowSlotIcon fade, alpha is
            // already above 0, so clicks go through.
            if (GameLoopManager.Instance.GameState != GameState.Round || isAnimating || canvasGroup.alpha == 0) return;

            // If the building lacks full availability, the click flashes its unavailable slots
            // instead of moving any resource.
            if (!uiBuilding.FullAvailability)
            {
                uiBuilding.FlashUnavailableSlots();

                return;
            }

            // Set before the await so that a second click during the inventory animation hits the
            // isAnimating guard.
            SetAsAnimating(true);

            if (buildingInputResource.IsFilled)
            {
                // OnReturn fires before the return is awaited, while OnFill below fires only after
                // the provide has completed.
                OnReturn?.Invoke();
                await GameLoopManager.Instance.Inventory.ReturnInputResource(buildingInputResource, true);
            }
            else
            {
                await GameLoopManager.Instance.Inventory.ProvideInputResource(buildingInputResource, true);
                OnFill?.Invoke();
            }

            SetAsAnimating(false);
        }

        private void SetAsAnimating(bool state)
        {
            isAnimating = state;
            uiBuilding.isAnimating = state;
        }

        public async UniTask AnimateToInventory()
        {
            await AnimateResourceTokenWithInventory();

            // After the flight, the token is hidden and put back at the slot centre, so the next
            // fill starts from there.
            resourceToken.gameObject.SetActive(false);
            resourceToken.RectTransform.anchoredPosition = Vector2.zero;
        }

        public async UniTask AnimateFromInventory()
        {
            await AnimateResourceTokenWithInventory(false);
        }

        public async UniTask AnimateToConversion()
        {
            // The output RectTransform's position expressed in the token's anchored space; the
            // tween runs from the slot centre (zero) to it.
            Vector2 endPosition = RTUtils.SwitchToRectTransform(uiBuilding.OutputRT, resourceToken.RectTransform);

            float duration = GameLoopManager.Instance.Config.inputSlotsConversionAnimationDuration;

            await AnimateResourceToken(Vector2.zero, endPosition, duration);

            resourceToken.gameObject.SetActive(false);
            resourceToken.RectTransform.anchoredPosition = Vector2.zero;
        }

        private async UniTask AnimateResourceTokenWithInventory(bool toInventory = true)
        {
            Vector2 inventoryPosition = RTUtils.SwitchToRectTransform(GameLoopManager.Instance.UIManager.GetInventoryResourceTokenRectTransform(resourceToken.Type), resourceToken.RectTransform);

            Vector2 from = Vector2.zero;
            Vector2 to = inventoryPosition;

            // For a flight from the inventory, the endpoints swap: the token starts at the
            // inventory position and ends at the slot centre.
            if (!toInventory)
            {
                from = inventoryPosition;
                to = Vector2.zero;
            }

            ConfigSO config = GameLoopManager.Instance.Config;

            // Each flight gets a random duration between the config minimum and maximum, so tokens
            // launched together can arrive at different times.
            float duration = UnityEngine.Random.Range(config.inputSlotsInventoryAnimationDurationMin, config.inputSlotsInventoryAnimationDurationMax);

            await AnimateResourceToken(from, to, duration);
        }

        private async UniTask AnimateResourceToken(Vector2 from, Vector2 to, float duration)
        {
            // Snapping to the start point first makes the tween begin there, whatever position the
            // token was left at.
            resourceToken.RectTransform.anchoredPosition = from;

            await resourceToken.RectTransform.DOAnchorPos(to, duration).ToUniTask();
        }

        public async void Flash()
        {
            slotIconOverlayCanvasGroup.alpha = 0;

            // Yoyo with 4 loops fades in, out, in and out, so the overlay ends at alpha 0 after 4
            // × flashDuration; for example, 0.2 gives 0.8 s.
            await slotIconOverlayCanvasGroup.DOFade(1, flashDuration).SetLoops(4, LoopType.Yoyo).ToUniTask();
        }

        private void OnInventoryResourceDragBegin(ResourceType type)
        {
            if (!uiBuilding.FullAvailability) return;
            if (!isResourceAvailable) return;
            // A filled slot keeps the availability flag it had while empty, so it is left out here.
            if (buildingInputResource.IsFilled) return;
            if (!this.type.Contains(type)) return;
            
            // Only a slot marked here reacts to the drag end, so an unavailable or filled slot is
            // never filled by dragging.
            isHighlighted = true;

            slotIconIMG.sprite = spritesPerState[InputIconState.Highlighted];           
        }

        private void OnInventoryResourceDragEnd(UI_ResourceToken dragResourceToken)
        {
            if (!isHighlighted) return;
            isHighlighted = false;

            CheckForDragResourceAssignment(dragResourceToken);

            // Restores the available or unavailable sprite after the highlight, whether or not the
            // drop landed on this slot.
            UpdateIconState();
        }

        private void CheckForDragResourceAssignment(UI_ResourceToken dragResourceToken)
        {
            if (!IsDragResourceOverlapping(dragResourceToken)) return;

            // On a hit, the dragged token is hidden, the input is filled with its type, and one
            // unit of that type is subtracted from the inventory.
            dragResourceToken.gameObject.SetActive(false);

            buildingInputResource.Fill(dragResourceToken.Type, true);

            GameLoopManager.Instance.Inventory.Substract(dragResourceToken.Type, 1);
        }

        private bool IsDragResourceOverlapping(UI_ResourceToken dragResourceToken)
        {
            Rect dragTokenRect = GetScreenCoordinates(dragResourceToken.RectTransform);

            // Both rectangles come from world corners, so they are compared in the same space; a
            // partial overlap is enough to count as a drop.
            return GetScreenCoordinates(rt).Overlaps(dragTokenRect);
        }

        private Rect GetScreenCoordinates(RectTransform rt)
        {
            Vector3[] corners = new Vector3[4];
            rt.GetWorldCorners(corners);
            // Corner 0 is bottom-left and corner 2 is top-right, so corners (100,50) and (300,150)
            // give a rect at (100,50) that is 200 wide and 100 high.
            return new Rect(corners[0].x, corners[0].y, corners[2].x - corners[0].x, corners[2].y - corners[0].y);
        }
    }
}
