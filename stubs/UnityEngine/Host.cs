// Stand-in for the Unity engine API: the player loop (Host), Time, Input, KeyCode, Application, Debug, coroutines and SceneManager.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
    // What the Unity player does around the scripts: scenes, the frame loop, quitting.
    public static class Host
    {
        static readonly List<KeyValuePair<string, Action>> Scenes = new List<KeyValuePair<string, Action>>();
        static int pendingScene = -1;
        internal static int frame;
        // The thread that loads the scenes, runs the frames and resets the host; none until then.
        internal static Thread mainThread;

        public static int ActiveScene { get; private set; } = -1;
        public static bool HasQuit { get; private set; }
        public static string DataPath { get; set; } = Environment.GetEnvironmentVariable("MCT_DATA_PATH") ?? Path.Combine(Directory.GetCurrentDirectory(), "MCT_Data");

        public static void AddScene(string name, Action build) { Scenes.Add(new KeyValuePair<string, Action>(name, build)); }

        internal static void RequestScene(int index) { pendingScene = index; }

        internal static void RequestScene(string name)
        {
            var index = Scenes.FindIndex(s => s.Key == name);
            if (index < 0) Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
            else pendingScene = index;
        }

        public static void LoadScene(int index)
        {
            mainThread = Thread.CurrentThread;
            DestroyAll();
            Time.timeSinceLevelLoad = 0;
            ActiveScene = index;
            Scenes[index].Value();
        }

        public static void Frame(float deltaTime)
        {
            mainThread = Thread.CurrentThread;
            frame++;
            Time.deltaTime = deltaTime;
            Time.smoothDeltaTime = Time.smoothDeltaTime == 0 ? deltaTime : Time.smoothDeltaTime + (deltaTime - Time.smoothDeltaTime) * 0.2f;
            Time.time += deltaTime;
            Time.timeSinceLevelLoad += deltaTime;
            if (Application.quitRequested)
            {
                Application.quitRequested = false;
                if (Application.AskToQuit())
                {
                    foreach (var c in Components()) if (c.awoken) c.Send("OnApplicationQuit");
                    HasQuit = true;
                    DestroyAll();
                }
            }
            var behaviours = Components().OfType<MonoBehaviour>().ToArray();
            foreach (var b in behaviours) if (b && b.isActiveAndEnabled && !b.started) { b.started = true; b.Send("Start"); }
            foreach (var b in behaviours) if (b && b.isActiveAndEnabled && b.started) b.Send("Update");
            Coroutine.Tick(false);
            DG.Tweening.DOTween.Tick(deltaTime);
            Coroutine.Tick(true);
            Object[] doomed;
            lock (Object.Registry) { doomed = Object.ToDestroy.ToArray(); Object.ToDestroy.Clear(); }
            foreach (var o in doomed) Object.DestroyImmediate(o);
            if (pendingScene >= 0)
            {
                var index = pendingScene;
                pendingScene = -1;
                LoadScene(index);
            }
            Input.down.Clear();
        }

        // Frames in real time, about 60 a second; false on timeout.
        public static bool RunUntil(Func<bool> condition, float timeoutSeconds)
        {
            var clock = Stopwatch.StartNew();
            var last = 0.0;
            while (!condition())
            {
                if (clock.Elapsed.TotalSeconds >= timeoutSeconds) return false;
                Thread.Sleep(16);
                var now = clock.Elapsed.TotalSeconds;
                Frame((float)(now - last));
                last = now;
            }
            return true;
        }

        public static void RunFor(float seconds) { RunUntil(() => false, seconds); }

        public static void Reset()
        {
            DestroyAll();
            Application.Clear();
            Input.held.Clear();
            Input.down.Clear();
            Input.axes.Clear();
            DG.Tweening.DOTween.KillAll();
            I2.Loc.LocalizationManager.CurrentLanguage = "English";
            HasQuit = false;
            pendingScene = ActiveScene = -1;
            Time.deltaTime = Time.smoothDeltaTime = Time.time = Time.timeSinceLevelLoad = 0;
            mainThread = Thread.CurrentThread;
        }

        static Component[] Components()
        {
            lock (Object.Registry) return Object.All.SelectMany(g => g.components).ToArray();
        }

        static void DestroyAll()
        {
            GameObject[] roots;
            lock (Object.Registry) { roots = Object.All.Where(g => g.transform.parent == null).ToArray(); Object.ToDestroy.Clear(); }
            foreach (var g in roots) Object.DestroyImmediate(g);
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float smoothDeltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float timeSinceLevelLoad { get; internal set; }
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static bool GetKey(KeyCode key) { return held.Contains(key) || down.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        /// <summary>
        /// An axis name that was never set gives 0 here, unlike Unity, which throws an
        /// ArgumentException for an axis that is not set up in the input settings.
        /// </summary>
        public static float GetAxisRaw(string axisName) { return axes.TryGetValue(axisName, out var v) ? v : 0f; }

        // For the host: a key held down (GetKeyDown on its first frame) or released.
        public static void SetKey(KeyCode key, bool held)
        {
            if (held && Input.held.Add(key)) down.Add(key);
            if (!held) Input.held.Remove(key);
        }

        // For the host: GetKeyDown and GetKey true during the next frame only.
        public static void PressKey(KeyCode key) { down.Add(key); }

        public static void SetAxis(string axisName, float value) { axes[axisName] = value; }
    }

    /// <summary>
    /// Declares only some of Unity's key codes, each with the number Unity gives it.
    /// </summary>
    public enum KeyCode
    {
        None = 0, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        KeypadDivide = 267, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4,
        JoystickButton5, JoystickButton6, JoystickButton7, JoystickButton8, JoystickButton9
    }

    public static class Application
    {
        internal static volatile bool quitRequested;

        public static event Func<bool> wantsToQuit;

        // From any thread: the request is handled on the main thread by the next frame.
        public static void Quit() { quitRequested = true; }

        public static string dataPath { get { return Host.DataPath; } }
        public static string streamingAssetsPath { get { return Host.DataPath + "/StreamingAssets"; } }
        /// <summary>
        /// Kept under the data path here, whereas Unity's persistent data path is a per-user folder
        /// apart from the player's data folder.
        /// </summary>
        public static string persistentDataPath { get { return Host.DataPath + "/Persistent"; } }

        // As Unity: any handler answering false cancels the quit.
        internal static bool AskToQuit()
        {
            var handlers = wantsToQuit;
            return handlers == null || handlers.GetInvocationList().Cast<Func<bool>>().All(h => h());
        }

        internal static void Clear()
        {
            wantsToQuit = null;
            quitRequested = false;
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
        public static void LogException(Exception exception) { Console.WriteLine("Exception: " + exception); }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    // No time scale here: real time and game time run together.
    public class WaitForSecondsRealtime
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float time) { seconds = time; }
    }

    public sealed class WaitForEndOfFrame { }

    public sealed class Coroutine
    {
        internal static readonly List<Coroutine> Running = new List<Coroutine>();
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool done;
        object wait;
        float until;
        int yieldFrame;

        internal void Step()
        {
            try
            {
                if (!routine.MoveNext()) { done = true; return; }
            }
            catch (Exception e)
            {
                done = true;
                Debug.LogException(e);
                return;
            }
            wait = routine.Current;
            if (wait is IEnumerator nested) wait = owner.StartCoroutine(nested);
            var seconds = wait is WaitForSeconds w ? w.seconds : wait is WaitForSecondsRealtime r ? r.seconds : 0f;
            until = Time.time + seconds;
            yieldFrame = Host.frame;
        }

        bool Ready(bool endOfFrame)
        {
            if (endOfFrame || wait is WaitForEndOfFrame) return endOfFrame && wait is WaitForEndOfFrame;
            if (yieldFrame == Host.frame) return false;
            return wait is Coroutine c ? c.done : Time.time >= until;
        }

        // Resumes the coroutines whose wait is over; those of destroyed or inactive objects stop.
        internal static void Tick(bool endOfFrame)
        {
            Coroutine[] list;
            lock (Running) list = Running.ToArray();
            foreach (var c in list)
            {
                if (c.done) continue;
                if (!c.owner || !c.owner.gameObject.activeInHierarchy) c.done = true;
                else if (c.Ready(endOfFrame)) c.Step();
            }
            lock (Running) Running.RemoveAll(c => c.done);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    // Asks the host for the load, done at the end of the current frame as in Unity.
    public static class SceneManager
    {
        /// <summary>
        /// The index is not checked here, unlike Unity, which logs an error for a scene not in the
        /// build settings; an index past the added scenes throws when the frame ends, and a
        /// negative one is silently ignored.
        /// </summary>
        public static void LoadScene(int sceneBuildIndex) { Host.RequestScene(sceneBuildIndex); }
        public static void LoadScene(string sceneName) { Host.RequestScene(sceneName); }
    }
}
