/*
 * Builds the whole NewMain scene in a single pass: camera and touch input, audio, the named
 * assets, the buildings laid out from buildingPlaces, the world controllers, inactive prefab
 * templates, then the HUD, popup, tooltip and input-blocker canvases. UI_Manager is created early,
 * bare, so buttons and popup events can bind to its methods, and its fields are set only near the
 * end, once every object it references exists. GameLoopManager is added last, receiving the
 * buildings, the manager and the controllers. Objects are found later by name, so the node names
 * given here matter.
 */
using System.Collections.Generic;
using System.Linq;
using BitBenderGames;
using RealSnowAndRain;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Pelneno.Example.SceneKit;

namespace Pelneno.Example
{
    /// <summary>
    /// The scene "NewMain": the world (buildings, day and night, weather, water pipes), the UI,
    /// the prefabs under an inactive holder, and the game loop, wired as Unity's inspector would.
    /// </summary>
    public static partial class NewMainScene
    {
        /// <summary>
        /// Each building's asset and the screen pixel of its centre.
        /// </summary>
        static readonly (string asset, float x, float y)[] buildingPlaces =
        {
            ("City", 260, 620), ("PurificationCenter", 610, 620), ("DesalinationPlant", 960, 620),
            ("WasteWaterTreatmentPlant", 1310, 620), ("Farm", 1660, 620),
            ("EnergyGrid", 560, 300), ("CitizensCenter", 960, 300), ("Wells", 1360, 300)
        };

        /// <summary>
        /// The order sets left-to-right placement wherever this array is looped: inventory slots at
        /// x 420 + i * 180 (420 to 1500), the building popup's consumption tokens at -300 to 300,
        /// and the new-month cells after Happiness.
        /// </summary>
        static readonly ResourceType[] inventoryTypes =
        {
            ResourceType.Citizens, ResourceType.Energy, ResourceType.NonPotableWater, ResourceType.PotableWater,
            ResourceType.IrrigationWater, ResourceType.FertigationWater, ResourceType.Food
        };

