// Stand-in for the Unity engine: the host's part. It loads the scene that the start has built,
// runs its frames and coroutines, and quits. Nothing is drawn and nothing is played.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly Dictionary<(Type, string), MethodInfo> s_messages = new Dictionary<(Type, string), MethodInfo>();
        static List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        static List<Coroutine> s_coroutines = new List<Coroutine>();
        static List<GameObject> s_objects = new List<GameObject>();
        static bool s_isLoaded;

        public static bool isCoroutineRunning
        {
            get { return s_coroutines.Count > 0; }
        }

        // Starts an empty scene for the start to build.
        public static void Reset()
        {
            s_behaviours = new List<MonoBehaviour>();
            s_coroutines = new List<Coroutine>();
            s_objects = new List<GameObject>();
            s_isLoaded = false;
            Input.Reset();
            Time.Reset();
        }

        // Awake runs once for every behaviour of the wired scene, then OnEnable for the enabled ones.
        public static void Load()
        {
            for (int i = 0; i < s_behaviours.Count; i += 1)
            {
                s_behaviours [i].isAwake = true;
                Send(s_behaviours [i], "Awake");
            }
            foreach (var behaviour in s_behaviours.ToArray())
            {
                if (behaviour.enabled)
                {
                    Send(behaviour, "OnEnable");
                }
            }
            s_isLoaded = true;
        }

        // One frame: Start before a behaviour's first Update, Update on the enabled ones, then the coroutines.
        public static void Frame()
        {
            var coroutines = s_coroutines.ToArray();
            Input.BeginFrame();
            var behaviours = s_behaviours.ToArray();
            foreach (var behaviour in behaviours)
            {
                if (behaviour.enabled && !behaviour.isStarted)
                {
                    behaviour.isStarted = true;
                    Send(behaviour, "Start");
                }
            }
            foreach (var behaviour in behaviours)
            {
                if (behaviour.enabled && behaviour.isStarted)
                {
                    Send(behaviour, "Update");
                }
            }
            foreach (var coroutine in coroutines)
            {
                if (!coroutine.isFinished && !coroutine.isWaiting)
                {
                    coroutine.Advance();
                }
            }
            s_coroutines.RemoveAll(coroutine => coroutine.isFinished);
            Time.EndFrame();
        }

        // OnDisable on the enabled behaviours, then OnDestroy on all of them.
        public static void Quit()
        {
            var behaviours = s_behaviours.ToArray();
            foreach (var behaviour in behaviours)
            {
                if (behaviour.enabled)
                {
                    Send(behaviour, "OnDisable");
                }
            }
            foreach (var behaviour in behaviours)
            {
                Send(behaviour, "OnDestroy");
            }
            s_isLoaded = false;
        }

        internal static Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(routine);
            coroutine.Advance();
            if (!coroutine.isFinished)
            {
                s_coroutines.Add(coroutine);
            }
            return coroutine;
        }

        internal static void Track(GameObject gameObject)
        {
            s_objects.Add(gameObject);
        }

        internal static GameObject Find(string name)
        {
            foreach (var gameObject in s_objects)
            {
                if (gameObject.name == name && gameObject.activeInHierarchy)
                {
                    return gameObject;
                }
            }
            return null;
        }

        // A behaviour copied into a loaded scene wakes at once, as the scene's own did at load.
        internal static void Register(MonoBehaviour behaviour)
        {
            behaviour.isAwake = false;
            behaviour.isStarted = false;
            s_behaviours.Add(behaviour);
            if (s_isLoaded)
            {
                behaviour.isAwake = true;
                Send(behaviour, "Awake");
                if (behaviour.enabled)
                {
                    Send(behaviour, "OnEnable");
                }
            }
        }

        // Messages are found by name, public or private.
        internal static void Send(MonoBehaviour behaviour, string message)
        {
            var key = (behaviour.GetType(), message);
            if (!s_messages.TryGetValue(key, out var method))
            {
                method = behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                s_messages[key] = method;
            }
            method?.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }
}
