/*
 * Drives the NewMain scene through the SceneTest helpers to check what the player sees and hears
 * around the board. Each test loads its scene first. It then mixes Click, Tap and Do input with
 * explicit EngineLoop steps, so timed effects are observed at chosen moments rather than after
 * they have settled. Results are read back afterwards from shared recorders such as Sounds and
 * Output, and from the Game state and scene components. Every assertion therefore depends on the
 * steps above it having run in order.
 */
using System.Linq;
using BitBenderGames;
using NUnit.Framework;
using Pelneno.Example;
using RealSnowAndRain;
using UnityEngine;
using UnityEngine.UI;

namespace Pelneno.Tests.Jobs
{
    public class InterfaceJobsTests : SceneTest
    {
        [Test]
        public void Job17_Settings_MutesAndKeepsTheChoiceRestartsAndQuits()
        {
            Load("NewMain");
            Click("HUD/Settings");
            Click("SettingsPopup/Panel/Sound");
            Click("SettingsPopup/Panel/Music");
            Assert.That(SpriteOf("SettingsPopup/Panel/Sound"), Is.EqualTo("toggle_off"));
            Click("SettingsPopup/Panel/Close");
            Click("UI_Building(EnergyGrid)");
            // With both channels muted, collecting at the EnergyGrid must leave Sounds empty.
            Assert.That(Sounds, Is.Empty);

            // Resetting the engine loop and reloading the scene checks that the mute choice
            // outlives the scene: both AudioSources start muted and the Music toggle still shows
            // off.
            EngineLoop.Reset();
            Load("NewMain");
            Assert.That(Get<AudioSource>("AudioManager/Sfx").mute && Get<AudioSource>("AudioManager/Music").mute, Is.True);
            Click("HUD/Settings");
            Assert.That(SpriteOf("SettingsPopup/Panel/Music"), Is.EqualTo("toggle_off"));

            Click("UI_Building(EnergyGrid)");
            Click("HUD/Settings");
            Click("SettingsPopup/Panel/Restart");
            Assert.That(TextOf("RestartPopup/Panel/Title"), Is.EqualTo("Restart"));
            Click("RestartPopup/Panel/OK");
            // After Restart the game is back at its starting state: the energy collected above is
            // gone and the EnergyGrid again holds the three units Job02 expects at the start.
            Assert.That(Count(ResourceType.Energy), Is.Zero);
            Assert.That(BuildingNamed("EnergyGrid").ConvertedResources.Count, Is.EqualTo(3));

            // Quitting is observed through Application.quitting, and the handler is removed before
            // the assertion so it cannot fire during later tests.
            var quit = false;
            void OnQuit() => quit = true;
            Application.quitting += OnQuit;
            Click("HUD/Settings");
            Click("SettingsPopup/Panel/Quit");
            // Quit reuses the RestartPopup, retitled, for its confirmation.
            Assert.That(TextOf("RestartPopup/Panel/Title"), Is.EqualTo("Quit"));
            Click("RestartPopup/Panel/OK");
            Application.quitting -= OnQuit;
            Assert.That(quit, Is.True);
        }

        [Test]
        public void Job18_PopupsOneAtATime_ANewPopupWaitsForTheOpenOneToClose()
        {
            Load("NewMain");
            Click("HUD/Settings");

            // Only 0.1 s of engine time runs after the Tap, so the settings popup must still be up
            // while the restart popup waits its turn; one second later they have swapped.
            Tap("SettingsPopup/Panel/Restart");
            EngineLoop.Run(0.1f);
            Assert.That(Shown("Popups/SettingsPopup"), Is.True);
            Assert.That(Shown("Popups/RestartPopup"), Is.False);
            EngineLoop.Run(1);
            Assert.That(Shown("Popups/SettingsPopup"), Is.False);
            Assert.That(Shown("Popups/RestartPopup"), Is.True);

            Click("RestartPopup/Panel/Close");
            Assert.That(Shown("Popups/RestartPopup"), Is.False);
            // With the settings popup open, a click on the food inventory closes it but does not
            // also open the food tooltip.
            Click("HUD/Settings");
            Click("HUD/Inventory/Food");
            Assert.That(Shown("Popups/SettingsPopup"), Is.False);
            Assert.That(Shown("MasterTooltip"), Is.False);
        }

