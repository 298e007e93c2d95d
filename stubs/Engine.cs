// A plain stand-in for the Unity engine: the frame loop and scene loading that the host drives,
// time, screen, input, the application and PlayerPrefs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.AI;

namespace UnityEngine
{
    public static class Engine
    {
        // The loaded scene's objects, in creation order.
        public static readonly List<GameObject> objects = new List<GameObject>();
        // What lays out each scene, by name; the host fills it.
        public static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static readonly List<GameObject> doomed = new List<GameObject>();
        internal static string next;
        public static string scene;
        public static bool quit;

        internal static List<T> Active<T>() => objects.Where(go => go.activeInHierarchy).SelectMany(go => go.components.OfType<T>()).ToList();

        // One frame; input is what the host's UI does in it.
        public static void Frame(Action input = null)
        {
            Time.time += 0.02f;
            Call("FixedUpdate");
            foreach (NavMeshAgent agent in Active<NavMeshAgent>())
                agent.Move();
            Call("Update");
            Run("input", input);
            Input.mouseDown = false;
            Input.pressed.Clear();
            EndFrame();
        }

        // Destroys, loads the scene asked for, then starts what has not started yet.
        public static void EndFrame()
        {
            doomed.ForEach(Kill);
            doomed.Clear();
            if (next != null)
            {
                objects.ToList().ForEach(Kill);
                scene = next;
                next = null;
                scenes[scene]();
            }
            for (int i = 0; i < objects.Count; i++)
                foreach (MonoBehaviour b in objects[i].components.OfType<MonoBehaviour>().ToList())
                    if (!b.started && b.gameObject.activeInHierarchy)
                    {
                        b.started = true;
                        Call(b, "Start");
                    }
        }

        static void Kill(GameObject go)
        {
            foreach (Transform child in go.transform.children.ToList())
                Kill(child.gameObject);
            go.transform.parent?.children.Remove(go.transform);
            go.destroyed = true;
            go.components.ForEach(c => c.destroyed = true);
            objects.Remove(go);
        }

        static void Call(string method)
        {
            foreach (MonoBehaviour b in Active<MonoBehaviour>())
                if (b.started && b.gameObject.activeInHierarchy)
                    Call(b, method);
        }

        // Start, FixedUpdate and Update are found by name, private or not.
        static void Call(MonoBehaviour b, string method)
        {
            MethodInfo m = b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m != null)
                Run(b.GetType().Name + "." + method, () => m.Invoke(b, null));
        }

        // A script's exception is printed in one line, and the frame goes on. As with the engine
        // console's Collapse, a line that repeats the one before it is not printed again.
        static string last;

        static void Run(string what, Action action)
        {
            try
            {
                action?.Invoke();
            }
            catch (Exception e)
            {
                if (e is TargetInvocationException { InnerException: not null })
                    e = e.InnerException;
                string line = $"{what}: {e.GetType().Name}: {e.Message}";
                if (line != last)
                    Console.WriteLine(last = line);
            }
        }
    }

    public static class Time
    {
        public static float time;
    }

    public static class Application
    {
        public static int targetFrameRate;
        public static void Quit() => Engine.quit = true;
        public static void LoadLevel(string name) => SceneManagement.SceneManager.LoadScene(name);
    }

    public struct Resolution
    {
        public int width, height;
    }

    public static class Screen
    {
        // The stand-in's monitor.
        public static Resolution currentResolution = new Resolution { width = 1920, height = 1080 };
        public static int width = 1920, height = 1080;

        public static void SetResolution(int w, int h, bool fullscreen)
        {
            width = w;
            height = h;
        }
    }

    public enum KeyCode { R, Alpha1, Alpha2 }

    // The host sets these for a frame; held keys stay down until released.
    public static class Input
    {
        public static Vector3 mousePosition;
        public static bool mouseDown;
        public static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), pressed = new HashSet<KeyCode>();

        public static bool GetMouseButtonDown(int button) => button == 0 && mouseDown;
        public static bool GetKey(KeyCode key) => held.Contains(key) || pressed.Contains(key);
        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);
    }

    // Kept in playerprefs.txt in the working folder, a "key value" line each, written on each change.
    public static class PlayerPrefs
    {
        const string file = "playerprefs.txt";
        static readonly Dictionary<string, double> values = File.Exists(file)
            ? File.ReadAllLines(file).Select(l => l.Split(' ')).ToDictionary(p => p[0], p => double.Parse(p[1], CultureInfo.InvariantCulture))
            : new Dictionary<string, double>();

        public static int GetInt(string key) => (int)Get(key);
        public static float GetFloat(string key) => (float)Get(key);
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);

        public static void DeleteAll()
        {
            values.Clear();
            Save();
        }

        static double Get(string key) => values.TryGetValue(key, out double v) ? v : 0;

        static void Set(string key, double value)
        {
            values[key] = value;
            Save();
        }

        static void Save() => File.WriteAllLines(file, values.Select(p => p.Key + " " + p.Value.ToString("R", CultureInfo.InvariantCulture)));
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // The named scene replaces the loaded one at the end of the frame.
        public static void LoadScene(string sceneName) => Engine.next = sceneName;
    }
}
