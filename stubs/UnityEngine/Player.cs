// Stand-in for UnityEngine's player services (Unity is not served here): time, input, screen, GUI, levels, prefs,
// log. Each acts on the running copy (Game.Current); the host holds the keys, clicks and reads the screen.
using System;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get { return Game.Frame * Game.FrameTime; } }
        public static float deltaTime { get { return Game.FrameTime; } }
    }

    public static class Input
    {
        public static float GetAxis(string axisName)
        {
            Game.Current.axes.TryGetValue(axisName, out float value);
            return value;
        }

        public static bool GetButton(string buttonName) { return Game.Current.held.ContainsKey(buttonName); }

        // True on the first frame that it is held.
        public static bool GetButtonDown(string buttonName)
        {
            return Game.Current.held.TryGetValue(buttonName, out int frame) && frame == Game.Frame;
        }

        public static bool GetKey(KeyCode key) { return GetButton(key.ToString()); }
    }

    public enum KeyCode
    {
        None = 0,
        Tab = 9
    }

    public static class Screen
    {
        public static int width { get { return 1024; } }
        public static int height { get { return 768; } }

        public static bool lockCursor
        {
            get { return Game.Current.lockCursor; }
            set { Game.Current.lockCursor = value; }
        }
    }

    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        WindowsPlayer = 2,
        LinuxPlayer = 13
    }

    public static class Application
    {
        // Acts at the end of the frame.
        public static void LoadLevel(int index) { Game.Current.LoadLevel(index, false); }
        public static void LoadLevelAdditive(int index) { Game.Current.LoadLevel(index, true); }
        public static int loadedLevel { get { return Game.Current.loadedLevel; } }

        public static RuntimePlatform platform
        {
            get
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) return RuntimePlatform.WindowsPlayer;
                return RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
            }
        }

        // The copy stops running.
        public static void Quit() { Game.All.Remove(Game.Current); }
    }

    // Kept in memory, one set for each copy.
    public static class PlayerPrefs
    {
        public static string GetString(string key, string defaultValue)
        {
            return Game.Current.prefs.TryGetValue(key, out object value) && value is string text ? text : defaultValue;
        }

        public static int GetInt(string key, int defaultValue)
        {
            return Game.Current.prefs.TryGetValue(key, out object value) && value is int number ? number : defaultValue;
        }

        public static void SetString(string key, string value) { Game.Current.prefs[key] = value; }
        public static void SetInt(string key, int value) { Game.Current.prefs[key] = value; }
    }

    public static class Debug
    {
        public static void Log(object message) { Game.Current?.Log.Add(message + ""); }
    }

    public class GUILayoutOption
    {
    }

    // Draws nothing: records the screen as lines (see Game.Gui). Areas, scroll views and layout options only group.
    public static class GUILayout
    {
        public static void Label(string text, params GUILayoutOption[] options) { Game.Current.gui.Label(text); }
        public static bool Button(string text, params GUILayoutOption[] options) { return Game.Current.gui.Button(text); }
        public static string TextField(string text, params GUILayoutOption[] options) { return TextField(text, int.MaxValue, options); }
        public static string TextField(string text, int maxLength, params GUILayoutOption[] options) { return Game.Current.gui.TextField(text, maxLength); }
        public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
        public static GUILayoutOption Height(float height) { return new GUILayoutOption(); }
        public static GUILayoutOption MinWidth(float minWidth) { return new GUILayoutOption(); }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
        public static void EndScrollView() { }
        public static void BeginArea(Rect screenRect) { }
        public static void BeginArea(Rect screenRect, Texture image) { }
        public static void EndArea() { }
    }

    public static class GUI
    {
        // Names the next control, so that typed text can go to it.
        public static void SetNextControlName(string name) { Game.Current.gui.nextControlName = name; }
        // Typed text names its field, so keyboard focus has nothing to do here.
        public static void FocusControl(string name) { }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class RPC : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public readonly Type required;

        public RequireComponent(Type requiredComponent)
        {
            required = requiredComponent;
        }
    }
}
