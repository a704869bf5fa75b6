/*
 * Runs the month-by-month turn cycle as a scene singleton. Each round grants start-of-round
 * resources to three fake buildings, applies the current month's event and starts every building's
 * round. EndRound waits until no converted resources are left on buildings, advances the calendar,
 * runs the buildings' end work alongside the day-night cycle, applies the happiness penalty and
 * then starts the next round. CurrentEvent is read from the deck by the calendar's month, so it
 * changes as soon as the calendar advances. gameState blocks repeat EndRound calls during the
 * awaited end phase, and one-round effects such as accidents undo themselves through onRoundEnd.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;

namespace Pelneno
{
    public class GameLoopManager : MonoBehaviour
    {
        [Header("References")]
        [SerializeField] ConfigSO config;
        /// <summary>
        /// Every building in play, fake ones included; Initialize throws when the list is empty,
        /// and all of them are started and ended together with each round.
        /// </summary>
        [SerializeField] List<Building> buildings;
        [SerializeField] UI_Manager uiManager;
        [SerializeField] DayAndNightController dayAndNightController;
        [SerializeField] WeatherController weatherController;
        /// <summary>
        /// The three fake buildings receive the start-of-game and start-of-round grants as
        /// converted resources.
        /// </summary>
        [SerializeField] FakeBuilding energyFakeBuilding;
        [SerializeField] FakeBuilding citizensFakeBuilding;
        [SerializeField] FakeBuilding waterFakeBuilding;
        [SerializeField] Material waterMaterial;

        ResourcesInventoryManager inventoryManager;
        EventDeck eventDeck;
        Calendar calendar;

        /// <summary>
        /// Incremented when each round starts, so the first round is 1; round 1 gets the starting
        /// resources and rounds from 2 on get the periodic grants.
        /// </summary>
        int round = 0;

        GameState gameState;

        Building cityBuilding;
        /// <summary>
        /// Consecutive round ends with no converted resources on the City building; reset to zero
        /// when it has some.
        /// </summary>
        int roundsWithoutGainingHappiness = 0;

        /// <summary>
        /// Event of the month that just ended, saved before the calendar advances;
        /// GiveReturningCitizens uses it to undo last round's strike or funding change.
        /// </summary>
        EventType previousEvent = EventType.SunnyDay;

        /// <summary>
        /// Per-round tally of the converted resource types found on buildings at round start, one
        /// count per occurrence; cleared when each round starts.
        /// </summary>
        public List<ResourceVariable> resourcesCollectedAtStartOfRound = new List<ResourceVariable>();
        /// <summary>
        /// Reset to None and 0 each round and then set by the blackout, rain, strike or funding
        /// handling; only one event is current, so at most one of them writes it.
        /// </summary>
        public ResourceVariable resourceFromEvent;
        /// <summary>
        /// Building shut down by the latest accident; it isn't cleared when the building is
        /// repaired.
        /// </summary>
        public Building accidentBuilding;
        public UnityEvent<int> OnPenaltyChanged = new UnityEvent<int>();

        // == Returning Citizens == \\ 

        public int CitizensReturned = 0;

        // == Properties == \\
        public static GameLoopManager Instance { get; private set; }
        public ConfigSO Config => config;
        public ResourcesInventoryManager Inventory => inventoryManager;
        /// <summary>
        /// Looked up on every read, so once AdvanceCalendar has run it already reports the new
        /// month's event.
        /// </summary>
        public EventType CurrentEvent => eventDeck.GetEvent(calendar.CurrentMonth);
        public GameState GameState => gameState;
        public int CurrentRound => round;
        /// <summary>
        /// First three characters of the month's enum name, a comma, then the year.
        /// </summary>
        public string CurrentDate => $"{calendar.CurrentMonth.ToString().Substring(0,3)}, {calendar.CurrentYear}";
        public int HappinessGoal => config.happinessGoal;
        public UI_Manager UIManager => uiManager;
        /// <summary>
        /// True only when no building holds converted resources; EndRound applies the same check
        /// before ending a round.
        /// </summary>
        public bool CanAdvanceRound => buildings.Where(b => b.HasConvertedResources).Count() == 0;
        public WeatherController WeatherController => weatherController;

        // == Unity Events == \\ 
        public UnityAction<int> onNewRoundStarted;
        /// <summary>
        /// Invoked after each round's end phase and before the next round starts; accident repair
        /// subscribes here for a single call.
        /// </summary>
        public UnityAction onRoundEnd;

        /// <summary>
        /// Keeps the first instance; a later duplicate destroys its own GameObject and returns
        /// before Initialize, so game state is built only once.
        /// </summary>
        void Awake()
        {
            if (Instance != null)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
            Initialize();
        }

        /// <summary>
        /// Round 1 starts here rather than in Awake, after every scene object's Awake has run, and
        /// the building UI is built after it.
        /// </summary>
        async void Start()
        {
            uiManager.GetInventory();
            StartNewRound();


            uiManager.InitializeBuildings(buildings);
            // The tutorial check waits five frames after the building UI setup.
            await UniTask.DelayFrame(5);
            // A missing key defaults to 1, so the first launch shows the tutorial; it is set to 0
            // before showing, so later launches skip it.
            var showTutorial = PlayerPrefs.GetInt("ShowTutorial", 1);

            if (showTutorial == 1)
            {
                PlayerPrefs.SetInt("ShowTutorial", 0);
                uiManager.ShowTutorial();
                SetupTutorialTooltips();
            }
        }

        void Initialize()
        {
            Application.targetFrameRate = 30;
            // This also silences every Debug.Log call in this class.
            Debug.unityLogger.logEnabled = false;
            gameState = GameState.Initializing;

            if (config == null)
            {
                throw new Exception("GameLoopManager is missing its config.");
            }

            if (buildings.Count == 0)
            {
                throw new Exception("Buildings are not assigned.");
            }

            // Stays null if no City building is assigned. CheckHappinessPenalty reads it without
            // a null check.
            cityBuilding = buildings.FirstOrDefault(b => b.Type == BuildingType.City);

            // Buildings are initialized before StartNewGame and before Start begins round 1.
            buildings.ForEach(b => b.Initialize());

            StartNewGame();
        }

        void StartNewGame()
        {
            // Reset to 0 so the first StartNewRound makes it 1.
            round = 0;

            calendar = new Calendar(config.startingMonth, config.startingYear);
            inventoryManager = new ResourcesInventoryManager(new ResourcesInventoryState());
            eventDeck = new EventDeck(config.startingMonth);

            // Shuffled here and again whenever EndRound brings the calendar back to the starting
            // month.
            eventDeck.Shuffle();

            // Created once; each round mutates its fields instead of replacing it.
            resourceFromEvent = new ResourceVariable(ResourceType.None, 0);
        }

        void StartNewRound()
        {
            resourcesCollectedAtStartOfRound.Clear();
            resourceFromEvent.type = ResourceType.None;
            resourceFromEvent.value = 0;

            gameState = GameState.StartingRound;
            round++;

            Debug.Log($"<color=orange>New Round:</color> {round}");

            // Round 1 skips the periodic grants and gets the configured starting resources further
            // down instead.
            if (round > 1)
            {
                GiveStartRoundResources();
            }

            // Runs after the grants, so the tally includes what they set on the fake buildings.
            CheckConvertedResources();
            CheckForStrike();
            CheckForFunding();
            CheckForAccident();

            // Accidents have already switched off their building before it starts the round.
            buildings.ForEach(b => b.StartNewRound(CurrentEvent));

            if (round == 1)
            {
                GiveStartGameResources();
            }

            // Listeners receive the new round number.
            onNewRoundStarted?.Invoke(round);

            gameState = GameState.Round;

            if (round > 1)
            {
                AudioManager.Instance.PlayNewMonth();
            }
        }

        /// <summary>
        /// Ends the round only from the Round state with nothing left to collect. Switching to
        /// EndingRound first makes repeat calls return at the first check until StartNewRound sets
        /// Round again.
        /// </summary>
        public async void EndRound(bool skipTurn = false)
        {
            if (gameState != GameState.Round)
            {
                return;
            }

            if (buildings.Where(b => b.HasConvertedResources).Count() > 0)
            {
                return;
            }

            // Without skipTurn, if no non-fake building has a full input batch, a confirmation is
            // shown instead of ending the round.
            if (!skipTurn && buildings.Where(b => b.Type != BuildingType.Fake && b.InputBatch.IsFull).Count() == 0)
            {
                uiManager.ShowEndTurnConfirmation();
                return;
            }

            AudioManager.Instance.PlayEndRound();
            gameState = GameState.EndingRound;
            uiManager.BlockInput(true);

            // Saved before advancing, so the next round can compare the ended month's event with
            // the new one.
            previousEvent = CurrentEvent;
            calendar.AdvanceCalendar();

            // Reaching the starting month again reshuffles the deck for the next cycle of months.
            if (calendar.CurrentMonth == config.startingMonth)
            {
                eventDeck.Shuffle();
            }

            var tasks = new List<UniTask>();

            // Building end tasks and the day-night cycle for the new month's event run
            // concurrently, and input stays blocked until all of them finish.
            buildings.ForEach(b => tasks.Add(b.EndRound()));
            tasks.Add(dayAndNightController.ExecuteFullCycle(CurrentEvent));

            await UniTask.WhenAll(tasks);

            uiManager.BlockInput(false);

            // Runs after the building tasks, so it sees what the City building holds at the end of
            // this round.
            CheckHappinessPenalty();

            onRoundEnd?.Invoke();

            StartNewRound();
        }

        public void GameEnded()
        {
            // Each collected unit of happiness runs its own victory check, so only the first one
            // ends the game and opens the end screen.
            if (gameState == GameState.EndGame) return;

            gameState = GameState.EndGame;
            uiManager.ShowEndScreen();
        }

        // == Tutorial == \\ 

        async void SetupTutorialTooltips()
        {
            // Tooltips are requested one after another. The water hint is anchored to an inventory
            // slot rather than a fake building, so it gets no position listener below.
            var energyTooltip = await uiManager.ShowTooltip("<sprite=0> here to collect energy.", TooltipOrigin.TopRight, energyFakeBuilding.UiBuilding.TooltipPosition);
            var citizensTooltip = await uiManager.ShowTooltip("<sprite=0> here to collect citizens.", TooltipOrigin.TopRight, citizensFakeBuilding.UiBuilding.TooltipPosition);
            var waterTooltip = await uiManager.ShowTooltip("<sprite=0> here to collect non potable water.", TooltipOrigin.BottomLeft, uiManager.GetResourceInventory(ResourceType.NonPotableWater).TooltipPosition);

            SetTooltipToListenToResourceCollection(energyTooltip, energyFakeBuilding.UiBuilding);
            SetTooltipToListenToResourceCollection(citizensTooltip, citizensFakeBuilding.UiBuilding);
            SetTooltipToListenToResourceCollection(waterTooltip, waterFakeBuilding.UiBuilding);

            SetTooltipToListenToPositionUpdate(energyTooltip, energyFakeBuilding.UiBuilding);
            SetTooltipToListenToPositionUpdate(citizensTooltip, citizensFakeBuilding.UiBuilding);

            // Every inventory change retries the Purification Center hint until it can be shown.
            inventoryManager.OnChange.AddListener(ShowAssignTutorialTooltip);
        }

        void SetTooltipToListenToResourceCollection(UI_Tooltip tooltip, UI_Building uiBuilding)
        {
            UnityAction hideTooltip = () => tooltip.Hide(false);
            // Declared null first so the lambda can refer to itself; when the tooltip hides, it
            // removes the collection listener and then itself.
            UnityAction<UI_Tooltip> removeListeners = null;

            removeListeners = b =>
            {
                uiBuilding.OnResourcesCollected.RemoveListener(hideTooltip);
                b.OnHide.RemoveListener(removeListeners);
            };

            uiBuilding.OnResourcesCollected.AddListener(hideTooltip);
            tooltip.OnHide.AddListener(removeListeners);
        }

        void SetTooltipToListenToPositionUpdate(UI_Tooltip tooltip, UI_Building uiBuilding)
        {
            // Keeps the tooltip following the building until it hides, when both listeners are
            // removed.
            UnityAction updatePosition = () => tooltip.UpdatePosition(uiBuilding.TooltipPosition);
            UnityAction<UI_Tooltip> removeListeners = null;

            removeListeners = b =>
            {
                uiBuilding.OnPositionUpdated.RemoveListener(updatePosition);
                b.OnHide.RemoveListener(removeListeners);
            };

            uiBuilding.OnPositionUpdated.AddListener(updatePosition);
            tooltip.OnHide.AddListener(removeListeners);
        }

        async void ShowAssignTutorialTooltip()
        {
            var purificationCenter = buildings.FirstOrDefault(b => b.Type == BuildingType.PurificationCenter);

            // Returns while the Purification Center isn't fully available, staying subscribed so
            // the next inventory change tries again.
            if(!purificationCenter.UiBuilding.FullAvailability)
            {
                return;
            }

            // Unsubscribes before the tooltip is shown, so the hint appears once even if the
            // inventory changes while it is being shown.
            inventoryManager.OnChange.RemoveListener(ShowAssignTutorialTooltip);

            var assignTooltip = await uiManager.ShowTooltip("<sprite=0> here to assign resources to Purification Center.", TooltipOrigin.TopRight, purificationCenter.UiBuilding.TooltipPosition);

            SetTooltipToListenToPositionUpdate(assignTooltip, purificationCenter.UiBuilding);

            // Clicking the building's center hides the hint, and hiding removes that listener.
            UnityAction hideTooltip = () => assignTooltip.Hide(false);
            UnityAction<UI_Tooltip> removeListeners = null;

            removeListeners = tooltip =>
            {
                purificationCenter.UiBuilding.OnCentralClicked.RemoveListener(hideTooltip);
                tooltip.OnHide.RemoveListener(removeListeners);
            };

            purificationCenter.UiBuilding.OnCentralClicked.AddListener(hideTooltip);
            assignTooltip.OnHide.AddListener(removeListeners);
        }

        // == Resource Logic == \\ 

        void GiveStartGameResources()
        {
            // Each grant waits for its fake building's OnUISetup and sets the configured amount
            // then; a zero or negative amount registers nothing.
            if (config.startingResources.Citizens > 0)
            {
                citizensFakeBuilding.OnUISetup += () =>
                    citizensFakeBuilding.SetConvertedResources(ResourceType.Citizens, config.startingResources.Citizens);
            }

            if (config.startingResources.Energy > 0)
            {
                energyFakeBuilding.OnUISetup += () =>
                    energyFakeBuilding.SetConvertedResources(ResourceType.Energy, config.startingResources.Energy);
            }

            if (config.startingResources.NonPotableWater > 0)
            {
                waterFakeBuilding.OnUISetup += () =>
                    waterFakeBuilding.SetConvertedResources(ResourceType.NonPotableWater, config.startingResources.NonPotableWater);
            }
        }

        void GiveStartRoundResources()
        {
            GiveStartRoundEnergyResources();
            GiveStartRoundWaterResources();
            GiveReturningCitizens();
        }

        void GiveStartRoundEnergyResources()
        {
            // Example: a grant of 3 with a blackout penalty of 2 gives 1 energy and records -2 as
            // the event resource; the result has no lower bound.
            int startRoundEnergy = config.energyGivenAtStartOfRound;

            if (CurrentEvent == EventType.Blackout)
            {
                startRoundEnergy -= config.blackoutEnergyPenalty;
                resourceFromEvent.type = ResourceType.Energy;
                resourceFromEvent.value = -config.blackoutEnergyPenalty;

                Debug.Log($"<color=red>ResourcesAtStartOfRound:</color> -{config.blackoutEnergyPenalty} Energy due to Blackout.");
            }

            energyFakeBuilding.SetConvertedResources(ResourceType.Energy, startRoundEnergy);
            Debug.Log($"<color=green>ResourcesAtStartOfRound:</color> +{startRoundEnergy} Energy from Grid.");
        }

        void GiveStartRoundWaterResources()
        {
            int startRoundNonPotableWater = 0;

            // Wells give water on even rounds only. Example: round 4 with rain, wells 2 and rain 1
            // sets 3; round 3 without rain stays 0 and sets nothing.
            if (round % 2 == 0)
            {
                startRoundNonPotableWater += config.waterGivenAtStartOfRound;
                Debug.Log($"<color=green>ResourcesAtStartOfRound:</color> +{config.waterGivenAtStartOfRound} Non Potable Water from Wells.");
            }

            if (CurrentEvent == EventType.Rain)
            {
                startRoundNonPotableWater += config.rainWaterGivenAtStartOfRound;
                resourceFromEvent.type = ResourceType.NonPotableWater;
                resourceFromEvent.value = config.rainWaterGivenAtStartOfRound;

                Debug.Log($"<color=green>ResourcesAtStartOfRound:</color> +{config.rainWaterGivenAtStartOfRound} Non Potable Water from Rain.");
            }

            if (startRoundNonPotableWater > 0)
            {
                waterFakeBuilding.SetConvertedResources(ResourceType.NonPotableWater, startRoundNonPotableWater);
            }
        }

        void GiveReturningCitizens()
        {
            // The ended month's strike returns a citizen (+1) and its funding takes one back (-1),
            // while the new month's strike removes one and its funding adds one.
            int citizensBonus = 0;

            if (previousEvent == EventType.Strike)
            {
                citizensBonus += 1;
            }
            else if (previousEvent == EventType.Funding)
            {
                citizensBonus -= 1;
            }

            if (CurrentEvent == EventType.Strike)
            {
                citizensBonus -= 1;
            }
            else if (CurrentEvent == EventType.Funding)
            {
                citizensBonus += 1;
            }

            // A non-negative total changes the count handed out; otherwise the whole negative
            // bonus goes straight to the inventory. Example: 0 returned after a Funding month
            // gives -1, so the inventory loses one citizen and nothing is placed.
            if (CitizensReturned + citizensBonus >= 0)
            {
                CitizensReturned += citizensBonus;
            }
            else
            {
                inventoryManager.Add(ResourceType.Citizens, citizensBonus, false);
            }

            if (CitizensReturned > 0)
            {
                citizensFakeBuilding.SetConvertedResources(ResourceType.Citizens, CitizensReturned);
            }
            
            // Cleared so returned citizens are handed out once.
            CitizensReturned = 0;
        }

        // == Event Logic == \\ 

        void CheckForStrike()
        {
            if (CurrentEvent != EventType.Strike)
            {
                return;
            }
            // Only records the effect; the citizen count itself changes in GiveReturningCitizens.
            resourceFromEvent.type = ResourceType.Citizens;
            resourceFromEvent.value = -1;
            Debug.Log($"<color=red>Strike:</color> -1 Citizen for this round.");
        }

        void ResolveStrike()
        {
            CitizensReturned++;

            // Unsubscribes itself, so each subscription adds one citizen once.
            onRoundEnd -= ResolveStrike;
            Debug.Log($"<color=green>Strike:</color> 1 Citizen returned to work.");
        }

        void CheckForFunding()
        {
            if (CurrentEvent != EventType.Funding)
            {
                return;
            }

            resourceFromEvent.type = ResourceType.Citizens;
            resourceFromEvent.value = 1;
            Debug.Log($"<color=green>Goverment Funding:</color> +1 Citizen for this round.");
        }

        void FundingEnded()
        {
            inventoryManager.Substract(ResourceType.Citizens, 1);
            // Unsubscribes itself, so each subscription removes one citizen once.
            onRoundEnd -= FundingEnded;
            Debug.Log($"<color=red>Goverment Funding:</color> -1 Citizen, funding depleted.");
        }

        void CheckForAccident()
        {
            if (CurrentEvent != EventType.Accident)
            {
                return;
            }

            var availableBuildings = buildings.Where(b => b.Type != BuildingType.Fake).ToList();
            // The integer Random.Range excludes its upper bound, so the index falls within the
            // non-fake list.
            int random = UnityEngine.Random.Range(0, availableBuildings.Count);

            availableBuildings[random].IsFunctioning = false;
            // The repair runs at the end of this round through onRoundEnd.
            onRoundEnd += RepairAccident;

            accidentBuilding = availableBuildings[random];
            Debug.Log($"<color=red>Accident:</color> {availableBuildings[random].config.type} Building will shutdown for this round.");
        }

        void RepairAccident()
        {
            // Repairs the first building found not functioning, which is the accident's building
            // whenever it is the only one shut down.
            var brokenBuilding = buildings.FirstOrDefault(b => !b.IsFunctioning);

            brokenBuilding.IsFunctioning = true;
            onRoundEnd -= RepairAccident;

            Debug.Log($"<color=green>Accident:</color> {brokenBuilding.config.type} Building is functioning again.");
        }

        // == Methods == \\

        void AddCollectedResource(ResourceType resourceType, int value)
        {
            // Example: converted Energy, Energy and Food give entries Energy 2 and Food 1.
            var collectedResource = resourcesCollectedAtStartOfRound.FirstOrDefault(r => r.type == resourceType);

            if (collectedResource == null)
            {
                collectedResource = new ResourceVariable(resourceType, 0);
                resourcesCollectedAtStartOfRound.Add(collectedResource);
            }

            collectedResource.value += value;
        }

        /// <summary>
        /// Adds each converted resource still on a building to this round's tally, one per
        /// occurrence.
        /// </summary>
        void CheckConvertedResources()
        {
            buildings.ForEach(b =>
            {
                if (b.HasConvertedResources)
                {
                    b.ConvertedResources.ForEach(r =>
                    {
                        AddCollectedResource(r, 1);
                    });
                }
            });
        }

        public void ResourcesWereCollected(List<ResourceType> resources)
        {
            var remainingResourcesToCollect = new List<ResourceType>();

            buildings
                .Where(b => b.HasConvertedResources)
                .ToList()
                .ForEach(b => remainingResourcesToCollect.AddRange(b.ConvertedResources));

            // A notice is disabled only when no building still holds that type, and never for
            // Happiness. Example: collecting Energy while another building holds Energy leaves its
            // notice on.
            foreach (var value in resources)
            {
                if (value != ResourceType.Happiness && !remainingResourcesToCollect.Contains(value))
                {
                    uiManager.DisableCollectionNotice(value);
                }
            }
        }

        /// <summary>
        /// Animates every building holding the resource in parallel and raises the inventory's
        /// OnChange only after all finish, which also drives the tutorial hint.
        /// </summary>
        public async UniTask CollectResources(ResourceType resource)
        {
            var tasks = new List<UniTask>();

            buildings
                .Where(b => b.HasConvertedResources && b.ConvertedResources.Contains(resource))
                .ToList()
                .ForEach(b => tasks.Add(b.UiBuilding.AnimateRewardingResource(resource)));

            await UniTask.WhenAll(tasks);
            
            inventoryManager.OnChange?.Invoke();
        }

        void CheckHappinessPenalty()
        {
            // Example: with happinessPenaltyRounds 3, the first two empty round ends only raise
            // the counter. The third and every later one each remove one happiness until a round
            // end finds converted resources on the City building.
            if (cityBuilding.HasConvertedResources)
            {
                roundsWithoutGainingHappiness = 0;
                OnPenaltyChanged?.Invoke(0);
                return;
            }

            roundsWithoutGainingHappiness++;

            OnPenaltyChanged?.Invoke(roundsWithoutGainingHappiness);

            if (roundsWithoutGainingHappiness >= config.happinessPenaltyRounds)
            {
                inventoryManager.Substract(ResourceType.Happiness, 1);
            }
        }
    }
}
