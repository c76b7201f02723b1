// Stand-in for the Unity engine (part 4: platform services): Time, Input, KeyCode, Screen, Resolution,
// Application, PlayerPrefs (in memory), Debug, Resources.
// Written for this project from the callers in src/; not Unity's code.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        // Inside FixedUpdate, time is the fixed step's time and deltaTime is fixedDeltaTime, as in Unity.
        public static float time => (float)(Runtime.inFixed ? Runtime.fixedTime : Runtime.time);
        public static float deltaTime => Runtime.inFixed ? Runtime.fixedDeltaTime : Runtime.deltaTime;
        public static float fixedDeltaTime { get => Runtime.fixedDeltaTime; set => Runtime.fixedDeltaTime = value; }
        public static int frameCount => (int)Runtime.frameCount;
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Percent = 37, Ampersand = 38, Quote = 39,
        LeftParen = 40, RightParen = 41, Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
        LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        LeftCurlyBracket = 123, Pipe = 124, RightCurlyBracket = 125, Tilde = 126, Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268, KeypadMinus = 269, KeypadPlus = 270,
        KeypadEnter = 271, KeypadEquals = 272,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279,
        PageUp = 280, PageDown = 281,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        Mouse0 = 323, Mouse1, Mouse2,
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), downNext = new HashSet<KeyCode>(), upNext = new HashSet<KeyCode>();
        static HashSet<KeyCode> downNow = new HashSet<KeyCode>(), upNow = new HashSet<KeyCode>();
        static readonly bool[] mouseHeld = new bool[3], mouseDownNext = new bool[3], mouseUpNext = new bool[3];
        static bool[] mouseDownNow = new bool[3], mouseUpNow = new bool[3];
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly string[] knownAxes = { "Horizontal", "Vertical", "Fire1", "Fire2", "Fire3", "Jump", "Mouse X", "Mouse Y", "Mouse ScrollWheel", "Submit", "Cancel" };
        static Dictionary<string, KeyCode> byName;

        public static Vector3 mousePosition { get; private set; }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => downNow.Contains(key);
        public static bool GetKeyUp(KeyCode key) => upNow.Contains(key);
        public static bool GetKey(string name) => GetKey(KeyByName(name));
        public static bool GetKeyDown(string name) => GetKeyDown(KeyByName(name));
        public static bool GetKeyUp(string name) => GetKeyUp(KeyByName(name));

        public static bool GetMouseButton(int button) => mouseHeld[button];
        public static bool GetMouseButtonDown(int button) => mouseDownNow[button];
        public static bool GetMouseButtonUp(int button) => mouseUpNow[button];

        /// <summary>
        /// Values come only from Engine.SetAxis, so pressing keys does not move "Horizontal" or
        /// "Vertical" and nothing is smoothed, unlike Unity's Input Manager axes. A name from the
        /// fixed list of eleven that was never set reads 0. Any other unset name throws, as Unity
        /// does for an axis that is not set up.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            if (axes.TryGetValue(axisName, out float v)) return v;
            if (Array.IndexOf(knownAxes, axisName) < 0) throw new ArgumentException($"Input Axis {axisName} is not setup.");
            return 0f;
        }

        // Unity's key names: "a", "1", "[+]", "left shift", "escape", "+", ...
        static KeyCode KeyByName(string name)
        {
            if (byName is null)
            {
                byName = new Dictionary<string, KeyCode>();
                foreach (KeyCode k in Enum.GetValues(typeof(KeyCode))) byName[NameOf(k)] = k;
            }
            if (byName.TryGetValue(name, out KeyCode key)) return key;
            throw new ArgumentException($"Input Key named: {name} is unknown");
        }

        static string NameOf(KeyCode k)
        {
            int c = (int)k;
            if (c > 32 && c < 127) return ((char)c).ToString();
            if (k >= KeyCode.Keypad0 && k <= KeyCode.Keypad9) return $"[{c - (int)KeyCode.Keypad0}]";
            if (k >= KeyCode.F1 && k <= KeyCode.F12) return $"f{c - (int)KeyCode.F1 + 1}";
            if (k >= KeyCode.Mouse0 && k <= KeyCode.Mouse2) return $"mouse {c - (int)KeyCode.Mouse0}";
            switch (k)
            {
                case KeyCode.KeypadPeriod: return "[.]";
                case KeyCode.KeypadDivide: return "[/]";
                case KeyCode.KeypadMultiply: return "[*]";
                case KeyCode.KeypadMinus: return "[-]";
                case KeyCode.KeypadPlus: return "[+]";
                case KeyCode.KeypadEnter: return "enter";
                case KeyCode.KeypadEquals: return "equals";
                case KeyCode.UpArrow: return "up";
                case KeyCode.DownArrow: return "down";
                case KeyCode.RightArrow: return "right";
                case KeyCode.LeftArrow: return "left";
                case KeyCode.PageUp: return "page up";
                case KeyCode.PageDown: return "page down";
                case KeyCode.RightShift: return "right shift";
                case KeyCode.LeftShift: return "left shift";
                case KeyCode.RightControl: return "right ctrl";
                case KeyCode.LeftControl: return "left ctrl";
                case KeyCode.RightAlt: return "right alt";
                case KeyCode.LeftAlt: return "left alt";
                default: return k.ToString().ToLowerInvariant();
            }
        }

        // Stand-in controls (through Engine): edges seen by GetKeyDown/GetKeyUp last exactly the next frame.
        internal static void SetKey(KeyCode key, bool down)
        {
            if (down == held.Contains(key)) return;
            if (down) { held.Add(key); downNext.Add(key); } else { held.Remove(key); upNext.Add(key); }
        }
        internal static void SetMouseButton(int button, bool down)
        {
            if (mouseHeld[button] == down) return;
            mouseHeld[button] = down;
            (down ? mouseDownNext : mouseUpNext)[button] = true;
        }
        internal static void SetMousePosition(Vector3 p) => mousePosition = p;
        internal static void SetAxis(string name, float value) => axes[name] = value;

        internal static void NextFrame()
        {
            downNow = new HashSet<KeyCode>(downNext); upNow = new HashSet<KeyCode>(upNext);
            downNext.Clear(); upNext.Clear();
            mouseDownNow = (bool[])mouseDownNext.Clone(); mouseUpNow = (bool[])mouseUpNext.Clone();
            Array.Clear(mouseDownNext); Array.Clear(mouseUpNext);
        }

        internal static void ResetState()
        {
            held.Clear(); downNext.Clear(); upNext.Clear(); downNow.Clear(); upNow.Clear(); axes.Clear();
            foreach (bool[] a in new[] { mouseHeld, mouseDownNext, mouseUpNext, mouseDownNow, mouseUpNow }) Array.Clear(a);
            mousePosition = Vector3.zero;
        }
    }

    public struct Resolution
    {
        public int width, height, refreshRate;
        public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
    }

    public static class Screen
    {
        /// <summary>
        /// resolutions always answers these four 60 Hz modes whatever the display, where Unity
        /// lists the monitor's own modes. ResetState starts the screen at 1920 x 1080, full screen.
        /// </summary>
        static readonly Resolution[] modes =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
            new Resolution { width = 2560, height = 1440, refreshRate = 60 },
        };
        static Resolution current;
        static Screen() { ResetState(); }

        public static Resolution[] resolutions => (Resolution[])modes.Clone();
        public static Resolution currentResolution => current;
        public static int width => current.width;
        public static int height => current.height;
        public static bool fullScreen { get; set; }
        /// <summary>
        /// The new size applies at once, and the refresh rate is kept. Unity applies a resolution
        /// change only after the current frame, so its width and height read the old size until
        /// then.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            current = new Resolution { width = width, height = height, refreshRate = current.refreshRate };
            fullScreen = fullscreen;
        }
        internal static void ResetState() { current = modes[2]; fullScreen = true; }
    }

    public static class Application
    {
        /// <summary>
        /// Only sets the flag read by Engine.QuitCalled, and frames keep running. Unity's Quit
        /// closes the player, and it is ignored in the editor.
        /// </summary>
        public static void Quit() => Runtime.quitCalled = true;
    }

    // Kept in memory for the life of the process (Engine.Reset clears it).
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static void SetFloat(string key, float value) => values[key] = value;
        public static void SetInt(string key, int value) => values[key] = value;
        public static void SetString(string key, string value) => values[key] = value;
        public static float GetFloat(string key, float defaultValue = 0f) => values.TryGetValue(key, out object v) && v is float f ? f : defaultValue;
        public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        public static string GetString(string key, string defaultValue = "") => values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
        public static bool HasKey(string key) => values.ContainsKey(key);
        public static void DeleteAll() => values.Clear();
        /// <summary>
        /// Does nothing, so values never reach disk. Unity's Save writes them out.
        /// </summary>
        public static void Save() { }
    }

    // Prints only when the environment variable UNITY_STUB_LOG is 1. Errors and exceptions are also kept in
    // Engine.Errors.
    public static class Debug
    {
        static bool Printing => Environment.GetEnvironmentVariable("UNITY_STUB_LOG") == "1";
        public static void Log(object message) { if (Printing) Console.WriteLine(message); }
        public static void LogWarning(object message) { if (Printing) Console.WriteLine("Warning: " + message); }
        public static void LogError(object message) => Error("Error: " + message);
        public static void LogException(Exception exception) => Error("Exception: " + exception);

        static void Error(string text)
        {
            // Once 1000 errors are kept, later ones are no longer added to Engine.Errors, though
            // they still print when printing is on.
            if (Runtime.errors.Count < 1000) Runtime.errors.Add(text);
            if (Printing) Console.Error.WriteLine(text);
        }
    }

    public static class Resources
    {
        public static Object Load(string path) => Runtime.resources.TryGetValue(path, out Object o) ? o : null;
        public static T Load<T>(string path) where T : Object => Load(path) as T;
    }
}
