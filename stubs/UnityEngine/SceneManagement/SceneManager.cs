// Stand-in for the Unity engine: scenes. The host registers a builder per scene name; a load
// happens at the end of the frame, destroys every root not kept by DontDestroyOnLoad and runs the
// builder, and Awake waits until the builder returns.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly List<AsyncOperation> loading = new List<AsyncOperation>();
        static string queued;
        static Scene active;

        /// <summary>
        /// Host: the code that builds a scene, as Unity's scene files would.
        /// </summary>
        public static void Register(string sceneName, Action build) => builders[sceneName] = build;

        public static void LoadScene(string sceneName) => queued = sceneName;

        /// <summary>
        /// Progress rises over three frames and holds at 0.9 while allowSceneActivation is false;
        /// once allowed, the scene loads at the end of the frame and isDone turns true.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var operation = new AsyncOperation(sceneName);
            loading.Add(operation);
            return operation;
        }

        public static Scene GetActiveScene() => active;

        internal static void EndOfFrame()
        {
            foreach (var operation in loading.ToList())
            {
                if (operation.progress < 0.9f)
                {
                    operation.progress = Math.Min(0.9f, operation.progress + 0.3f);
                }
                else if (operation.allowSceneActivation)
                {
                    loading.Remove(operation);
                    Load(operation.sceneName);
                    operation.progress = 1f;
                    operation.isDone = true;
                }
            }

            if (queued != null)
            {
                var sceneName = queued;
                queued = null;
                Load(sceneName);
            }
        }

        internal static void Clear()
        {
            loading.Clear();
            queued = null;
            active = default;
        }

        static void Load(string sceneName)
        {
            if (!builders.TryGetValue(sceneName, out var build))
            {
                EngineLoop.Keep(new InvalidOperationException($"Scene '{sceneName}' couldn't be loaded because it has not been registered."));
                return;
            }

            foreach (var root in EngineLoop.Roots().Where(r => !r.keptOnLoad).ToList())
            {
                EngineLoop.Destroy(root);
            }

            active = new Scene { name = sceneName };
            EngineLoop.Build(build);
        }
    }
}
