// Stand-in for the Unity engine: camera, lights, materials, renderers, sound, sprites, canvases
// and the animator. Nothing is drawn or played: each keeps its values, AudioSource prints the
// clips it plays, and the Animator runs the clips a scene gives it by calling their events.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Orthographic, 1920×1080 pixels.
    /// </summary>
    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;

        public static Camera main => Object.FindObjectOfType<Camera>();

        public int pixelWidth => 1920;
        public int pixelHeight => 1080;

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var d = position - transform.position;
            float pixelsPerUnit = pixelHeight / (2 * orthographicSize);
            return new Vector3(d.x * pixelsPerUnit + pixelWidth / 2f, d.y * pixelsPerUnit + pixelHeight / 2f, d.z);
        }
    }

    public class Light : Behaviour
    {
        public float intensity;
    }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public Vector2 mainTextureOffset;

        public void SetFloat(string name, float value) => floats[name] = value;

        public float GetFloat(string name) => floats.TryGetValue(name, out var value) ? value : 0;
    }

    public class Renderer : Component
    {
        public Material[] materials = new Material[0];
    }

    public class Sprite : Object
    {
    }

    public class AudioClip : Object
    {
        /// <summary>
        /// Seconds.
        /// </summary>
        public float length;
    }

    public class AudioSource : Behaviour
    {
        public bool mute;
        public float volume = 1f;

        public void PlayOneShot(AudioClip clip)
        {
            if (!mute)
            {
                Console.WriteLine($"[sound] {clip.name}");
            }
        }
    }

    public class Canvas : Behaviour
    {
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool blocksRaycasts = true;
    }

    /// <summary>
    /// Keeps bool parameters. Each clip of the scene starts when its parameter turns true and, at
    /// its time, calls its event function by name on the components of the animator's object, as
    /// Unity's animation events do.
    /// </summary>
    public class Animator : Behaviour
    {
        [Serializable]
        public class Clip
        {
            public string parameter;
            public float time;
            public string function;
        }

        public List<Clip> clips = new List<Clip>();

        readonly Dictionary<int, bool> parameters = new Dictionary<int, bool>();
        readonly List<(Clip clip, float startTime)> playing = new List<(Clip, float)>();

        /// <summary>
        /// FNV-1a, so the same name always gives the same id.
        /// </summary>
        public static int StringToHash(string name)
        {
            uint hash = 2166136261;
            foreach (char c in name)
            {
                hash = (hash ^ c) * 16777619;
            }
            return (int)hash;
        }

        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);

        public void SetBool(int id, bool value)
        {
            bool wasOn = GetBool(id);
            parameters[id] = value;

            if (value && !wasOn)
            {
                playing.AddRange(clips.Where(c => StringToHash(c.parameter) == id).Select(c => (c, Time.time)));
            }
        }

        public bool GetBool(string name) => GetBool(StringToHash(name));

        public bool GetBool(int id) => parameters.TryGetValue(id, out var value) && value;

        void Update()
        {
            foreach (var entry in playing.ToList())
            {
                if (Time.time - entry.startTime < entry.clip.time)
                {
                    continue;
                }

                playing.Remove(entry);

                if (GetBool(entry.clip.parameter))
                {
                    foreach (var behaviour in gameObject.components.OfType<MonoBehaviour>().ToList())
                    {
                        EngineLoop.Send(behaviour, entry.clip.function);
                    }
                }
            }
        }
    }
}
