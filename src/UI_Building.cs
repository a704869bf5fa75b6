/*
 * Screen-space UI for one building: it follows the building's world position every frame, lays out
 * input slots in a circle, shows the output icon and reward tokens, and turns clicks into fill,
 * return or collect actions. Initialize must run first; it wires building batch updates and
 * inventory changes to slot refreshes. UpdateSlotsState computes availability, which gates filling
 * and picks what FlashUnavailableSlots highlights. While converted resources wait to be collected,
 * slot setup is deferred through setupSlotsPending, and isAnimating blocks overlapping fill,
 * return and collect actions.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Pelneno
{
    public class UI_Building : MonoBehaviour
    {
        [Header("Components References")]
        [SerializeField] private RectTransform outputRT;
        [SerializeField] private Image outputSlotIMG;
        [SerializeField] private Image outputSlotOverlayIMG;
        [SerializeField] private CanvasGroup outputSlotOverlayCanvasGroup;
        [SerializeField] private RectTransform inputSlotsParentRT;
        [SerializeField] private RectTransform rewardsParentRT;
        [SerializeField] private GameObject filledIconGO;
        [SerializeField] private Animator animator;
        [SerializeField] private UI_InputHandler centralInputHandler;
        [SerializeField] private RectTransform tooltipPosition;

        [Header("Assets References")]
        [SerializeField] private UI_BuildingSlotsIconsSO slotIconsSO;
        [SerializeField] private GameObject resourceTokenPrefab;

        [Header("Setup")]
        [SerializeField] private float inputSlotsRadius;
        /// <summary>
        /// Horizontal distance between the centres of neighbouring reward tokens.
        /// </summary>
        [SerializeField] private float rewardTokensHorizontalSpace;

        /// <summary>
        /// Either the single output or the OR of the first two distinct outputs; picks the output
        /// icon.
        /// </summary>
        private ResourceType outputType;
        private List<UI_BuildingInputSlot> inputSlots;

        private Building building;
        private RectTransform canvasScalerRT;
        private RectTransform rectTransform;

        /// <summary>
        /// Last result of CheckBuildingInputAvailability, or false when the building is not
        /// functioning; OnFillRequest refuses to fill without it.
        /// </summary>
        private bool fullAvailability;
        /// <summary>
        /// Recomputed by UpdateSlotsState only while the building is functioning;
        /// FlashUnavailableSlots reads these two lists.
        /// </summary>
        private List<UI_BuildingInputSlot> unavailableInputSlots;
        private List<ResourceType> unavailableResources;

        /// <summary>
        /// Grown by UpdateRewardResourceTokens; extra tokens are deactivated rather than destroyed.
        /// </summary>
        private List<UI_ResourceToken> rewardResourceTokens = new List<UI_ResourceToken>();

        private int animatorRewardID;

        /// <summary>
        /// Set when SetupSlots is called while rewards wait; cleared and acted on once tokens are
        /// collected.
        /// </summary>
        private bool setupSlotsPending;
        /// <summary>
        /// Set by AnimationEventOnCollectionEnd; StopCollectionAnimation waits for it.
        /// </summary>
        private bool collectAnimationEnded;

        /// <summary>
        /// Stops a second flash tween from starting while one is running.
        /// </summary>
        private bool isFlashing;
        private float flashDuration;

        public bool isAnimating;
        public int animatorCollectID;

        public UnityEvent OnResourcesCollected = new UnityEvent();
        public UnityEvent OnPositionUpdated = new UnityEvent();
        public UnityEvent OnCentralClicked = new UnityEvent();

        public RectTransform OutputRT => outputRT;
        public bool HasConvertedResources => building.HasConvertedResources;
        public List<ResourceType> ResourcesToCollect => building.ConvertedResources;
        public Animator Animator => animator;
        public bool FullAvailability => fullAvailability;
        public Vector3 TooltipPosition => tooltipPosition.position;

        /// <summary>
        /// Order matters: rectTransform and inputSlots must exist before SetupSlots and
        /// UpdatePosition use them.
        /// </summary>
        public void Initialize(Building building, RectTransform canvasScalerRT)
        {
            this.building = building;
            this.canvasScalerRT = canvasScalerRT;

            rectTransform = (RectTransform)transform;
            GetInputSlotsComponents();
            SetupSlots();
            UpdatePosition();

            animatorCollectID = Animator.StringToHash("collect");

            building.UiBuilding = this;

            building.OnBatchUpdated.AddListener(SetupSlots);

            // Every broadcast inventory change re-evaluates which inputs this building can
            // receive.
            GameLoopManager.Instance.Inventory.OnChange.AddListener(UpdateSlotsState);
            centralInputHandler.OnClick.AddListener(OnCentralClick);
            centralInputHandler.OnHold.AddListener(OnCentralHold);


            animatorRewardID = Animator.StringToHash("reward");

            flashDuration = GameLoopManager.Instance.Config.unavailableFlashingStepDuration;
        }

        private void Update()
        {
            // Runs every frame so the UI stays over the building as the camera moves.
            UpdatePosition();
        }

        private void UpdatePosition()
        {
            var screenPoint = Camera.main.WorldToScreenPoint(building.transform.position);
            // Screen pixels become 0..1 viewport fractions, then canvas units: point (960, 540) on
            // a 1920x1080 camera with a 1600x900 canvas gives (800, 450).
            var viewportPos = new Vector2(screenPoint.x / Camera.main.pixelWidth, screenPoint.y / Camera.main.pixelHeight);
            rectTransform.anchoredPosition = new Vector2(viewportPos.x * canvasScalerRT.sizeDelta.x, viewportPos.y * canvasScalerRT.sizeDelta.y);

            OnPositionUpdated?.Invoke();
        }

        private void GetInputSlotsComponents()
        {
            // The parameterless GetComponentsInChildren skips inactive objects, so only slots
            // active at Initialize time are collected.
            inputSlots = new List<UI_BuildingInputSlot>(inputSlotsParentRT.GetComponentsInChildren<UI_BuildingInputSlot>());

            foreach (var slot in inputSlots)
            {
                slot.uiBuilding = this;
                slot.OnFill.AddListener(OnSlotFilled);
                slot.OnReturn.AddListener(OnSlotReturned);
            }
        }

        /// <summary>
        /// Also the OnBatchUpdated handler; it is deferred while converted resources wait, so the
        /// reward display is not replaced.
        /// </summary>
        public void SetupSlots()
        {
            if (building.HasConvertedResources)
            {
                setupSlotsPending = true;
                return;
            }

            filledIconGO.SetActive(false);

            var slotCount = building.InputBatch.ResourcesToFill.Count;
            // With 3 slots the step is 120°, putting slots at 0°, 120° and 240°; slot 0 sits at
            // (radius, 0). With 0 slots the float division gives Infinity, but no slot uses it.
            var partialAngle = (360f / slotCount);

            for (var i = 0; i < inputSlots.Count; i++)
            {
                if (i < slotCount)
                {
                    var angle = (partialAngle * i) * Mathf.PI / 180;
                    var x = inputSlotsRadius * Mathf.Cos(angle);
                    var y = inputSlotsRadius * Mathf.Sin(angle);

                    inputSlots[i].gameObject.SetActive(true);
                    inputSlots[i].Set(building.InputBatch.ResourcesToFill[i]);
                    inputSlots[i].ShowSlotIcon();

                    // Each batch entry gets a reference to the slot now showing it.
                    building.InputBatch.ResourcesToFill[i].AssignedSlot = inputSlots[i];

                    (inputSlots[i].transform as RectTransform).anchoredPosition = new Vector2(x, y);
                }
                else
                {
                    // Slots beyond the batch size are hidden, not destroyed, so a larger batch
                    // later can reuse them.
                    inputSlots[i].gameObject.SetActive(false);
                }
            }

            SetupOutputSlot();
            UpdateSlotsState();
        }

        private void SetupOutputSlot()
        {        
            // Outputs [Food, Food, Energy] become [Food, Energy], giving icon type Food | Energy;
            // a third distinct output is left out of the icon but still gets a token. An empty
            // list makes outputs[0] throw.
            var outputs = building.OutputResources.Distinct().ToList();
            var outputType = outputs[0];


            if (outputs.Count > 1)
            {
                outputType |= outputs[1];
            }

            this.outputType = outputType;
            UpdateOutputSlot();
            UpdateRewardResourceTokens(outputs);
        }

        private void UpdateOutputSlot()
        {
            // The unavailable icon shows when inputs are missing or the building is not
            // functioning; the overlay always uses the flashing sprite and is revealed only by the
            // fade in FlashUnavailableSlots.
            outputSlotIMG.sprite = slotIconsSO.GetOutputIconSprite(outputType, !fullAvailability || !building.IsFunctioning ? OutputIconState.Unavailable : OutputIconState.Available); 
            outputSlotOverlayIMG.sprite = slotIconsSO.GetOutputIconSprite(outputType, OutputIconState.Flashing); 
        }

        public void UpdateRewardResourceTokens(List<ResourceType> rewardResources)
        {
            if (rewardResources.Count == 0)
            {
                Debug.LogError($"UI_Building failed to UpdateRewardResourceTokens cause reward count is zero.");
                return;
            }

            // Increases the amount of tokens available to show every reward resource.
            if (rewardResources.Count > rewardResourceTokens.Count)
            {
                var amountOfTokens = rewardResources.Count - rewardResourceTokens.Count;

                for (var i = 0; i < amountOfTokens; i++)
                {
                    var token = Instantiate(resourceTokenPrefab, rewardsParentRT).GetComponent<UI_ResourceToken>();
                    var rect = (RectTransform)token.transform;
                    rect.localScale = new Vector3(1f, 1f, 1f);
                    rewardResourceTokens.Add(token);
                }
            }

            // Centres the row around zero: 3 tokens spaced 50 apart give offset -50 and positions
            // -50, 0, 50; one token sits at 0.
            var offset = (1 - rewardResources.Count) * rewardTokensHorizontalSpace * 0.5f;

            for (var i = 0; i < rewardResources.Count; i++)
            {
                rewardResourceTokens[i].Set(rewardResources[i]);
                rewardResourceTokens[i].RectTransform.anchoredPosition = new Vector2(offset + i * rewardTokensHorizontalSpace, 0f);
                rewardResourceTokens[i].gameObject.SetActive(true);
            }

            for (var i = rewardResources.Count; i < rewardResourceTokens.Count; i++)
            {
                rewardResourceTokens[i].gameObject.SetActive(false);
            }
        }

        private void UpdateSlotsState()
        {
            // Skipped while rewards wait, so availability is not recomputed during collection.
            if (building.HasConvertedResources)
            {
                return;
            }

            if (building.IsFunctioning)
            {
                fullAvailability = GameLoopManager.Instance.Inventory.CheckBuildingInputAvailability(building.InputBatch);
                // Read after CheckBuildingInputAvailability has updated the batch; only visible
                // slots count.
                unavailableInputSlots = inputSlots.Where(s => s.gameObject.activeInHierarchy && !s.IsResourceAvailable).ToList();
                unavailableResources = unavailableInputSlots.Select(s => s.Type).Distinct().ToList();

                // Distributes multiple water types into concrete ones.
                var multipleResources = unavailableResources.Where(r => !r.HasSingleValue()).ToList();
                // Removal works on unavailableResources while the loop walks the separate
                // multipleResources list: [PotableWater | IrrigationWater, PotableWater] becomes
                // [PotableWater, IrrigationWater] after Distinct.
                foreach (var multipleResource in multipleResources)
                {
                    unavailableResources.Remove(multipleResource);
                    unavailableResources.AddRange(multipleResource.SplitValues());
                }
                unavailableResources = unavailableResources.Distinct().ToList();
            }
            else
            {
                // A non-functioning building marks every visible slot unavailable and keeps the
                // unavailable lists from its last functioning check.
                fullAvailability = false;
                var activeSlots = inputSlots.Where(s => s.gameObject.activeInHierarchy).ToList();

                foreach (var slot in activeSlots)
                {
                    slot.SetResourceAvailability(false);
                }
            }
            UpdateOutputSlot();
        }

        /// <summary>
        /// async void, started without awaiting from a click; the check order means a flash can
        /// play even while an animation runs.
        /// </summary>
        private async void OnFillRequest()
        {
            if (GameLoopManager.Instance.GameState != GameState.Round)
            {
                return;
            }
            

            if (!fullAvailability)
            {
                 
                FlashUnavailableSlots(); 
                return;
            }

            if (isAnimating)
            {
                return;
            }

            SetAsAnimating(true);

            // The filled icon appears only after every slot animation has finished.
            await GameLoopManager.Instance.Inventory.ProvideInput(building.InputBatch);
            filledIconGO.SetActive(true);

            SetAsAnimating(false);
        }

        private async void OnReturnRequest()
        {
            if (GameLoopManager.Instance.GameState != GameState.Round)
            {
                return;
            }

            if (isAnimating)
            {
                return;
            }

            SetAsAnimating(true);

            // The filled icon is hidden before the return animations start.
            filledIconGO.SetActive(false);

            await GameLoopManager.Instance.Inventory.ReturnInput(building.InputBatch);

            SetAsAnimating(false);
        }

        private void OnSlotFilled()
        {
            // Single-slot fills show the icon only when they complete the batch.
            if (building.InputBatch.EmptyResources.Count == 0)
            {
                filledIconGO.SetActive(true);
            }
        }

        private void OnSlotReturned()
        {
            filledIconGO.SetActive(false);
        }

        private void SetAsAnimating(bool state)
        {
            isAnimating = state;

            // Only visible slots that are currently available get the flag.
            var activeSlots = inputSlots.Where(s => s.gameObject.activeInHierarchy && s.IsResourceAvailable).ToList();
            activeSlots.ForEach(s => s.isAnimating = state);
        }

        public void FlashUnavailableSlots()
        {
            // The sound plays on every call, even when a flash is already running.
            AudioManager.Instance.PlayInvalidMove();

            if (isFlashing)
            {
                return;
            }

            isFlashing = true;
            outputSlotOverlayCanvasGroup.alpha = 0f;

            // Four yoyo loops go 0→1→0→1→0, so the overlay ends hidden; with a step of 0.2 s the
            // flash lasts 0.8 s.
            outputSlotOverlayCanvasGroup.DOFade(1f, flashDuration)
                .SetLoops(4, LoopType.Yoyo)
                .OnComplete(() => { isFlashing = false; });

            foreach (var slot in unavailableInputSlots)
            {
                slot.Flash();
            }

            GameLoopManager.Instance.UIManager.FlashInventory(unavailableResources);
        }

        /// <summary>
        /// Hides slot icons and starts their conversion animations, raises the reward animator bool
        /// partway through, then waits for the slot animations and for at least 2 seconds.
        /// </summary>
        public async UniTask PlayConversionAnimation()
        {
            var activeSlots = inputSlots.Where(s => s.gameObject.activeInHierarchy).ToList();
            var tasks = new List<UniTask>();

            foreach (var slot in activeSlots)
            {
                slot.HideSlotIcon();
                tasks.Add(slot.AnimateToConversion());
            }

            // Waits 35% of the configured duration: 1.5 s gives Mathf.RoundToInt(525) = 525 ms.
            await UniTask.Delay(Mathf.RoundToInt(GameLoopManager.Instance.Config.inputSlotsConversionAnimationDuration * 1000f * 0.35f));
            animator.SetBool(animatorRewardID, true);

            tasks.Add(UniTask.Delay(2000));

            await UniTask.WhenAll(tasks);
        }

        /// <summary>
        /// OnCentralClicked fires before any check, so listeners hear every click; after that,
        /// collecting wins, Fake buildings ignore the click, a non-functioning building shows the
        /// calendar tooltip, and otherwise a full batch is returned or an incomplete one filled.
        /// </summary>
        private void OnCentralClick()
        {
            OnCentralClicked?.Invoke();

            if (GameLoopManager.Instance.GameState != GameState.Round)
            {
                return;
            }

            if (building.HasConvertedResources)
            {
                // A click while the tokens still fly is ignored, so they are collected once.
                if (isAnimating)
                {
                    return;
                }

                AudioManager.Instance.PlayResourceCollected();

                // Not awaited; isAnimating is set before its first await, so a second click
                // already meets the check above.
                AnimateRewardingResources();
                OnResourcesCollected?.Invoke();
                return;
            }

            if (building.Type == BuildingType.Fake)
            {
                return;
            }

            if (!building.IsFunctioning)
            {
                GameLoopManager.Instance.UIManager.Calendar.ShowTooltip();
                return;
            }

            if (building.InputBatch.IsFull)
            {
                OnReturnRequest();
            }
            else
            {
                OnFillRequest();
            }
        }

        private void OnCentralHold()
        {
            // A hold opens the building's detail view through UIManager, except outside a round or
            // on Fake buildings.
            if (GameLoopManager.Instance.GameState != GameState.Round || building.Type == BuildingType.Fake)
            {
                return;
            }

            GameLoopManager.Instance.UIManager.ShowBuilding(building);
        }

        /// <summary>
        /// Token flights and the collect animation run side by side; the deferred SetupSlots runs
        /// only after both end.
        /// </summary>
        public async UniTask AnimateRewardingResources()
        {
            isAnimating = true;
            filledIconGO.SetActive(false);

            var tasks = new List<UniTask>();
            tasks.Add(AnimateRewardingResourceTokens());
            tasks.Add(StopCollectionAnimation());

            await UniTask.WhenAll(tasks);
            isAnimating = false;

            if (setupSlotsPending)
            {
                setupSlotsPending = false;
                SetupSlots();
            }
            // Invokes OnChange directly, so listeners are notified even outside a round, unlike
            // FireChangeEvent.
            GameLoopManager.Instance.Inventory.OnChange?.Invoke();
        }
        
        private async UniTask AnimateRewardingResourceTokens()
        {
            var activeTokens = rewardResourceTokens.Where(t => t.gameObject.activeInHierarchy).ToList();
            var tasks = new List<UniTask>();

            // Taken before the flights start, since each finished flight calls
            // ReturnConvertedResources for its token.
            var collectedResources = building.ConvertedResources.Distinct().ToList();
            
            foreach (var token in activeTokens)
            {
                tasks.Add(AnimateRewardingResource(token));
            }

            await UniTask.WhenAll(tasks);
            GameLoopManager.Instance.ResourcesWereCollected(collectedResources);
        }

        
        /// <summary>
        /// Clears the flag, starts the collect animation and waits until
        /// AnimationEventOnCollectionEnd sets the flag; if that never runs, the wait never ends.
        /// </summary>
        private async UniTask StopCollectionAnimation()
        {
            collectAnimationEnded = false;
            animator.SetBool(animatorCollectID, true);
            await UniTask.WaitUntil(() => collectAnimationEnded);
        }

        /// <summary>
        /// Collects one token of the given type; it does nothing when no visible token has that
        /// type or when a bulk collection has set isAnimating.
        /// </summary>
        public async UniTask AnimateRewardingResource(ResourceType resourceType)
        {
            var token = rewardResourceTokens.FirstOrDefault(t => t.gameObject.activeInHierarchy && t.Type == resourceType);

            if (token == null || isAnimating)
            {
                return;
            }

            OnResourcesCollected?.Invoke();

            var tasks = new List<UniTask>();
            tasks.Add(AnimateRewardingResource(token));

            // Counted before removal, so 1 means this token is the last, and the collect animation
            // plays only then.
            if (rewardResourceTokens.Count(t => t.gameObject.activeInHierarchy) == 1)
            {
                filledIconGO.SetActive(false);
                tasks.Add(StopCollectionAnimation());
            }

            await UniTask.WhenAll(tasks);
            token.gameObject.SetActive(false);
            // The token is removed from the pool and destroyed, so a later
            // UpdateRewardResourceTokens creates a new one in its place.
            rewardResourceTokens.Remove(token);
            Destroy(token.gameObject);

            if (setupSlotsPending)
            {
                setupSlotsPending = false;
                SetupSlots();
            }
        }

        public async UniTask AnimateRewardingResource(UI_ResourceToken token)
        {
            var to = RTUtils.SwitchToRectTransform(
                GameLoopManager.Instance.UIManager.GetInventoryResourceTokenRectTransform(token.Type),
                token.RectTransform
            );

            // Each token gets a random duration between the configured minimum and maximum, so
            // tokens land at different times; the target comes from the inventory token of the
            // same type.
            await token.RectTransform.DOAnchorPos(to, Random.Range(GameLoopManager.Instance.Config.inputSlotsInventoryAnimationDurationMin, GameLoopManager.Instance.Config.inputSlotsInventoryAnimationDurationMax)).ToUniTask();
            // The converted resource is handed back only after the token arrives.
            building.ReturnConvertedResources(token.Type);
        }

        /// <summary>
        /// Releases the wait in StopCollectionAnimation and resets both animator bools so the next
        /// collection starts from idle.
        /// </summary>
        public void AnimationEventOnCollectionEnd()
        {
            collectAnimationEnded = true;
            animator.SetBool(animatorCollectID, false);
            animator.SetBool(animatorRewardID, false);
        }
    }
}