        [Test]
        public void Job19_DayNightAndWeather_FollowTheComingEventEachRound()
        {
            Load("NewMain");
            var rain = Get<RainParticleCollisionProcess>("Weather/Rain");
            var snow = Get<SnowParticleCollisionProcess>("Weather/Snow");
            var ground = Get<Renderer>("Ground").materials[0];
            var sun = Get<Light>("DayAndNight/SunAndStars/Sun");
            var moon = Get<Light>("DayAndNight/SunAndStars/Moon");
            var seen = new System.Collections.Generic.List<EventType>();

            // Starting and stopping each effect and then letting 2 s pass must leave both particle
            // processes stopped and the ground on texture UV set 0, the state the monthly loop
            // starts from.
            Game.WeatherController.StartRain(500);
            Game.WeatherController.StopRain();
            Game.WeatherController.StartSnow(500);
            Game.WeatherController.StopSnow();
            EngineLoop.Run(2);
            Assert.That(rain.IsPlaying, Is.False);
            Assert.That(snow.IsPlaying, Is.False);
            Assert.That(ground.GetFloat("_FirstTexUVSet"), Is.Zero);

            // Eleven rounds step through the months after the opening one; each round ends, the
            // end-turn popup is confirmed and then the transition is sampled.
            for (int round = 0; round < 11; round++)
            {
                CollectAll();
                Tap("EndRound");
                EngineLoop.Run(0.5f);
                Tap("EndTurnPopup/Panel/OK");
                // The sun's lowest intensity over 90 frames must dip below 0.1, showing that a
                // night passed between the months.
                var darkest = 1f;
                for (int frame = 0; frame < 90; frame++)
                {
                    EngineLoop.RunFrame();
                    darkest = System.Math.Min(darkest, sun.intensity);
                }
                EngineLoop.Run(1.5f);

                var month = Game.CurrentEvent;
                seen.Add(month);
                Assert.That(darkest, Is.LessThan(0.1f), month.ToString());
                // Daylight per event is Rain 0.5, Clouds 0.7, Cold 0.6, Heatwave 1.3 and otherwise
                // 1. The moon mirrors it as Clamp01(1 − sun), so Rain gives 0.5 and Heatwave, at 1
                // − 1.3 = −0.3, gives 0.
                Assert.That(sun.intensity, Is.EqualTo(month == EventType.Rain ? 0.5f : month == EventType.Clouds ? 0.7f : month == EventType.Cold ? 0.6f : month == EventType.Heatwave ? 1.3f : 1f).Within(0.001f), month.ToString());
                Assert.That(moon.intensity, Is.EqualTo(Mathf.Clamp01(1 - sun.intensity)).Within(0.001f));
                Assert.That(RenderSettings.ambientLight.r, Is.EqualTo(1f).Within(0.001f));
                // Rain plays only in Rain months and snow only in Cold ones, and Cold also
                // switches the ground to texture UV set 1.
                Assert.That(rain.IsPlaying, Is.EqualTo(month == EventType.Rain), month.ToString());
                Assert.That(snow.IsPlaying, Is.EqualTo(month == EventType.Cold), month.ToString());
                Assert.That(ground.GetFloat("_FirstTexUVSet"), Is.EqualTo(month == EventType.Cold ? 1 : 0), month.ToString());
                Click("NewMonthPopup/Panel/Close");
            }
            // The run must have met both Rain and Cold, so the weather branches above were really
            // exercised.
            Assert.That(seen, Does.Contain(EventType.Rain).And.Contain(EventType.Cold));
        }

        [Test]
        public void Job20_WaterPipes_TheWaterTextureFlowsWithTime()
        {
            Load("NewMain");
            var pipe = Get<Renderer>("WaterPipes/PipeToFarm");
            // The offset of the second material is recorded before waiting; the first material
            // must stay unmoved.
            var offset = pipe.materials[1].mainTextureOffset.x;

            Do("wait 2");

            // The texture scrolls at 0.5 per second of Time.time, so 2 s moves it by 1, within
            // 0.05.
            Assert.That(pipe.materials[1].mainTextureOffset.x - offset, Is.EqualTo(1f).Within(0.05f));
            Assert.That(pipe.materials[1].mainTextureOffset.x, Is.EqualTo(0.5f * Time.time).Within(0.001f));
            Assert.That(pipe.materials[0].mainTextureOffset.x, Is.Zero);
        }

