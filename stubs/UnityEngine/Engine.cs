// Stand-in for the Unity engine's player loop (not the engine itself): scenes, messages, coroutines and frames.
// The host registers a builder per scene and calls Step once a frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.UI;
using UnityEngine.Video;

namespace UnityEngine
{
    public static class Engine
    {
        public static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        public static string scene;
        public static bool quitRequested;
        static int frame;
        static float time;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static bool building;
        static string pendingScene;
        static int pendingFrame;
        static AsyncOperation pendingLoad;

        public static IEnumerable<GameObject> roots => objects.Where(o => o.transform.parent == null && !o.prefab).ToList();

        // A prefab is kept out of the scene: no messages, not shown.
        public static void Prefab(GameObject go) => go.prefab = true;

        public static AudioClip LoadClip(string path) => AudioClip.FromOgg(System.IO.File.ReadAllBytes(path), System.IO.Path.GetFileName(path));

        public static void Step(float dt)
        {
            frame++;
            time += dt;
            foreach (var source in Live<AudioSource>())
                source.Advance(dt);
            foreach (var video in Live<VideoPlayer>())
                video.Advance(dt);
            foreach (var b in Live<MonoBehaviour>().Where(b => !b.started && b.enabledSent))
            {
                b.started = true;
                Send(b, "Start");
            }
            foreach (var b in Live<MonoBehaviour>().Where(b => b.started && b.enabledSent))
                Send(b, "Update");
            foreach (var c in coroutines.ToList())
            {
                if (c.done || c.owner.destroyed || !c.owner.gameObject.activeInHierarchy)
                    c.done = true;
                else if (frame > c.frame && Due(c))
                    Advance(c);
            }
            coroutines.RemoveAll(c => c.done);
            foreach (var layout in Live<LayoutGroup>())
            {
                layout.CalculateLayoutInputHorizontal();
                layout.CalculateLayoutInputVertical();
                layout.SetLayoutHorizontal();
                layout.SetLayoutVertical();
            }
            foreach (var obj in destroyQueue.ToList())
                Kill(obj);
            destroyQueue.Clear();
            if (pendingScene != null && frame >= pendingFrame)
                Switch();
        }

        // Application.Quit: OnApplicationQuit, then frames in real time for up to 2 s while coroutines are pending.
        public static void Quit()
        {
            foreach (var b in Live<MonoBehaviour>())
                Send(b, "OnApplicationQuit");
            var clock = Stopwatch.StartNew();
            var last = 0.0;
            while (coroutines.Any(c => !c.done) && clock.Elapsed.TotalSeconds < 2)
            {
                Thread.Sleep(10);
                var now = clock.Elapsed.TotalSeconds;
                Step((float)(now - last));
                last = now;
            }
        }

        internal static AsyncOperation Load(string name, int frames)
        {
            var op = new AsyncOperation();
            if (!scenes.ContainsKey(name))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
                return op;
            }
            pendingScene = name;
            pendingFrame = frame + frames;
            pendingLoad = op;
            return op;
        }

        static void Switch()
        {
            var op = pendingLoad;
            scene = pendingScene;
            pendingScene = null;
            foreach (var go in objects.ToList())
                Kill(go);
            objects.Clear();
            coroutines.Clear();
            // While this flag is set, Refresh returns at once. Awake and OnEnable then reach scene
            // objects only in the Refresh pass after the builder has finished.
            building = true;
            scenes[scene]();
            building = false;
            foreach (var root in roots)
                Refresh(root);
            op.done = true;
        }

        static List<T> Live<T>() => objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>())
            .Where(c => !(c is MonoBehaviour b) || b.enabledSent).ToList();

        static IEnumerable<GameObject> Tree(GameObject go) => new[] { go }.Concat(go.transform.children.ToList().SelectMany(t => Tree(t.gameObject)));

        // Sends Awake (once) and OnEnable to behaviours that became active, OnDisable to those that stopped being active.
        internal static void Refresh(GameObject go)
        {
            if (building)
                return;
            foreach (var b in Tree(go).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList())
            {
                bool active = b.gameObject.activeInHierarchy;
                if (active && !b.enabledSent)
                {
                    b.enabledSent = true;
                    if (!b.awoken)
                    {
                        b.awoken = true;
                        Send(b, "Awake");
                    }
                    Send(b, "OnEnable");
                }
                else if (!active && b.enabledSent)
                    Disable(b);
            }
        }

        static void Disable(MonoBehaviour b)
        {
            b.enabledSent = false;
            Send(b, "OnDisable");
            foreach (var c in coroutines.Where(c => c.owner == b))
                c.done = true;
        }

        static void Kill(Object obj)
        {
            if (obj is GameObject go)
            {
                foreach (var g in Tree(go).ToList())
                {
                    foreach (var b in g.components.OfType<MonoBehaviour>().Where(b => b.enabledSent))
                        Disable(b);
                    g.destroyed = true;
                    g.components.ForEach(c => c.destroyed = true);
                    objects.Remove(g);
                }
                go.transform.Attach(null);
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour b && b.enabledSent)
                    Disable(b);
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
        }

        internal static MethodInfo Find(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var found))
                return found;
            MethodInfo m = null;
            for (var t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return methods[(type, name)] = m;
        }

        static void Send(MonoBehaviour b, string message)
        {
            try
            {
                // The return value is dropped, so an IEnumerator Start or other message never runs
                // as a coroutine here. Unity starts one for such a method.
                Find(b.GetType(), message)?.Invoke(b, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        /// <summary>
        /// Every other yielded value counts as due and resumes on the next frame. That includes a
        /// CustomYieldInstruction such as WaitUntil, which holds the coroutine in Unity.
        /// </summary>
        static bool Due(Coroutine c) => c.wait switch
        {
            WaitForSeconds w => time - c.time >= w.seconds,
            Coroutine inner => inner.done,
            AsyncOperation op => op.isDone,
            _ => true,
        };

        static void Advance(Coroutine c)
        {
            try
            {
                if (c.routine.MoveNext())
                {
                    c.wait = c.routine.Current;
                    c.frame = frame;
                    c.time = time;
                }
                else
                    c.done = true;
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                c.done = true;
            }
        }
    }
}
