/*
 * Drives the NewMain scene through clicks, taps, drags and timed engine runs, then checks stock
 * counts, building input batches, HUD notices, overlay alphas and played sounds for collecting,
 * filling and returning resources. Each test starts by loading the scene, either directly or
 * through ConvertAtWasteWaterPlant, so no test depends on state left by another. Most tests call
 * CollectAll first, and in the scene that leaves three units each of NonPotableWater, Energy and
 * Citizens. Where a test captures a count before it acts, it asserts against that count rather
 * than a fixed number.
 */
using System.Linq;
using NUnit.Framework;
using Pelneno.Example;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Pelneno.Tests.Jobs
{
    public class ResourceJobsTests : SceneTest
    {
        /// <summary>
        /// Round 2 after the Waste Water Treatment Plant converted: it and the energy grid both hold
        /// Energy.
        /// </summary>
        void ConvertAtWasteWaterPlant()
        {
            Load("NewMain");
            CollectAll();
            Click("UI_Building(WasteWaterTreatmentPlant)");
            // EndRound has to follow the click, because Job04 and Job05 then read the
            // ConvertedResources that the grid and the plant hold in this round.
            EndRound();
        }

        [Test]
        public void Job04_CollectAtABuilding_RaisesTheCountsAndClearsTheNoticeOnceNothingOfThatTypeWaits()
        {
            ConvertAtWasteWaterPlant();
            var energy = Count(ResourceType.Energy);
            // These baselines keep the sums below independent of how much the grid produced, for
            // example energy 3 and fromGrid 2 give 5 after the grid click.
            var fromGrid = BuildingNamed("EnergyGrid").ConvertedResources.Count;

            Click("UI_Building(EnergyGrid)");
            Assert.That(Count(ResourceType.Energy), Is.EqualTo(energy + fromGrid));
            // The Energy notice stays on after the grid is emptied because the plant still holds
            // one Energy.
            Assert.That(Get<UI_ResourceInventory>("HUD/Inventory/Energy").HasResourcesToCollect, Is.True);

            var collected = 0;
            // The listener counts how many times the plant raises OnResourcesCollected.
            Get<UI_Building>("UI_Building(WasteWaterTreatmentPlant)").OnResourcesCollected.AddListener(() => collected++);
            var sounds = Sounds.Length;
            // The tap, one frame and the click together must raise the event exactly once;
            // Skip(sounds) keeps only the sounds played after the baseline, so collect_resource
            // must be the only new one.
            Tap("UI_Building(WasteWaterTreatmentPlant)");
            EngineLoop.RunFrame();
            Click("UI_Building(WasteWaterTreatmentPlant)");
            Assert.That(collected, Is.EqualTo(1));
            Assert.That(Sounds.Skip(sounds), Is.EqualTo(new[] { "collect_resource" }));
            // The plant gives up its single Energy and its single FertigationWater, so both HUD
            // notices clear once nothing of either type is waiting.
            Assert.That(Count(ResourceType.Energy), Is.EqualTo(energy + fromGrid + 1));
            Assert.That(Count(ResourceType.FertigationWater), Is.EqualTo(1));
            Assert.That(Get<UI_ResourceInventory>("HUD/Inventory/Energy").HasResourcesToCollect, Is.False);
            Assert.That(Get<UI_ResourceInventory>("HUD/Inventory/FertigationWater").HasResourcesToCollect, Is.False);
        }

        [Test]
        public void Job05_CollectByType_TakesThatTypeFromEveryBuilding()
        {
            ConvertAtWasteWaterPlant();
            var energy = Count(ResourceType.Energy);
            var fromGrid = BuildingNamed("EnergyGrid").ConvertedResources.Count;

            // Clicking the HUD entry takes Energy from every building, the grid's units plus the
            // plant's one, while the plant keeps its FertigationWater, so that notice stays on.
            Click("HUD/Inventory/Energy");

            Assert.That(Count(ResourceType.Energy), Is.EqualTo(energy + fromGrid + 1));
            Assert.That(BuildingNamed("EnergyGrid").HasConvertedResources, Is.False);
            Assert.That(BuildingNamed("WasteWaterTreatmentPlant").ConvertedResources, Is.EqualTo(new[] { ResourceType.FertigationWater }));
            Assert.That(Get<UI_ResourceInventory>("HUD/Inventory/Energy").HasResourcesToCollect, Is.False);
            Assert.That(Get<UI_ResourceInventory>("HUD/Inventory/FertigationWater").HasResourcesToCollect, Is.True);
        }

        [Test]
        public void Job06_InventoryTooltip_ShowsTheDescriptionAndHidesOnTheNextClick()
        {
            Load("NewMain");

            Click("HUD/Inventory/Food");
            Assert.That(Shown("MasterTooltip"), Is.True);
            Assert.That(TextOf("MasterTooltip/Content"), Does.StartWith("Food grown by the farm."));

            // A second click on the same entry hides the tooltip that the first click showed.
            Click("HUD/Inventory/Food");
            Assert.That(Shown("MasterTooltip"), Is.False);
        }

        [Test]
        public void Job07_FillABuilding_TakesAUnitPerSlotOrFlashesWhatIsMissing()
        {
            Load("NewMain");
            CollectAll();

            // One click fills all three slots, taking one unit per slot, so each count drops from
            // 3 to 2 and add_resource plays three times.
            Click("UI_Building(PurificationCenter)");
            Assert.That(new[] { Count(ResourceType.NonPotableWater), Count(ResourceType.Energy), Count(ResourceType.Citizens) }, Is.EqualTo(new[] { 2, 2, 2 }));
            Assert.That(BuildingNamed("PurificationCenter").InputBatch.IsFull, Is.True);
            Assert.That(Shown("UI_Building(PurificationCenter)/Center/Filled"), Is.True);
            Assert.That(SpriteOf("UI_Building(PurificationCenter)/Slots/Slot2/Token"), Is.EqualTo("token_energy"));
            Assert.That(Sounds.Count(s => s == "add_resource"), Is.EqualTo(3));

            // The Farm cannot be filled, so invalid_move plays and after 0.2 seconds only the
            // overlays for what is missing are above half alpha, while Slot2 and the Energy entry
            // stay at zero.
            Tap("UI_Building(Farm)");
            EngineLoop.Run(0.2f);
            Assert.That(Sounds.Last(), Is.EqualTo("invalid_move"));
            Assert.That(Get<CanvasGroup>("UI_Building(Farm)/Slots/Slot1/Overlay").alpha, Is.GreaterThan(0.5f));
            Assert.That(Get<CanvasGroup>("UI_Building(Farm)/Slots/Slot2/Overlay").alpha, Is.Zero);
            Assert.That(Get<CanvasGroup>("UI_Building(Farm)/Output/Overlay").alpha, Is.GreaterThan(0.5f));
            Assert.That(Get<CanvasGroup>("HUD/Inventory/IrrigationWater/Overlay").alpha, Is.GreaterThan(0.5f));
            Assert.That(Get<CanvasGroup>("HUD/Inventory/Energy/Overlay").alpha, Is.Zero);
            // A refused fill takes nothing: every Farm slot stays empty and Energy is still 2.
            Assert.That(BuildingNamed("Farm").InputBatch.EmptyResources.Count, Is.EqualTo(3));
            Assert.That(Count(ResourceType.Energy), Is.EqualTo(2));
        }

        [Test]
        public void Job08_ReturnABuildingsInputs_GivesTheUnitsBack()
        {
            Load("NewMain");
            CollectAll();
            Click("UI_Building(PurificationCenter)");

            // A second click on the filled building hands all three units back, restoring each
            // count to 3 and playing remove_resource three times.
            Click("UI_Building(PurificationCenter)");

            Assert.That(new[] { Count(ResourceType.NonPotableWater), Count(ResourceType.Energy), Count(ResourceType.Citizens) }, Is.EqualTo(new[] { 3, 3, 3 }));
            Assert.That(BuildingNamed("PurificationCenter").InputBatch.EmptyResources.Count, Is.EqualTo(3));
            Assert.That(Shown("UI_Building(PurificationCenter)/Center/Filled"), Is.False);
            Assert.That(Sounds.Count(s => s == "remove_resource"), Is.EqualTo(3));
        }

        [Test]
        public void Job09_FillOrReturnOneSlot_KeepsTheBatchCurrent()
        {
            Load("NewMain");
            CollectAll();

            // Clicking one slot fills only that slot and takes a single NonPotableWater.
            Click("UI_Building(PurificationCenter)/Slots/Slot1");
            Assert.That(Count(ResourceType.NonPotableWater), Is.EqualTo(2));
            Assert.That(Shown("UI_Building(PurificationCenter)/Slots/Slot1/Token"), Is.True);

            Click("UI_Building(PurificationCenter)/Slots/Slot2");
            Click("UI_Building(PurificationCenter)/Slots/Slot3");
            Assert.That(BuildingNamed("PurificationCenter").InputBatch.IsFull, Is.True);
            Assert.That(Shown("UI_Building(PurificationCenter)/Center/Filled"), Is.True);

            // Clicking a filled slot returns its unit, so the count goes back to 3 and the batch
            // is no longer full.
            Click("UI_Building(PurificationCenter)/Slots/Slot1");
            Assert.That(Count(ResourceType.NonPotableWater), Is.EqualTo(3));
            Assert.That(BuildingNamed("PurificationCenter").InputBatch.EmptyResources, Is.EqualTo(new[] { ResourceType.NonPotableWater }));
            Assert.That(Shown("UI_Building(PurificationCenter)/Center/Filled"), Is.False);
        }

        [Test]
        public void Job10_DragAUnitOntoASlot_FillsItAndTakesOneFromStock()
        {
            Load("NewMain");
            CollectAll();

            // The drag goes from the HUD Energy entry onto Slot1, which takes one unit from stock
            // and leaves Energy and Citizens as the empty slots.
            Do("drag HUD/Inventory/Energy UI_Building(DesalinationPlant)/Slots/Slot1");
            Assert.That(Count(ResourceType.Energy), Is.EqualTo(2));
            Assert.That(SpriteOf("UI_Building(DesalinationPlant)/Slots/Slot1/Token"), Is.EqualTo("token_energy"));
            Assert.That(BuildingNamed("DesalinationPlant").InputBatch.EmptyResources, Is.EqualTo(new[] { ResourceType.Energy, ResourceType.Citizens }));

            // Drops on the already filled Slot1 and on Slot3 are both refused, so stock and the
            // batch stay as they were.
            Do("drag HUD/Inventory/Energy UI_Building(DesalinationPlant)/Slots/Slot1");
            Do("drag HUD/Inventory/Energy UI_Building(DesalinationPlant)/Slots/Slot3");
            Assert.That(Count(ResourceType.Energy), Is.EqualTo(2));
            Assert.That(BuildingNamed("DesalinationPlant").InputBatch.EmptyResources, Is.EqualTo(new[] { ResourceType.Energy, ResourceType.Citizens }));

            // The drag here is sent straight through EventSystem; right after it no DragToken
            // remains, and after one second of engine time the Farm still has all three slots
            // empty.
            EventSystem.current.Drag(Commands.Centre(Find("HUD/Inventory/Food")), Commands.Centre(Find("UI_Building(Farm)/Slots/Slot1")));
            Assert.That(Commands.Find("DragToken"), Is.Null);
            EngineLoop.Run(1);
            Assert.That(BuildingNamed("Farm").InputBatch.EmptyResources.Count, Is.EqualTo(3));
        }
    }
}