        [Test]
        public void Job21_Sounds_PlayForCollectingAddingRemovingInvalidMovesAndTheRound()
        {
            Load("NewMain");
            Click("UI_Building(EnergyGrid)");
            CollectAll();
            Click("UI_Building(PurificationCenter)");
            Click("UI_Building(PurificationCenter)");
            Click("UI_Building(City)");
            Click("EndRound");
            Click("EndTurnPopup/Panel/OK");

            // The expected order follows the clicks: three collects at the EnergyGrid, then three
            // units added to the Purification Center and removed again by the second click. A
            // refused City click comes next, then the round's end and the new month.
            Assert.That(Sounds, Is.EqualTo(new[]
            {
                "collect_resource", "collect_resource", "collect_resource", "add_resource", "add_resource", "add_resource",
                "remove_resource", "remove_resource", "remove_resource", "invalid_move", "end_round", "new_month"
            }));
        }

        [Test]
        public void Job22_TouchCamera_OffWhileAPopupShowsAndLockedByAPressOnABuilding()
        {
            Load("NewMain");
            var touchCamera = Get<MobileTouchCamera>("MainCamera");
            var input = Get<TouchInputController>("MainCamera");

            // The touch camera is off while the settings popup shows and back on once it closes.
            Click("HUD/Settings");
            Assert.That(touchCamera.enabled, Is.False);
            Click("SettingsPopup/Panel/Close");
            Assert.That(touchCamera.enabled, Is.True);

            // Pressing a building locks camera input to that area, and dragging from the City to
            // the Farm releases the lock.
            Click("UI_Building(City)");
            Assert.That(input.IsInputOnLockedArea, Is.True);
            Do("drag UI_Building(City) UI_Building(Farm)");
            Assert.That(input.IsInputOnLockedArea, Is.False);
        }

        [Test]
        public void Job23_LinkInAText_OpensItsUrl()
        {
            // Clearing PlayerPrefs makes this a first run, so the tutorial popup holding the link
            // is shown, as in Job03.
            PlayerPrefs.DeleteAll();
            Load("NewMain");

            Click("TutorialPopup/Panel/Link");

            // The link's effect is read back from Output, where an open-url line must name the
            // target page.
            Assert.That(Output, Does.Contain("[open url] https://en.wikipedia.org/wiki/Water_purification"));
        }

        [Test]
        public void Job24_ClickThrough_TheTooltipsListenerHidesItAndPassesTheClickOn()
        {
            Load("NewMain");
            Click("HUD/Inventory/Food");
            var clicks = 0;
            // Counters on the tooltip parent's listener and on a listener added to the settings
            // button show that one click reaches both. The tooltip layer takes the click, hides
            // the tooltip and passes it on, so the settings popup still opens.
            Get<UIEventListener>("Tooltips/MasterTooltipParent").OnPointerClickEvent.AddListener(() => clicks++);
            var settingsClicks = 0;
            Find("HUD/Settings").AddComponent<UIEventListener>().OnPointerClickEvent.AddListener(() => settingsClicks++);

            Click("HUD/Settings");

            Assert.That(clicks, Is.EqualTo(1));
            Assert.That(settingsClicks, Is.EqualTo(1));
            Assert.That(Shown("MasterTooltip"), Is.False);
            Assert.That(Shown("Popups/SettingsPopup"), Is.True);
        }

        [Test]
        public void Job25_TutorialBlocker_LeavesOnlyTheGivenAreaOpen()
        {
            Load("NewMain");
            var blocker = Get<UI_TutorialBlocker>("Tooltips/TutorialBlocker");

            // Show takes a centre and a size. The open area is 100 × 80, the top band is 200 − 80
            // / 2 = 160 high and the left band is 300 − 100 / 2 = 250 wide.
            blocker.Show(new Vector2(300, 200), new Vector2(100, 80));
            // The checks run after 0.2 s of engine time, by which point the blocker is fully
            // opaque and blocks raycasts.
            EngineLoop.Run(0.2f);

            Assert.That(Get<LayoutElement>("TutorialBlocker/Area").preferredWidth, Is.EqualTo(100));
            Assert.That(Get<LayoutElement>("TutorialBlocker/Area").preferredHeight, Is.EqualTo(80));
            Assert.That(Get<LayoutElement>("TutorialBlocker/Top").preferredHeight, Is.EqualTo(160));
            Assert.That(Get<LayoutElement>("TutorialBlocker/Left").preferredWidth, Is.EqualTo(250));
            Assert.That(blocker.GetComponent<CanvasGroup>().blocksRaycasts, Is.True);
            Assert.That(blocker.GetComponent<CanvasGroup>().alpha, Is.EqualTo(1));

            blocker.Hide();
            // After Hide the blocker can no longer be found by its path.
            Assert.That(Commands.Find("Tooltips/TutorialBlocker"), Is.Null);
        }
    }
}
