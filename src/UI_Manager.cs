/*
 * Central HUD controller for popups, building overlays, the resource inventory, a dragged resource
 * token, the touch camera and tooltips. Only one popup is open at a time: a request stores the
 * popup to show next and closes the open one, and the close callback wired in Start then shows the
 * stored one. GetInventory must run before the other inventory methods, since they read the
 * dictionary it builds. Drag methods run in the order Attach, Update, Detach. Tooltips come either
 * from a shared master instance or from a pool that refills as pooled tooltips hide.
 */
using BitBenderGames;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Pelneno
{
    public class UI_Manager : MonoBehaviour
    {
        [SerializeField]
        MobileTouchCamera mobileTouchCamera = default;

        [SerializeField]
        Image inputBlocker = default;

        [Header("HUD")]
        [SerializeField]
        private UI_Calendar calendar = default;

        public UI_Calendar Calendar => calendar;

        [Header("Popups References")]
        [SerializeField]
        private UI_SettingsPopup settingsPopup;

        [SerializeField]
        private UI_NewMonthPopup newMonthPopup;

        [SerializeField]
        private UI_BuildingPopup buildingPopup;

        [SerializeField]
        private UI_CalendarPopup calendarPopup;

        [SerializeField]
        private UI_EndScreenPopup endScreenPopup;

        [SerializeField]
        private UI_RestartPopup restartPopup;

        [SerializeField]
        private UI_EndTurnConfirmationPopup endTurnPopup;

        [SerializeField]
        private UI_Popup tutorialPopup = default;


        [Header("Tooltips References")]
        [SerializeField]
        private UI_Tooltip masterTooltip = default;

        [SerializeField]
        private RectTransform tooltipsParent = default;

        [SerializeField]
        private UI_Tooltip tooltipPrefab = default;

        [SerializeField]
        private RectTransform tooltipCanvasRT = default;

        [SerializeField]
        private Image masterTooltipParent = default;

        [Header("Buildings UI")]
        [SerializeField]
        private GameObject buildingUIPrefab = default;

        [SerializeField]
        private Canvas buildingCanvas = default;

        [Header("Inventory")]
        [SerializeField]
        private RectTransform inventoryParentRT;

        [SerializeField]
        private UI_ResourceToken dragResourceToken = default;

        [SerializeField]
        private RectTransform hudCanvasRT = default;

        [Header("Happiness")]
        [SerializeField]
        private RectTransform happinessProgressIconRT = default;

        /// <summary>
        /// Hidden pool tooltips ready for reuse; each returns itself here through its OnHide
        /// listener.
        /// </summary>
        readonly List<UI_Tooltip> tooltipsPools = new List<UI_Tooltip>();

        /// <summary>
        /// Popup currently shown, or null; cleared by OnPopupClosed.
        /// </summary>
        UI_Popup openPopup;
        /// <summary>
        /// Popup waiting for the open one to finish closing; a second request before that replaces
        /// it, so only the latest is shown.
        /// </summary>
        UI_Popup nextPopupToShow;

        Dictionary<ResourceType, UI_ResourceInventory> inventory;

        /// <summary>
        /// Guards FlashInventory so a second call while flashes run returns at once.
        /// </summary>
        bool isInventoryFlashing = false;

        public UnityEvent<ResourceType> OnInventoryResourceDragBegin = new UnityEvent<ResourceType>();
        public UnityEvent<UI_ResourceToken> OnInventoryResourceDragEnd = new UnityEvent<UI_ResourceToken>();

        float dragResourceDetachDuration;

        #region Initialization

        void Start()
        {
            // Return tween length for a dropped token, taken from the config's minimum inventory
            // animation duration.
            dragResourceDetachDuration = GameLoopManager.Instance.Config.inputSlotsInventoryAnimationDurationMin;

            // Every popup reports its close here so the queue in ShowNextPopup can advance.
            settingsPopup.Popup.OnAfterClose.AddListener(OnPopupClosed);
            newMonthPopup.Popup.OnAfterClose.AddListener(OnPopupClosed);
            buildingPopup.Popup.OnAfterClose.AddListener(OnPopupClosed);
            calendarPopup.Popup.OnAfterClose.AddListener(OnPopupClosed);
            endScreenPopup.Popup.OnAfterClose.AddListener(OnPopupClosed);
            endTurnPopup.Popup.OnAfterClose.AddListener(OnPopupClosed);
            restartPopup.Popup.OnAfterClose.AddListener(OnPopupClosed);
            tutorialPopup.OnAfterClose.AddListener(OnPopupClosed);

            // Shows the month popup at each new round after the first.
            GameLoopManager.Instance.onNewRoundStarted += OnNewRound;

            masterTooltip.CanvasRT = tooltipCanvasRT;
            // When the master tooltip hides, its parent stops catching raycasts again.
            masterTooltip.OnHide.AddListener(HideMasterTooltipParent);
        }

        public void BlockInput(bool active)
        {
            // Enabling raycastTarget lets the blocker image catch pointer events, so nothing under
            // it receives them.
            inputBlocker.raycastTarget = active;
        }

        #endregion

        #region Popups

        public void ShowTutorial()
        {
            nextPopupToShow = tutorialPopup;
            ShowNextPopup();
        }

        public void ShowSettings()
        {
            nextPopupToShow = settingsPopup.Popup;
            ShowNextPopup();
        }

        public void ShowNewMonth()
        {
            nextPopupToShow = newMonthPopup.Popup;
            ShowNextPopup();
        }

        public void ShowCalendar()
        {
            // Info is refreshed before queuing, so the popup shows current data when it opens.
            calendarPopup.UpdateInfo();
            nextPopupToShow = calendarPopup.Popup;
            ShowNextPopup();
        }

        public void ShowBuilding(Building building)
        {
            buildingPopup.UpdateInfo(building);
            nextPopupToShow = buildingPopup.Popup;
            ShowNextPopup();
        }

        [ContextMenu("End")]
        public void ShowEndScreen()
        {
            nextPopupToShow = endScreenPopup.Popup;
            ShowNextPopup();
        }

        public void ShowRestart()
        {
            nextPopupToShow = restartPopup.Popup;
            // ShowRestart passes true and ShowQuit passes false to this same popup.
            restartPopup.Setup(true);
            ShowNextPopup();
        }

        public void ShowQuit()
        {
            nextPopupToShow = restartPopup.Popup;
            restartPopup.Setup(false);
            ShowNextPopup();
        }

        public void ShowEndTurnConfirmation()
        {
            nextPopupToShow = endTurnPopup.Popup;
            ShowNextPopup();
        }

        void ShowNextPopup()
        {
            // With a popup open, only a close is requested; the stored popup is shown by
            // OnPopupClosed after the close finishes.
            if (openPopup != null)
            {
                openPopup.Close(false);
            }
            else
            {
                openPopup = nextPopupToShow;
                nextPopupToShow = null;

                openPopup.Show();
            }
        }

        void OnPopupClosed(UI_Popup popup)
        {
            // A close from a popup that is not the tracked one leaves openPopup alone but still
            // lets a pending popup show.
            if (openPopup == popup)
            {
                openPopup = null;
            }

            if (nextPopupToShow != null)
            {
                ShowNextPopup();
            }
        }

        void OnNewRound(int round)
        {
            // Round 1 gets no new-month popup; every later round shows it.
            if (round == 1)
            {
                return;
            }

            ShowNewMonth();
        }

        #endregion

        #region Buildings

        public void InitializeBuildings(List<Building> buildings)
        {
            // Each building gets its own UI object on the building canvas, uniformly scaled by the
            // config's mobile UI scale.
            var scale = GameLoopManager.Instance.Config.uiScaleMobile;

            foreach (var building in buildings)
            {
                var buildingObject = Object.Instantiate(buildingUIPrefab, buildingCanvas.transform);
                buildingObject.name = "UI_Building(" + building.name + ")";
                buildingObject.transform.localScale = Vector3.one * scale;
                var buildingUI = buildingObject.GetComponent<UI_Building>();
                buildingUI.Initialize(building, buildingCanvas.transform as RectTransform);
            }
        }

        #endregion

        #region Inventory

        public void GetInventory()
        {
            inventory = new Dictionary<ResourceType, UI_ResourceInventory>();

            // Dictionary.Add throws if two slots share a type, so each ResourceType must appear
            // only once under the parent.
            foreach (var res in inventoryParentRT.GetComponentsInChildren<UI_ResourceInventory>())
            {
                inventory.Add(res.Type, res);
            }
        }

        public RectTransform GetInventoryResourceTokenRectTransform(ResourceType resourceType)
        {
            // Happiness has no inventory slot; its token target is the happiness progress icon
            // instead.
            if (resourceType == ResourceType.Happiness)
            {
                return happinessProgressIconRT;
            }

            if (!inventory.ContainsKey(resourceType))
            {
                throw new System.Exception(string.Format("Unsupported inventory type {0}", resourceType));
            }

            return inventory[resourceType].Token.transform as RectTransform;
        }

        /// <summary>
        /// Callers cannot await this async void method, and the flag stays set until every flash
        /// ends. Example: flashing two known types and one missing type starts two flashes and
        /// skips the missing type.
        /// </summary>
        public async void FlashInventory(List<ResourceType> unavailableResources)
        {
            if (isInventoryFlashing)
            {
                return;
            }

            isInventoryFlashing = true;
            var tasks = new List<UniTask>();

            foreach (var res in unavailableResources)
            {
                if (inventory.ContainsKey(res))
                {
                    tasks.Add(inventory[res].Flash());
                }
            }

            // With no matching types the list is empty, so WhenAll completes at once and the flag
            // clears.
            await UniTask.WhenAll(tasks);

            isInventoryFlashing = false;
        }

        public void InformInventoryForResourcesToCollect(List<ResourceType> resources)
        {
            foreach (var res in resources)
            {
                // Happiness is skipped because it has no slot; any other type missing from the
                // dictionary throws KeyNotFoundException on the index.
                if (res != ResourceType.Happiness)
                {
                    inventory[res].HasResourcesToCollect = true;
                }
            }
        }

        public void DisableCollectionNotice(ResourceType resource)
        {
            inventory[resource].HasResourcesToCollect = false;
        }

        public UI_ResourceInventory GetResourceInventory(ResourceType resourceType)
        {
            if (!inventory.ContainsKey(resourceType))
            {
                return null;
            }

            return inventory[resourceType];
        }

        #endregion

        #region Dragging

        public void AttachDragResourceToken(ResourceType type, Vector2 screenPoint)
        {
            dragResourceToken.Set(type);
            dragResourceToken.gameObject.SetActive(true);
            // Places the token under the pointer before listeners hear that a drag began.
            UpdateDragResourceTokenPosition(screenPoint);
            OnInventoryResourceDragBegin?.Invoke(type);
        }

        public void UpdateDragResourceTokenPosition(Vector2 screenPoint)
        {
            dragResourceToken.RectTransform.anchoredPosition = ScreenPointToHUDAnchoredPosition(screenPoint);
        }

        public async void DetachDragResourceToken(Vector2 curScreenPoint, Vector2 returnScreenPoint)
        {
            // Listeners are told before the token moves, so they see it at the drop point.
            OnInventoryResourceDragEnd?.Invoke(dragResourceToken);

            await dragResourceToken.RectTransform.DOAnchorPos(ScreenPointToHUDAnchoredPosition(returnScreenPoint), dragResourceDetachDuration)
                .ToUniTask();

            // Hidden only after the tween, so it visibly returns to its slot.
            dragResourceToken.gameObject.SetActive(false);
        }

        Vector2 ScreenPointToHUDAnchoredPosition(Vector2 screenPoint)
        {
            // Divides the screen point by the camera's pixel size, then scales the ratio to the
            // HUD canvas size, measured from the bottom-left. Example: point (960, 270) on a
            // 1920x1080 camera with a 1600x900 canvas gives ratio (0.5, 0.25) and position (800,
            // 225).
            var screenRatio = new Vector2(screenPoint.x / Camera.main.pixelWidth, screenPoint.y / Camera.main.pixelHeight);
            var anchoredPosition = new Vector2(screenRatio.x * hudCanvasRT.sizeDelta.x, screenRatio.y * hudCanvasRT.sizeDelta.y);
            return anchoredPosition;
        }

        #endregion

        #region Camera

        public void EnableTouchCamera()
        {
            mobileTouchCamera.enabled = true;
        }

        public void DisableTouchCamera()
        {
            mobileTouchCamera.enabled = false;
        }

        #endregion

        #region Tooltips

        public async UniTask<UI_Tooltip> ShowTooltip(string content, TooltipOrigin origin, Vector2 screenPosition, bool useMasterTooltip = false, float autoHideDuration = 0)
        {
            // The master tooltip is a single shared instance; its parent image starts catching
            // raycasts here and stops when it hides.
            if (useMasterTooltip)
            {
                masterTooltipParent.raycastTarget = true;
                masterTooltip.Show(content, origin, screenPosition, autoHideDuration);
                return masterTooltip;
            }

            // Pool tooltips are separate instances, so several can be shown at once.
            var tooltip = await GetTooltipFromPool();
            tooltip.Show(content, origin, screenPosition, autoHideDuration);

            return tooltip;
        }

        async UniTask<UI_Tooltip> GetTooltipFromPool()
        {
            UI_Tooltip tooltip;

            if (tooltipsPools.Count == 0)
            {
                // A new tooltip is wired to return itself to the pool on hide, and the caller
                // waits one frame before it is shown.
                tooltip = Object.Instantiate(tooltipPrefab, tooltipsParent);
                tooltip.OnHide.AddListener(ReturnTooltipToPool);
                tooltip.CanvasRT = tooltipCanvasRT;
                await UniTask.NextFrame();
            }
            else
            {
                // Reuses the oldest pooled tooltip first.
                tooltip = tooltipsPools[0];
                tooltipsPools.RemoveAt(0);
            }

            return tooltip;
        }

        void ReturnTooltipToPool(UI_Tooltip tooltip)
        {
            tooltipsPools.Add(tooltip);
        }

        void HideMasterTooltipParent(UI_Tooltip tooltip)
        {
            masterTooltipParent.raycastTarget = false;
        }

        #endregion
    }
}
