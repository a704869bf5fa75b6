using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Pelneno.Example
{
    /// <summary>
    /// The start: does the host's part. It registers the two scenes, loads "Menu" (or the scene
    /// named as the first argument) and runs the commands typed on standard input.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var quit = false;
            Application.quitting += () => quit = true;

            Scenes.Register();
            SceneManager.LoadScene(args.Length > 0 ? args[0] : "Menu");
            Commands.Execute("wait 1");

            string line;
            while (!quit && (line = Console.ReadLine()) != null && Commands.Execute(line))
            {
            }
        }
    }

    public static class Scenes
    {
        public static void Register()
        {
            SceneManager.Register("Menu", MenuScene.Build);
            SceneManager.Register("NewMain", NewMainScene.Build);
        }
    }
}
