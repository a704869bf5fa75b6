/*
 * Checks how a game begins: loading NewMain from the Menu while a progress bar follows the load,
 * the state of a new game, and the first-run tutorial. Tests that rely on the tutorial clear
 * PlayerPrefs before loading, because a stored earlier run hides it.
 */
using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;
using Pelneno.Example;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Pelneno.Tests.Jobs
{
    public class StartJobsTests : SceneTest
    {
        [Test]
        public void Job01_StartAGame_LoadsNewMainWhileTheLoadingBarFollowsTheProgress()
        {
            Load("Menu");
            var bar = Get<RectTransform>("LoadingBar");
            var width = bar.offsetMax.x;

            Tap("Start");
            Assert.That(Commands.Find("MenuCanvas/Label"), Is.Null);

            var offsets = new List<float>();
            // Frames are stepped one at a time, up to 20, while Menu is still active, and the
            // bar's right offset is recorded after each.
            for (int frame = 0; frame < 20 && SceneManager.GetActiveScene().name == "Menu"; frame++)
            {
                EngineLoop.RunFrame();
                offsets.Add(bar.offsetMax.x);
            }

            // The bar must pass through 30% and 90% of its full width; a 400-wide bar would have
            // to reach 120 and 360.
            Assert.That(offsets, Has.Some.EqualTo(width * 0.3f).Within(0.01f).And.Some.EqualTo(width * 0.9f).Within(0.01f));
            Assert.That(SceneManager.GetActiveScene().name, Is.EqualTo("NewMain"));
            Assert.That(Sounds, Is.EqualTo(new[] { "add_resource" }));
        }

        [Test]
        public void Job02_NewGame_ShowsTheStartingMonthAndLeavesTheStartResourcesAtTheFakeBuildings()
        {
            Load("NewMain");

            Assert.That(TextOf("HUD/Calendar/Date"), Is.EqualTo("Mar, 2030"));
            Assert.That(SpriteOf("HUD/Calendar/Icon"), Is.EqualTo("event_sunny_day"));
            Assert.That(TextOf("EndRound/Round"), Is.EqualTo("1"));
            // Each of these three buildings starts with three units of its type waiting to be
            // collected, while the inventory itself is empty.
            foreach (var (name, type) in new[] { ("EnergyGrid", ResourceType.Energy), ("CitizensCenter", ResourceType.Citizens), ("Wells", ResourceType.NonPotableWater) })
            {
                Assert.That(BuildingNamed(name).ConvertedResources, Is.EqualTo(Enumerable.Repeat(type, 3)), name);
                Assert.That(Get<UI_ResourceInventory>("HUD/Inventory/" + type).HasResourcesToCollect, Is.True, name);
                Assert.That(Count(type), Is.Zero);
            }
        }

        [Test]
        public void Job03_FirstRunTutorial_ShowsOnceWithTooltipsThatHideAsTheyAreFollowed()
        {
            PlayerPrefs.DeleteAll();
            Load("NewMain");
            // Lists the text of every shown tooltip in the pool, taking the first text component
            // of each.
            List<string> tips() => Find("Tooltips/Pool").GetComponentsInChildren<UI_Tooltip>().Where(t => t.IsShown).Select(t => t.GetComponentsInChildren<TMP_Text>()[0].text).ToList();

            Assert.That(Shown("Popups/TutorialPopup"), Is.True);
            Assert.That(tips(), Is.EquivalentTo(new[]
            {
                "<sprite=0> here to collect energy.", "<sprite=0> here to collect citizens.", "<sprite=0> here to collect non potable water."
            }));

            Click("TutorialPopup/Panel/Close");
            Click("UI_Building(EnergyGrid)");
            Assert.That(tips(), Is.EquivalentTo(new[] { "<sprite=0> here to collect citizens.", "<sprite=0> here to collect non potable water." }));

            Click("UI_Building(CitizensCenter)");
            Click("HUD/Inventory/NonPotableWater");
            // Once all three start resources are collected and the water is picked in the
            // inventory, the only remaining tip points to the Purification Center.
            Assert.That(tips(), Is.EqualTo(new[] { "<sprite=0> here to assign resources to Purification Center." }));

            Click("UI_Building(PurificationCenter)");
            Assert.That(tips(), Is.Empty);

            // Reloading shows neither the tutorial nor any of its tips.
            Load("NewMain");
            Assert.That(Shown("Popups/TutorialPopup"), Is.False);
            Assert.That(tips(), Is.Empty);
        }
    }
}