        public static void Build()
        {
            // The camera object returned by CameraAndEvents receives the touch camera and its
            // input controller. touchCamera is kept for UI_Manager.
            var camera = CameraAndEvents();
            var touchCamera = camera.AddComponent<MobileTouchCamera>();
            camera.AddComponent<TouchInputController>();
            Audio();

            var tokens = Asset<UI_ResourceTokensSpritesSO>("ResourceTokensSprites");
            var slotIcons = Asset<UI_BuildingSlotsIconsSO>("BuildingSlotsIcons");
            var events = Asset<UI_EventsIconsSO>("EventsIcons");
            var texts = Asset<TextsSO>("Texts");

            var buildings = new List<Building>();
            foreach (var (asset, x, y) in buildingPlaces)
            {
                var config = Asset<BuildingConfigSO>(asset);
                // The node takes the asset's name, and the Single lookups at the end match on that
                // name.
                var node = Node(asset, null, (x - 960) / 100, (y - 540) / 100);
                // A config whose type is Fake gets a FakeBuilding. Both kinds go into the one
                // Building list.
                var placed = config.type == BuildingType.Fake ? node.AddComponent<FakeBuilding>() : node.AddComponent<Building>();
                placed.config = config;
                buildings.Add(placed);
            }
            var dayAndNight = DayAndNight();
            var weather = Weather();
            WaterPipes();

            var prefabs = Node("Prefabs");
            // The holder is deactivated before any template is created under it, so the templates
            // never become active in the hierarchy while they sit there.
            prefabs.SetActive(false);
            var tokenPrefab = Token("ResourceToken", prefabs.transform, 0, 0, tokens, ResourceType.None, 50, false).gameObject;
            var buildingPrefab = BuildingPrefab(prefabs.transform, tokenPrefab, tokens, slotIcons);
            var tooltipPrefab = Tooltip("Tooltip", prefabs.transform);

            // The manager is created here so the calendar, settings and popup listeners below can
            // bind to it.
            var uiManager = Node("UI_Manager").AddComponent<UI_Manager>();
            var buildingCanvas = Canvas("BuildingCanvas");

            var hud = Canvas("HUD");
            var calendarButton = Button("Calendar", hud, 150, 1000, 260, 100);
            var calendar = calendarButton.Add<UI_Calendar>(new
            {
                iconIMG = Image("Icon", calendarButton.transform, -80, 0, 80, 80),
                dateTMP = Text("Date", calendarButton.transform, 40, 0, 160, 60),
                button = calendarButton,
                tooltipPositionRT = Rect("TooltipPosition", calendarButton.transform, 240, -130),
                eventsIconsSO = events
            });
            // The info button at x 330 sits just right of the calendar button, which spans 20 to
            // 280.
            Button("CalendarInfo", hud, 330, 1000, 80, 80, "i").onClick.AddListener(uiManager.ShowCalendar);
            var endRound = Button("EndRound", hud, 1700, 1000, 220, 100);
            // On the 100-tall button, the label sits at +22 and the round number at -22.
            Text("Label", endRound.transform, 0, 22, 200, 40, "End Round");
            endRound.Add<UI_EndRoundBtn>(new { roundTMP = Text("Round", endRound.transform, 0, -22, 200, 40), button = endRound });
            Button("Settings", hud, 1860, 1000, 80, 80, null, "button_settings").onClick.AddListener(uiManager.ShowSettings);
            var happinessIcon = Happiness(hud, texts);

            var inventory = Rect("Inventory", hud);
            // The slots are 120 wide and 180 apart, leaving 60 between neighbours.
            for (int i = 0; i < inventoryTypes.Length; i++)
            {
                InventorySlot(inventory, 420 + i * 180, 80, inventoryTypes[i], tokens, texts);
            }
            var dragToken = Token("DragToken", hud, 0, 0, tokens, ResourceType.None, 60, false);
            // The drag token starts inactive and catches no raycasts.
            dragToken.gameObject.SetActive(false);

            var popups = Canvas("Popups");
            // Every popup built through this local function disables the touch camera before it
            // shows and re-enables it after it closes. Inside it, new Popup refers to the nested
            // class.
            Popup Popup(string name, float width, float height, string title)
            {
                var popup = new Popup(name, popups, width, height, title);
                popup.shell.OnBeforeShow.AddListener(_ => uiManager.DisableTouchCamera());
                popup.shell.OnAfterClose.AddListener(_ => uiManager.EnableTouchCamera());
                return popup;
            }

            var settings = Popup("SettingsPopup", 700, 620, "Settings");
            var settingsPopup = settings.Add<UI_SettingsPopup>(new
            {
                popup = settings.shell,
                soundToggle = Toggle("Sound", settings.panel, 130, "Sound effects"),
                musicToggle = Toggle("Music", settings.panel, 30, "Music"),
                restartBtn = Button("Restart", settings.panel, 0, -90, 300, 80, "Restart"),
                quitBtn = Button("Quit", settings.panel, 0, -200, 300, 80, "Quit")
            });

            var newMonth = Popup("NewMonthPopup", 900, 700, "New month");
            var eventTitle = Rect("EventTitle", newMonth.panel, 0, 180, 600, 80);
            var collected = Rect("Collected", newMonth.panel, 0, -170, 800, 120);
            // Happiness comes first, then the seven inventory types, making eight cells at x -350
            // + i * 100, from -350 to 350.
            var collectedTypes = new[] { ResourceType.Happiness }.Concat(inventoryTypes).ToList();
            for (int i = 0; i < collectedTypes.Count; i++)
            {
                Collected(collectedTypes[i].ToString(), collected, -350 + i * 100, 0, tokens, collectedTypes[i]);
            }
            var newMonthPopup = newMonth.Add<UI_NewMonthPopup>(new
            {
                popup = newMonth.shell,
                resourcesContainerRT = collected,
                eventIconIMG = Image("EventIcon", eventTitle, -160, 0, 80, 80),
                eventNameTMP = Text("EventName", eventTitle, 60, 0, 320, 60),
                eventDescTMP = Text("EventDescription", newMonth.panel, 0, 90, 800, 80),
                eventResource = Collected("EventResource", newMonth.panel, 0, -20, tokens, ResourceType.None),
                eventTitleHorGroup = eventTitle.Add<HorizontalLayoutGroup>(),
                eventsIconsSO = events
            });

            // The empty title is passed on as buildingNameTMP for UI_BuildingPopup to fill.
            var building = Popup("BuildingPopup", 900, 900, "");
            var consumes = Rect("Consumes", building.panel, 0, 60, 800, 80);
            for (int i = 0; i < inventoryTypes.Length; i++)
            {
                Token(inventoryTypes[i].ToString(), consumes, -300 + i * 100, 0, tokens, inventoryTypes[i]);
            }
            var makes = Rect("Makes", building.panel, 0, -180, 800, 120);
            Text("ConsumesLabel", building.panel, 0, 130, 600, 50, "Consumes");
            Text("MakesLabel", building.panel, 0, -90, 600, 50, "Makes");
            var buildingPopup = building.Add<UI_BuildingPopup>(new
            {
                popup = building.shell,
                innerPopupRT = building.panel,
                consumptionContainerRT = consumes,
                productionContainerRT = makes,
                buildingNameTMP = building.title,
                buildingDescTMP = Text("Description", building.panel, 0, 250, 800, 165)
            });
            // The two production cells are placed in makes, at -100 and 100, after the component
            // that receives makes as productionContainerRT.
            Collected("Make1", makes, -100, 0, tokens, ResourceType.None);
            Collected("Make2", makes, 100, 0, tokens, ResourceType.None);

            // The empty title becomes monthNameTMP.
            var calendarInfo = Popup("CalendarPopup", 800, 600, "");
            var calendarPopup = calendarInfo.Add<UI_CalendarPopup>(new
            {
                monthNameTMP = calendarInfo.title,
                popup = calendarInfo.shell,
                eventIconIMG = Image("EventIcon", calendarInfo.panel, -160, 120, 80, 80),
                eventNameTMP = Text("EventName", calendarInfo.panel, 60, 120, 320, 60),
                eventDescTMP = Text("EventDescription", calendarInfo.panel, 0, 20, 700, 100),
                eventResource = Collected("EventResource", calendarInfo.panel, 0, -130, tokens, ResourceType.None),
                eventsIconsSO = events
            });

            var endScreen = Popup("EndScreenPopup", 800, 600, "Victory");
            var endScreenPopup = endScreen.Add<UI_EndScreenPopup>(new
            {
                popup = endScreen.shell,
                okBtn = Button("OK", endScreen.panel, 0, -200, 240, 80, "OK"),
                stars = new[] { Image("Star1", endScreen.panel, -150, 110, 100, 100, "star"), Image("Star2", endScreen.panel, 0, 140, 100, 100, "star"), Image("Star3", endScreen.panel, 150, 110, 100, 100, "star") },
                textTMP = Text("Text", endScreen.panel, 0, -40, 700, 100),
                winningText = "The citizens are happy: you won in {0} rounds."
            });

            var restart = Popup("RestartPopup", 700, 450, "");
            var restartPopup = restart.Add<UI_RestartPopup>(new
            {
                popup = restart.shell,
                okBtn = Button("OK", restart.panel, 0, -140, 240, 80, "OK"),
                titleTMP = restart.title,
                descTMP = Text("Description", restart.panel, 0, 20, 600, 120),
                restartTitle = "Restart",
                restartDesc = "Start a new game? This one will be lost.",
                quitTitle = "Quit",
                quitDesc = "Quit the game?"
            });

            var endTurn = Popup("EndTurnPopup", 700, 450, "End the round?");
            // This description is fixed text, and the popup's component receives only its shell
            // and OK button.
            Text("Description", endTurn.panel, 0, 20, 600, 120, "No building is full, so nothing will be converted. End the round anyway?");
            var endTurnPopup = endTurn.Add<UI_EndTurnConfirmationPopup>(new { popup = endTurn.shell, okBtn = Button("OK", endTurn.panel, 0, -140, 240, 80, "OK") });

            var tutorial = Popup("TutorialPopup", 1000, 700, "Welcome");
            Text("Text", tutorial.panel, 0, 80, 900, 300,
                "Collect energy, citizens and water at the buildings below, fill the buildings above with them, and end the round to convert them. Make the citizens happy to win.");
            // The text carries a TMP link tag, and OpenHyperlink sits on that same text object.
            Text("Link", tutorial.panel, 0, -200, 600, 50, "More: <link=\"https://en.wikipedia.org/wiki/Water_purification\">water purification</link>").Add<OpenHyperlink>();

            var tooltipCanvas = Canvas("Tooltips");
            var pool = Rect("Pool", tooltipCanvas);
            // The tutorial blocker is created before the master tooltip parent, so the later
            // siblings draw above it.
            TutorialBlocker(tooltipCanvas);
            var masterParent = FullScreen("MasterTooltipParent", tooltipCanvas).Add<Image>(new { raycastTarget = false });
            var masterTooltip = Tooltip("MasterTooltip", masterParent.transform);
            // A pointer click reported by the listener on the full-screen parent hides the master
            // tooltip with Hide(false).
            masterParent.Add<UIEventListener>().OnPointerClickEvent.AddListener(() => masterTooltip.Hide(false));

            // The input blocker gets a canvas of its own and is passed false.
            var inputBlocker = Image("InputBlocker", Canvas("InputBlockerCanvas"), 960, 540, 1920, 1080, null, false);

            // UI_Manager's fields are set only here, after every popup, prefab and canvas it names
            // has been built.
            Set(uiManager, new
            {
                mobileTouchCamera = touchCamera,
                inputBlocker,
                calendar,
                settingsPopup,
                newMonthPopup,
                buildingPopup,
                calendarPopup,
                endScreenPopup,
                restartPopup,
                endTurnPopup,
                tutorialPopup = tutorial.shell,
                masterTooltip,
                tooltipsParent = pool,
                tooltipPrefab,
                tooltipCanvasRT = tooltipCanvas,
                masterTooltipParent = masterParent,
                buildingUIPrefab = buildingPrefab,
                buildingCanvas = buildingCanvas.GetComponent<Canvas>(),
                inventoryParentRT = inventory,
                dragResourceToken = dragToken,
                hudCanvasRT = hud,
                happinessProgressIconRT = happinessIcon
            });

            // The lookups need exactly one building with each name. Single throws on none or on
            // duplicates, and each cast throws unless that building's config made it a
            // FakeBuilding. The Config asset also supplies the holdThreshold that Commands reads
            // for holds.
            Node("GameLoopManager").transform.Add<GameLoopManager>(new
            {
                config = Asset<ConfigSO>("Config"),
                buildings,
                uiManager,
                dayAndNightController = dayAndNight,
                weatherController = weather,
                energyFakeBuilding = (FakeBuilding)buildings.Single(b => b.name == "EnergyGrid"),
                citizensFakeBuilding = (FakeBuilding)buildings.Single(b => b.name == "CitizensCenter"),
                waterFakeBuilding = (FakeBuilding)buildings.Single(b => b.name == "Wells")
            });
        }
    }
}
