// Stand-in for the Unity engine (namespace UnityEngine), which can't be had here: only the members
// that the plugin calls, plus what a host needs to drive them. PlayerLoop.RunFrame plays one frame.
// IMGUI draws nothing: it records each control as the line a player would read (GUI.Lines).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public class Object
    {
        private static readonly List<Object> Loaded = new List<Object>();
        private bool _destroyed;

        public Object() => Loaded.Add(this);

        public string name { get; set; }

        /// <summary>Unity's object test: false for null or destroyed.</summary>
        public static implicit operator bool(Object obj) => obj is not null && !obj._destroyed;

        /// <summary>
        /// Unlike Unity, which delays destruction to the end of the frame and also destroys a
        /// GameObject's components, this stub marks only the given object destroyed, at once.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (!obj)
                return;
            obj._destroyed = true;
            Loaded.Remove(obj);
            obj.OnDestroyed();
        }

        internal virtual void OnDestroyed() { }

        internal static T[] FindAll<T>() where T : Object => Loaded.OfType<T>().ToArray();
    }

    public class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();
        internal readonly Transform transform = new Transform();

        public GameObject(string name) => this.name = name;

        /// <summary>Adds a component; a behaviour joins the frames and gets its Awake at once.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this, name = name };
            _components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                MonoBehaviour.Live.Add(behaviour);
                behaviour.Send("Awake");
            }
            return component;
        }

        public T GetComponent<T>() => _components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        internal GameObject gameObject;

        public Transform transform => gameObject.transform;
    }

    public class Transform
    {
        public Vector3 position;
    }

    public class MonoBehaviour : Component
    {
        internal static readonly List<MonoBehaviour> Live = new List<MonoBehaviour>();

        /// <summary>Calls the behaviour's own message method, private or not, when it has one.</summary>
        internal void Send(string message) =>
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);

        internal override void OnDestroyed()
        {
            Live.Remove(this);
            Send("OnDestroy");
        }
    }

    /// <summary>The host's side of the engine: it runs one frame a call.</summary>
    public static class PlayerLoop
    {
        public static void RunFrame()
        {
            // Only Update, LateUpdate and OnGUI are sent; unlike Unity, no Start, OnEnable or
            // FixedUpdate is ever called, and OnGUI never gets a Layout event.
            foreach (string message in new[] { "Update", "LateUpdate" })
                SendAll(message);
            GUI.RunPasses(() => SendAll("OnGUI"));
            Input.EndFrame();
            Time.frameCount++;
        }

        private static void SendAll(string message)
        {
            // An exception from one behaviour ends the whole frame here, whereas Unity logs it and
            // goes on with the other behaviours.
            foreach (MonoBehaviour behaviour in MonoBehaviour.Live.ToList())
                if (behaviour)
                    behaviour.Send(message);
        }
    }

    public static class Time
    {
        public static int frameCount { get; internal set; }
    }

    public static class Input
    {
        /// <summary>The keys the host holds down in this frame.</summary>
        public static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> HeldBefore = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) => Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => Held.Contains(key) && !HeldBefore.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !Held.Contains(key) && HeldBefore.Contains(key);

        internal static void EndFrame()
        {
            HeldBefore.Clear();
            HeldBefore.UnionWith(Held);
        }
    }

    public enum KeyCode { None, Escape, F, LeftControl, LeftAlt }

    public enum CursorLockMode { None, Locked }

    public enum EventType { MouseDown, KeyDown, Repaint, Used }

    public class Event
    {
        public static Event current { get; internal set; }
        public EventType type;
        public KeyCode keyCode;

        public void Use() => type = EventType.Used;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 in this stub; Unity reports the actual screen size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class Mathf
    {
        public static float Max(float a, float b) => Math.Max(a, b);
    }

    public struct Vector2
    {
        public static Vector2 zero => default;
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);

        public static float Distance(Vector3 a, Vector3 b) =>
            (float)Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height) =>
            (this.x, this.y, this.width, this.height) = (x, y, width, height);
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f) => (this.r, this.g, this.b, this.a) = (r, g, b, a);
    }

    /// <summary>Nothing is drawn, so the GUI's scale is not kept.</summary>
    public struct Matrix4x4
    {
        /// <summary>
        /// Gives an all-zero matrix, unlike Unity, which builds a scaling matrix.
        /// </summary>
        public static Matrix4x4 Scale(Vector3 scale) => default;
    }

    public class RectOffset
    {
        /// <summary>
        /// The offsets are ignored here; Unity keeps them.
        /// </summary>
        public RectOffset(int left, int right, int top, int bottom) { }
    }

    public class Font : Object { }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    /// <summary>Nothing is drawn, so pixels are not kept.</summary>
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) => (this.width, this.height) = (width, height);

        public void SetPixel(int x, int y, Color color) { }
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        public Rect textureRect;
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.FindAll<T>();
    }

    public class GUIStyleState
    {
        public Texture2D background;
        public Color textColor;

        internal GUIStyleState Copy() => (GUIStyleState)MemberwiseClone();
    }

    public class GUIStyle
    {
        public Font font;
        public int fontSize;
        public RectOffset padding;
        public bool wordWrap, richText;
        public GUIStyleState normal = new GUIStyleState(), onNormal = new GUIStyleState(),
            hover = new GUIStyleState(), onHover = new GUIStyleState();

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            (font, fontSize, padding, wordWrap, richText) = (other.font, other.fontSize, other.padding, other.wordWrap, other.richText);
            (normal, onNormal, hover, onHover) = (other.normal.Copy(), other.onNormal.Copy(), other.hover.Copy(), other.onHover.Copy());
        }
    }

    public class GUISkin
    {
        public GUIStyle window = new GUIStyle(), label = new GUIStyle(), toggle = new GUIStyle(),
            button = new GUIStyle(), textField = new GUIStyle();
    }

    public class GUILayoutOption { }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        private static List<string> _drawing = new List<string>();
        private static string _click, _typed;
        private static KeyCode? _key;

        public static Matrix4x4 matrix { get; set; }
        public static bool enabled { get; set; } = true;
        public static GUISkin skin { get; } = new GUISkin();

        /// <summary>The controls of the last frame, a line each; "(disabled)" marks those drawn disabled.</summary>
        public static IReadOnlyList<string> Lines { get; private set; } = new List<string>();

        /// <summary>For the next frame: a click on the first enabled toggle or button whose text contains this.</summary>
        public static void QueueClick(string text) => _click = text;

        /// <summary>For the next frame: the text field's new text.</summary>
        public static void QueueText(string text) => _typed = text;

        /// <summary>For the next frame: a key event in Event.current.</summary>
        public static void QueueKey(KeyCode key) => _key = key;

        public static void Label(Rect position, string text, GUIStyle style) => Record(style, text);

        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) { }

        /// <summary>
        /// Runs OnGUI once for queued input, as Unity does for each event, then once to repaint;
        /// the repaint pass's controls become Lines.
        /// </summary>
        internal static void RunPasses(Action onGui)
        {
            if (_click != null || _typed != null || _key != null)
            {
                Pass(onGui, _key != null ? EventType.KeyDown : EventType.MouseDown, _key ?? KeyCode.None);
                (_click, _typed, _key) = (null, null, null);
            }
            Pass(onGui, EventType.Repaint, KeyCode.None);
            Lines = _drawing;
        }

        private static void Pass(Action onGui, EventType type, KeyCode key)
        {
            _drawing = new List<string>();
            Event.current = new Event { type = type, keyCode = key };
            onGui();
        }

        internal static void Record(GUIStyle style, string text, string format = "{0}")
        {
            // Rich text shows its tags as formatting, not as text.
            string shown = style.richText ? Regex.Replace(text, "</?[a-z]+(=[^>]*)?>", "") : text;
            _drawing.Add(string.Format(format, shown) + (enabled ? "" : " (disabled)"));
        }

        internal static bool Clicked(string text)
        {
            if (!enabled || _click == null || !text.Contains(_click))
                return false;
            _click = null;
            return true;
        }

        internal static string Typed(string text)
        {
            if (!enabled || _typed == null)
                return text;
            (text, _typed) = (_typed, null);
            return text;
        }
    }

    public static class GUILayout
    {
        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, GUIStyle style)
        {
            GUI.Record(style, text);
            func(id);
            return screenRect;
        }

        public static void Label(string text, GUIStyle style) => GUI.Record(style, text);

        public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options)
        {
            if (GUI.Clicked(text))
                value = !value;
            GUI.Record(style, text.Trim(), value ? "[x] {0}" : "[ ] {0}");
            return value;
        }

        public static bool Button(string text, GUIStyle style)
        {
            GUI.Record(style, text, "<{0}>");
            return GUI.Clicked(text);
        }

        public static string TextField(string text, GUIStyle style)
        {
            text = GUI.Typed(text);
            GUI.Record(style, text);
            return text;
        }

        /// <summary>
        /// No layout is done: spacing and horizontal groups do nothing, unlike Unity, which
        /// arranges the following controls by them.
        /// </summary>
        public static void Space(float pixels) { }
        public static void FlexibleSpace() { }
        public static void BeginHorizontal() { }
        public static void EndHorizontal() { }
        /// <summary>
        /// Returns the given position unchanged, whereas Unity returns the position as the user
        /// scrolled it.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;
        public static void EndScrollView() { }
        public static GUILayoutOption Width(float width) => new GUILayoutOption();
        public static GUILayoutOption Height(float height) => new GUILayoutOption();
        public static GUILayoutOption ExpandHeight(bool expand) => new GUILayoutOption();
    }

    public static class GUILayoutUtility
    {
        /// <summary>
        /// Ignores layout and options and always puts the rect at the origin; Unity gives the rect
        /// that the layout assigns.
        /// </summary>
        public static Rect GetRect(float width, float height, params GUILayoutOption[] options) => new Rect(0f, 0f, width, height);
        /// <summary>
        /// An all-zero rect here, not the last control's rect as in Unity.
        /// </summary>
        public static Rect GetLastRect() => default;
    }
}
