using System;
using System.IO;
using System.Linq;
using NUnit.Framework;
using Pelneno.Example;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Pelneno.Tests
{
    /// <summary>
    /// Loads a scene as the example builds it and drives it with the example's commands. A test
    /// fails on any exception the engine loop kept.
    /// </summary>
    public abstract class SceneTest
    {
        TextWriter console;
        StringWriter output;

        /// <summary>
        /// What was printed since the test began: sounds, opened URLs, the example's messages.
        /// </summary>
        protected string Output => output.ToString();

        protected static GameLoopManager Game => GameLoopManager.Instance;

        [SetUp]
        public void StartClean()
        {
            EngineLoop.Reset();
            PlayerPrefs.DeleteAll();
            PlayerPrefs.SetInt("ShowTutorial", 0);
            UnityEngine.Random.InitState(7);
            Scenes.Register();
            console = Console.Out;
            output = new StringWriter();
            Console.SetOut(output);
        }

        [TearDown]
        public void FailOnKeptExceptions()
        {
            Console.SetOut(console);
            Assert.That(EngineLoop.Exceptions, Is.Empty);
            Assert.That(Output, Does.Not.Contain("exception:"));
        }

        protected void Load(string scene)
        {
            SceneManager.LoadScene(scene);
            EngineLoop.Run(1);
        }

        /// <summary>
        /// Runs an example command; a name that finds no active object fails the test.
        /// </summary>
        protected void Do(string command)
        {
            var before = Output.Length;
            Commands.Execute(command);
            var printed = Output.Substring(before);
            Assert.That(printed, Does.Not.Contain("no active object").And.Not.Contain("unknown command").And.Not.Contain("exception:"), command);
        }

        protected void Click(string name) => Do("click " + name);

        /// <summary>
        /// A tap without the example's settling time, for what happens in the frames after it.
        /// </summary>
        protected void Tap(string name) => EventSystem.current.Click(Commands.Centre(Find(name)));

        protected static GameObject Find(string name)
        {
            var found = Commands.Find(name);
            Assert.That(found, Is.Not.Null, name);
            return found;
        }

        protected static T Get<T>(string name) => Find(name).GetComponent<T>();

        protected static string TextOf(string name) => Get<TMP_Text>(name).text;

        protected static string SpriteOf(string name) => Get<Image>(name).sprite?.name;

        /// <summary>
        /// Whether the object is active and visible with something to show, as `show` prints it.
        /// </summary>
        protected static bool Shown(string name)
        {
            var found = Commands.Find(name);
            return found != null && Commands.Show(found).Length > 0;
        }

        protected static int Count(ResourceType type) => int.Parse(TextOf("HUD/Inventory/" + type + "/Value"));

        /// <summary>
        /// The building in the world, named after its asset.
        /// </summary>
        protected static Building BuildingNamed(string name) => Get<Building>(name);

        protected string[] Sounds => Output.Split('\n').Where(l => l.StartsWith("[sound] ")).Select(l => l.Substring(8).Trim()).ToArray();

        /// <summary>
        /// Collects at every building holding outputs, through the inventory's collect notices.
        /// </summary>
        protected void CollectAll()
        {
            foreach (var inventory in Commands.Find("HUD/Inventory").GetComponentsInChildren<UI_ResourceInventory>().Where(i => i.HasResourcesToCollect).ToList())
            {
                Click("HUD/Inventory/" + inventory.Type);
            }
        }

        /// <summary>
        /// Collects what waits, ends the round, confirming when no building is full, and closes
        /// the new-month popup.
        /// </summary>
        protected void EndRound()
        {
            CollectAll();
            Click("EndRound");
            if (Shown("Popups/EndTurnPopup"))
            {
                Click("EndTurnPopup/Panel/OK");
            }
            Click("NewMonthPopup/Panel/Close");
        }

        protected void PlayUntil(EventType eventType)
        {
            for (int round = 0; round < 12 && Game.CurrentEvent != eventType; round++)
            {
                EndRound();
            }
            Assert.That(Game.CurrentEvent, Is.EqualTo(eventType));
        }
    }
}
