/*
 * Plays whole rounds in the NewMain scene to check the game loop as the player sees it. This
 * covers building cards, what ending a round converts or returns, the calendar and its events,
 * happiness and strikes, and the win screen. Several assertions branch on Game.CurrentEvent,
 * because the event drawn for a month changes what buildings produce. PlayUntil, EndRound and the
 * local ConvertAtCity keep playing until a wanted state is reached. Later steps in a test
 * therefore start from whatever month and stock those loops leave behind.
 */
using System.Linq;
using NUnit.Framework;
using Pelneno.Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Pelneno.Tests.Jobs
{
    public class RoundJobsTests : SceneTest
    {
        [Test]
        public void Job11_BuildingCard_ShowsWhatABuildingConsumesAndMakes()
        {
            Load("NewMain");

            // Holding a building, not clicking it, opens its card; the Farm consumes four kinds of
            // input and makes a single token type worth 2.
            Do("hold UI_Building(Farm)");
            Assert.That(TextOf("BuildingPopup/Panel/Title"), Is.EqualTo("Farm"));
            Assert.That(TextOf("BuildingPopup/Panel/Description"), Does.StartWith("The farm"));
            Assert.That(Find("BuildingPopup/Panel/Consumes").GetComponentsInChildren<UI_ResourceToken>().Select(t => t.Type), Is.EquivalentTo(new[]
            {
                ResourceType.IrrigationWater, ResourceType.FertigationWater, ResourceType.Energy, ResourceType.Citizens
            }));
            Assert.That(SpriteOf("BuildingPopup/Panel/Makes/Make1/Token"), Is.EqualTo("token_food"));
            Assert.That(TextOf("BuildingPopup/Panel/Makes/Make1/Value"), Is.EqualTo("2"));
            Assert.That(Commands.Find("BuildingPopup/Panel/Makes/Make2"), Is.Null);

            Click("BuildingPopup/Panel/Close");
            // The EnergyGrid, one of the buildings holding start resources, has no card, so
            // holding it opens no popup.
            Do("hold UI_Building(EnergyGrid)");
            Assert.That(Commands.Find("Popups/BuildingPopup"), Is.Null);
        }

        [Test]
        public void Job12_EndTheRound_ConvertsFullBuildingsReturnsPartialOnesAndOpensTheNewMonth()
        {
            Load("NewMain");
            CollectAll();
            Click("UI_Building(PurificationCenter)");
            // The Desalination Plant gets a single energy unit, which leaves its batch partial.
            Do("drag HUD/Inventory/Energy UI_Building(DesalinationPlant)/Slots/Slot1");

            Click("EndRound");
            var month = Game.CurrentEvent;

            Assert.That(TextOf("HUD/Calendar/Date"), Is.EqualTo("Apr, 2030"));
            Assert.That(TextOf("EndRound/Round"), Is.EqualTo("2"));
            Assert.That(BuildingNamed("PurificationCenter").ConvertedResources, Is.EqualTo(new[] { ResourceType.PotableWater, ResourceType.PotableWater }));
            // Energy ends at 2: of the three collected, the unit placed in the Purification Center
            // is consumed, while the one in the Desalination Plant's partial batch comes back.
            Assert.That(Count(ResourceType.Energy), Is.EqualTo(2));
            // Production depends on the drawn event. A Blackout leaves the EnergyGrid 2 units
            // instead of 3, and Rain gives the Wells 4 instead of 2. Funding or Strike moves
            // citizens from 1 to 2 or 0, and with 0 the centre may hold no converted list, hence
            // the HasConvertedResources guard.
            Assert.That(BuildingNamed("EnergyGrid").ConvertedResources.Count, Is.EqualTo(month == EventType.Blackout ? 2 : 3));
            Assert.That(BuildingNamed("Wells").ConvertedResources.Count, Is.EqualTo(month == EventType.Rain ? 4 : 2));
            var citizens = 1 + (month == EventType.Funding ? 1 : month == EventType.Strike ? -1 : 0);
            Assert.That(BuildingNamed("CitizensCenter").HasConvertedResources ? BuildingNamed("CitizensCenter").ConvertedResources.Count : 0, Is.EqualTo(citizens));

            Assert.That(TextOf("NewMonthPopup/Panel/EventTitle/EventName"), Is.EqualTo(month.ToString()));
            // Each resource collected at the start of the round has its value mirrored in the
            // popup row named after its type.
            foreach (var collected in Game.resourcesCollectedAtStartOfRound)
            {
                Assert.That(TextOf("NewMonthPopup/Panel/Collected/" + collected.type + "/Value"), Is.EqualTo(collected.value.ToString()));
            }
            // Only Blackout, Rain, Strike and Funding show an event resource row.
            Assert.That(Shown("NewMonthPopup/Panel/EventResource"), Is.EqualTo(new[] { EventType.Blackout, EventType.Rain, EventType.Strike, EventType.Funding }.Contains(month)));
            // The End Round button stays disabled until collecting is done, as the CollectAll
            // further down shows.
            Assert.That(Get<Button>("EndRound").interactable, Is.False);
            // Twenty inventory change notifications must allocate under 8 MB on this thread,
            // bounding what the listeners of OnChange allocate per change.
            var allocated = System.GC.GetAllocatedBytesForCurrentThread();
            for (int change = 0; change < 20; change++)
            {
                Game.Inventory.OnChange.Invoke();
            }
            Assert.That(System.GC.GetAllocatedBytesForCurrentThread() - allocated, Is.LessThan(8_000_000));
            Assert.That(Sounds.TakeLast(2), Is.EqualTo(new[] { "end_round", "new_month" }));

            Click("NewMonthPopup/Panel/Close");
            CollectAll();
            Assert.That(Get<Button>("EndRound").interactable, Is.True);
            // This second End Round asks for confirmation through the EndTurnPopup, and only its
            // OK advances play to round 3.
            Click("EndRound");
            Assert.That(Shown("Popups/EndTurnPopup"), Is.True);
            Click("EndTurnPopup/Panel/OK");
            Assert.That(Game.CurrentRound, Is.EqualTo(3));

            Click("NewMonthPopup/Panel/Close");
            // In a Heatwave month the City asks for two units of PotableWater and its fourth slot
            // appears.
            PlayUntil(EventType.Heatwave);
            Assert.That(BuildingNamed("City").InputBatch.EmptyResources.Count(r => r == ResourceType.PotableWater), Is.EqualTo(2));
            Assert.That(Shown("UI_Building(City)/Slots/Slot4"), Is.True);
        }

        [Test]
        public void Job13_Calendar_ShowsTheEventsTooltipAndNamesTheShutBuilding()
        {
            Load("NewMain");
            Click("HUD/Calendar");
            // The opening month is SunnyDay, and its tooltip gives the event name, a blank line
            // and the description.
            Assert.That(TextOf("MasterTooltip/Content"), Is.EqualTo("SunnyDay\n\nA sunny month. Nothing special happens."));
            Click("HUD/Calendar");

            PlayUntil(EventType.Accident);
            // During an Accident one building, kept in Game.accidentBuilding, stops functioning;
            // its tooltip names it by its config title and none of its inputs are filled.
            var shut = Game.accidentBuilding;
            Assert.That(shut.IsFunctioning, Is.False);
            Assert.That(SpriteOf("HUD/Calendar/Icon"), Is.EqualTo("event_accident"));
            Assert.That(TextOf("HUD/Calendar/Date"), Is.EqualTo(Game.CurrentDate));

            Click("UI_Building(" + shut.name + ")");
            Assert.That(Shown("MasterTooltip"), Is.True);
            Assert.That(TextOf("MasterTooltip/Content"), Is.EqualTo($"Accident\n\nAn accident shuts down the {shut.config.title} for this month."));
            Assert.That(shut.InputBatch.EmptyResources.Count, Is.EqualTo(shut.InputBatch.ResourcesToFill.Count));
        }

        [Test]
        public void Job14_CalendarPopup_ShowsTheMonthItsEventAndTheEventsResource()
        {
            Load("NewMain");
            Click("HUD/CalendarInfo");
            Assert.That(TextOf("CalendarPopup/Panel/Title"), Is.EqualTo("Mar, 2030"));
            Assert.That(TextOf("CalendarPopup/Panel/EventName"), Is.EqualTo("SunnyDay"));
            Assert.That(SpriteOf("CalendarPopup/Panel/EventIcon"), Is.EqualTo("event_sunny_day"));
            // A SunnyDay month grants no resource, so the popup has no EventResource row at all.
            Assert.That(Commands.Find("CalendarPopup/Panel/EventResource"), Is.Null);
            Click("CalendarPopup/Panel/Close");

            PlayUntil(EventType.Accident);
            Click("HUD/CalendarInfo");
            Assert.That(TextOf("CalendarPopup/Panel/EventDescription"), Is.EqualTo($"An accident shuts down the {Game.accidentBuilding.config.title} for this month."));
            Click("CalendarPopup/Panel/Close");

            // Rounds are ended, at most twelve, until an event that grants a resource comes up;
            // the popup's token must then use the same sprite as that resource's HUD inventory
            // token.
            for (int round = 0; round < 12 && Game.resourceFromEvent.type == ResourceType.None; round++)
            {
                EndRound();
            }
            Click("HUD/CalendarInfo");
            Assert.That(TextOf("CalendarPopup/Panel/EventName"), Is.EqualTo(Game.CurrentEvent.ToString()));
            Assert.That(TextOf("CalendarPopup/Panel/EventDescription"), Is.Not.Empty);
            Assert.That(SpriteOf("CalendarPopup/Panel/EventResource/Token"), Is.EqualTo(Get<UI_ResourceToken>("HUD/Inventory/" + Game.resourceFromEvent.type + "/Token").GetComponent<Image>().sprite.name));
            Assert.That(TextOf("CalendarPopup/Panel/EventResource/Value"), Is.EqualTo(Game.resourceFromEvent.value.ToString()));
        }

        /// <summary>
        /// Gives the City what the player lacks, through the inventory, fills it and ends the round
        /// so that it converts; a City shut by an Accident waits for its repair first.
        /// </summary>
        void ConvertAtCity()
        {
            while (!BuildingNamed("City").IsFunctioning)
            {
                EndRound();
            }
            CollectAll();
            // Citizens are skipped here, leaving those slots to the stock gathered by CollectAll.
            foreach (var missing in BuildingNamed("City").InputBatch.EmptyResources.Where(r => r != ResourceType.Citizens))
            {
                Game.Inventory.Add(missing);
            }
            Click("UI_Building(City)");
            EndRound();
        }

        [Test]
        public void Job15_HappinessBarAndStrikeMeter_FollowHappinessAndRoundsWithoutTheCity()
        {
            Load("NewMain");
            var strikes = new[] { "HUD/Strikes/Strike1", "HUD/Strikes/Strike2", "HUD/Strikes/Strike3" };
            // One round without the City converting lights the first strike, and a City conversion
            // clears all three.
            EndRound();
            Assert.That(strikes.Select(Shown), Is.EqualTo(new[] { true, false, false }));

            ConvertAtCity();
            Assert.That(strikes.Select(Shown), Is.EqualTo(new[] { false, false, false }));
            Click("UI_Building(City)");
            // After that conversion happiness stands low: an 80-wide bar, drawn red, with the sad
            // icon.
            Assert.That(Get<RectTransform>("HUD/Happiness/Bar/Progress").sizeDelta.x, Is.EqualTo(80).Within(0.01f));
            Assert.That(SpriteOf("HUD/Happiness/Bar/Progress"), Is.EqualTo("progress_bar_red"));
            Assert.That(SpriteOf("HUD/Happiness/Icon"), Is.EqualTo("happiness_sad"));

            // Without the City, happiness reads 2, 2, 1, 0, 0 over five rounds; by the end all
            // three strikes show and the HUD switches to its red sprites.
            var happiness = new[] { 2, 2, 1, 0, 0 };
            for (int round = 0; round < happiness.Length; round++)
            {
                EndRound();
                Assert.That(Game.Inventory.Get(ResourceType.Happiness), Is.EqualTo(happiness[round]), $"round {round + 1} without the City");
            }
            Assert.That(strikes.Select(Shown), Is.EqualTo(new[] { true, true, true }));
            Assert.That(SpriteOf("HUD/Happiness"), Is.EqualTo("happiness_background_red"));
            Assert.That(SpriteOf("HUD/Happiness/Star"), Is.EqualTo("star_red"));
            Assert.That(SpriteOf("HUD/Happiness/Icon"), Is.EqualTo("happiness_sad_red"));

            // The strike meter and the happiness icon each open their own tooltip.
            Click("HUD/Strikes");
            Assert.That(TextOf("MasterTooltip/Content"), Does.StartWith("Your strike meter."));
            Click("HUD/Happiness/Icon");
            Assert.That(TextOf("MasterTooltip/Content"), Does.StartWith("How happy your citizens are."));
        }

        [Test]
        public void Job16_Win_OpensTheEndScreenWithTheRoundAndStarsThenGoesBackToTheMenu()
        {
            Load("NewMain");
            // Eight extra happiness before a City conversion is enough for the click on the City
            // to win the game.
            Game.Inventory.Add(ResourceType.Happiness, 8);
            ConvertAtCity();
            var music = Get<AudioSource>("AudioManager/Music");

            Click("UI_Building(City)");
            Assert.That(Shown("Popups/EndScreenPopup"), Is.True);
            Assert.That(TextOf("EndScreenPopup/Panel/Text"), Is.EqualTo($"The citizens are happy: you won in {Game.CurrentRound} rounds."));
            Assert.That(Sounds.Count(s => s == "win_game"), Is.EqualTo(1));
            // The win lowers the music to 0.4; after 3 s it is back at 1, and all three stars are
            // fully opaque at scale 1.
            Assert.That(music.volume, Is.EqualTo(0.4f));

            Do("wait 3");
            Assert.That(music.volume, Is.EqualTo(1f));
            Assert.That(new[] { "Star1", "Star2", "Star3" }.Select(s => Get<Image>("EndScreenPopup/Panel/" + s)), Has.All.Matches<Image>(s => s.color.a == 1 && s.transform.localScale.x == 1));

            // OK leaves the game for the Menu scene.
            Click("EndScreenPopup/Panel/OK");
            Assert.That(SceneManager.GetActiveScene().name, Is.EqualTo("Menu"));
        }
    }
}
