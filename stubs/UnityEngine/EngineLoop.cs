// Stand-in for the Unity engine: the player loop, on one thread. It keeps every live object and
// component in creation order, wakes and starts components, runs frames on a simulated clock, and
// keeps the exceptions that reach it. The host (the example, the tests) drives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        /// <summary>
        /// Every exception that reached the loop, logged as Unity does and kept for the host.
        /// </summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Component> components = new List<Component>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static readonly LoopContext context = new LoopContext();
        static int suspendAwake;

        internal static IEnumerable<Component> Components => components;

        /// <summary>
        /// Runs one frame: pending Start calls, Update, UniTask frame waits, tweens, then a queued
        /// scene load. The clock advances by 1/Application.targetFrameRate (1/60 while unset).
        /// </summary>
        public static void RunFrame()
        {
            Install();
            float deltaTime = 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Time.realtimeSinceStartup += deltaTime;
            Time.frameCount++;

            foreach (var behaviour in Behaviours().Where(b => b.awoken && !b.started && Runs(b)))
            {
                behaviour.started = true;
                Send(behaviour, "Start");
            }

            foreach (var behaviour in Behaviours().Where(b => b.started && Runs(b)))
            {
                Send(behaviour, "Update");
            }

            context.Drain();
            UniTaskLoop.Tick();
            context.Drain();
            TweenRunner.Step(deltaTime);
            context.Drain();
            UniTaskLoop.ReportUnobserved();
            SceneManager.EndOfFrame();
        }

        /// <summary>
        /// Runs frames until the simulated clock has moved by at least seconds.
        /// </summary>
        public static void Run(float seconds)
        {
            float end = Time.time + seconds;
            while (Time.time < end)
            {
                RunFrame();
            }
        }

        /// <summary>
        /// Destroys every object, those kept across scene loads too, and drops pending waits,
        /// tweens, loads and kept exceptions, so that a test starts clean.
        /// </summary>
        public static void Reset()
        {
            foreach (var root in Roots().ToList())
            {
                Destroy(root);
            }
            UniTaskLoop.Clear();
            TweenRunner.Clear();
            SceneManager.Clear();
            context.Drain();
            Exceptions.Clear();
        }

        internal static void Install()
        {
            if (SynchronizationContext.Current != context)
            {
                SynchronizationContext.SetSynchronizationContext(context);
            }
        }

        internal static void Keep(Exception exception)
        {
            Debug.LogException(exception);
            Exceptions.Add(exception);
        }

        static bool Runs(Behaviour behaviour) => !behaviour.destroyed && behaviour.enabled && behaviour.gameObject.activeInHierarchy;

        static List<Behaviour> Behaviours() => components.OfType<Behaviour>().ToList();

        // == Objects == \\

        internal static void Register(GameObject gameObject) => objects.Add(gameObject);

        internal static void Register(Component component)
        {
            components.Add(component);

            if (suspendAwake == 0 && component is Behaviour behaviour && component.gameObject.activeInHierarchy)
            {
                behaviour.awoken = true;
                Send(behaviour, "Awake");
            }
        }

        internal static IEnumerable<GameObject> Roots() => objects.Where(o => o.transform.parent == null).ToList();

        /// <summary>
        /// The object and its descendants, depth first, inactive branches left out.
        /// </summary>
        internal static IEnumerable<GameObject> Subtree(GameObject root)
        {
            if (!root.activeInHierarchy)
            {
                yield break;
            }

            yield return root;

            foreach (var child in root.transform.children.ToList())
            {
                foreach (var descendant in Subtree(child.gameObject))
                {
                    yield return descendant;
                }
            }
        }

        /// <summary>
        /// Every active object, depth first over the roots; later is drawn on top. The host reads
        /// the screen through it.
        /// </summary>
        public static IEnumerable<GameObject> Hierarchy() => Roots().SelectMany(Subtree);

        /// <summary>
        /// Awake for the components under root that are active in hierarchy and not yet awake, in
        /// creation order. Waits while a scene or a clone is being built.
        /// </summary>
        internal static void Awaken(GameObject root)
        {
            if (suspendAwake > 0)
            {
                return;
            }

            var awakening = new HashSet<GameObject>(Subtree(root));

            foreach (var behaviour in Behaviours().Where(b => !b.awoken && awakening.Contains(b.gameObject)))
            {
                if (!behaviour.destroyed && behaviour.gameObject.activeInHierarchy)
                {
                    behaviour.awoken = true;
                    Send(behaviour, "Awake");
                }
            }
        }

        internal static void Build(Action build)
        {
            suspendAwake++;
            try
            {
                build();
            }
            catch (Exception exception)
            {
                Keep(exception);
            }
            finally
            {
                suspendAwake--;
            }

            foreach (var root in Roots())
            {
                Awaken(root);
            }
        }

        internal static void Destroy(GameObject gameObject)
        {
            if (gameObject.destroyed)
            {
                return;
            }

            foreach (var child in gameObject.transform.children.ToList())
            {
                Destroy(child.gameObject);
            }

            foreach (var component in gameObject.components)
            {
                Destroy(component);
            }

            gameObject.destroyed = true;
            gameObject.transform.parent = null;
            objects.Remove(gameObject);
        }

        internal static void Destroy(Component component)
        {
            component.destroyed = true;
            components.Remove(component);
        }

        // == Messages == \\

        /// <summary>
        /// Calls the parameterless method of that name, of any visibility, as Unity sends its
        /// messages; an exception is kept.
        /// </summary>
        internal static void Send(Behaviour behaviour, string message)
        {
            var type = behaviour.GetType();

            if (!messages.TryGetValue((type, message), out var method))
            {
                for (var t = type; t != null && method == null; t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                messages[(type, message)] = method;
            }

            if (method == null)
            {
                return;
            }

            try
            {
                method.Invoke(behaviour, null);
            }
            catch (TargetInvocationException exception)
            {
                Keep(exception.InnerException);
            }
        }

        internal static void SendToAll(string message)
        {
            foreach (var behaviour in Behaviours().Where(b => !b.destroyed))
            {
                Send(behaviour, message);
            }
        }

        // == Cloning == \\

        /// <summary>
        /// Clones the hierarchy: each component is a new instance whose serialized fields are
        /// copied, references into the original remapped to the clone. Returns original to clone.
        /// </summary>
        internal static Dictionary<Object, Object> Clone(GameObject original, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            GameObject clone;
            suspendAwake++;
            try
            {
                clone = CloneTree(original, parent, map);
                clone.name = original.name + "(Clone)";

                foreach (var pair in map.Where(p => p.Key is Component).ToList())
                {
                    CopyFields(pair.Key, pair.Value, map);
                }
            }
            finally
            {
                suspendAwake--;
            }

            Awaken(clone);
            return map;
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            clone.SetActive(source.activeSelf);
            clone.transform.parent = parent;
            map[source] = clone;
            map[source.transform] = clone.transform;

            foreach (var component in source.components.Skip(1))
            {
                map[component] = clone.AddComponent(component.GetType());
            }

            foreach (var child in source.transform.children.ToList())
            {
                CloneTree(child.gameObject, clone.transform, map);
            }

            return clone;
        }

        /// <summary>
        /// The fields Unity serializes: public or [SerializeField], not readonly, of a type it
        /// can serialize (UnityEvents and delegates are left out).
        /// </summary>
        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (var t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!field.IsInitOnly && !field.IsDefined(typeof(NonSerializedAttribute)) && (field.IsPublic || field.IsDefined(typeof(SerializeField))) && IsSerializable(field.FieldType))
                    {
                        yield return field;
                    }
                }
            }
        }

        static bool IsSerializable(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
            {
                return true;
            }
            if (type.IsArray)
            {
                return IsSerializable(type.GetElementType());
            }
            if (type.IsGenericType)
            {
                return type.GetGenericTypeDefinition() == typeof(List<>) && IsSerializable(type.GetGenericArguments()[0]);
            }
            return type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(type);
        }

        static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            foreach (var field in SerializedFields(source.GetType()))
            {
                field.SetValue(target, CopyValue(field.GetValue(source), map));
            }
        }

        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object asset:
                    return map.TryGetValue(asset, out var clone) ? clone : asset;
                case string _:
                    return value;
                case Array array:
                    var arrayCopy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++)
                    {
                        arrayCopy.SetValue(CopyValue(array.GetValue(i), map), i);
                    }
                    return arrayCopy;
                case IList list:
                    var listCopy = (IList)Activator.CreateInstance(list.GetType());
                    foreach (var item in list)
                    {
                        listCopy.Add(CopyValue(item, map));
                    }
                    return listCopy;
            }

            if (value.GetType().IsValueType)
            {
                return value;
            }

            var copy = Activator.CreateInstance(value.GetType(), true);
            CopyFields(value, copy, map);
            return copy;
        }

        /// <summary>
        /// Runs the continuations that async void methods post, and keeps their exceptions
        /// instead of ending the process, as Unity does.
        /// </summary>
        sealed class LoopContext : SynchronizationContext
        {
            readonly Queue<(SendOrPostCallback callback, object state)> posted = new Queue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state)
            {
                lock (posted)
                {
                    posted.Enqueue((d, state));
                }
            }

            public override void Send(SendOrPostCallback d, object state) => d(state);

            internal void Drain()
            {
                while (true)
                {
                    (SendOrPostCallback callback, object state) next;
                    lock (posted)
                    {
                        if (posted.Count == 0)
                        {
                            return;
                        }
                        next = posted.Dequeue();
                    }

                    try
                    {
                        next.callback(next.state);
                    }
                    catch (Exception exception)
                    {
                        Keep(exception);
                    }
                }
            }
        }
    }
}
