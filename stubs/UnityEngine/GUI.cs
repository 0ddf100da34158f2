// Stand-in for the engine (UnityEngine), a host these machines lack: input and the immediate-mode
// GUI, which records every control drawn in a frame instead of rendering it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Return = 13
    }

    public enum EventType
    {
        MouseDown = 0,
        MouseUp = 1,
        KeyDown = 4,
        Repaint = 7
    }

    public enum TextAnchor
    {
        UpperLeft = 0
    }

    public static class Input
    {
        private static readonly HashSet<string> _held = new HashSet<string>();
        private static readonly Dictionary<string, float> _axes = new Dictionary<string, float>();
        private static readonly bool[] _mouseHeld = new bool[3];
        private static HashSet<string> _current = new HashSet<string>();
        private static HashSet<string> _previous = new HashSet<string>();
        private static Dictionary<string, float> _frameAxes = new Dictionary<string, float>();
        private static bool[] _mouseCurrent = new bool[3];
        private static bool[] _mousePrevious = new bool[3];

        /// <summary>
        /// The mouse on screen, y down from the top as the GUI reads it.
        /// </summary>
        public static Vector2 MouseScreen;

        public static void SetButton(string name, bool held)
        {
            if (held)
                _held.Add(name);
            else
                _held.Remove(name);
        }

        public static void SetMouseButton(int button, bool held)
        {
            _mouseHeld[button] = held;
        }

        /// <summary>
        /// The axis reads the value for the next frame only.
        /// </summary>
        public static void SetAxis(string name, float value)
        {
            _axes[name] = value;
        }

        internal static void Clear()
        {
            _held.Clear();
            _axes.Clear();
            Array.Clear(_mouseHeld, 0, 3);
            MouseScreen = Vector2.zero;
        }

        internal static void NextFrame()
        {
            _previous = _current;
            _current = new HashSet<string>(_held);
            _frameAxes = new Dictionary<string, float>(_axes);
            _axes.Clear();
            _mousePrevious = _mouseCurrent;
            _mouseCurrent = (bool[])_mouseHeld.Clone();
        }

        internal static Event FrameEvent(KeyCode key)
        {
            if (key != KeyCode.None)
                return new Event { type = EventType.KeyDown, keyCode = key };
            for (int button = 0; button < 3; button++)
            {
                if (_mouseCurrent[button] != _mousePrevious[button])
                    return new Event { type = _mouseCurrent[button] ? EventType.MouseDown : EventType.MouseUp, button = button };
            }
            return new Event { type = EventType.Repaint };
        }

        /// <summary>
        /// An unknown button name reads false here, where Unity throws an ArgumentException for a
        /// button that is not set up in the input manager.
        /// </summary>
        public static bool GetButton(string buttonName)
        {
            return _current.Contains(buttonName);
        }

        public static bool GetButtonDown(string buttonName)
        {
            return _current.Contains(buttonName) && !_previous.Contains(buttonName);
        }

        /// <summary>
        /// An axis that was never set reads 0 here, where Unity throws an ArgumentException for an
        /// axis that is not set up.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            float value;
            return _frameAxes.TryGetValue(axisName, out value) ? value : 0f;
        }

        public static bool GetMouseButton(int button)
        {
            return _mouseCurrent[button];
        }

        public static bool GetMouseButtonDown(int button)
        {
            return _mouseCurrent[button] && !_mousePrevious[button];
        }

        public static bool GetMouseButtonUp(int button)
        {
            return !_mouseCurrent[button] && _mousePrevious[button];
        }
    }

    public class Event
    {
        public static Event current = new Event { type = EventType.Repaint };

        public EventType type;
        public KeyCode keyCode;
        public int button;

        /// <summary>
        /// Relative to the current window, group or scroll view.
        /// </summary>
        public Vector2 mousePosition
        {
            get { return new Vector2(Input.MouseScreen.x - GUI.Offset.x, Input.MouseScreen.y - GUI.Offset.y); }
        }
    }

    /// <summary>
    /// One control drawn in a frame, as the screen would show it.
    /// </summary>
    public class GuiControl
    {
        public string Kind;
        public Rect Rect;
        public string Text;
        public string Tooltip;
        public bool HasImage;
        public string Name;
    }

    public class GUIContent
    {
        public string text = string.Empty;
        public Texture image;
        public string tooltip = string.Empty;

        public GUIContent()
        {
        }

        public GUIContent(string text)
        {
            this.text = text;
        }
    }

    public class GUIStyleState
    {
        public Color textColor = Color.white;
    }

    public class GUIStyle
    {
        public bool wordWrap;
        public TextAnchor alignment;
        public GUIStyleState normal = new GUIStyleState();

        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            wordWrap = other.wordWrap;
            alignment = other.alignment;
            normal = new GUIStyleState { textColor = other.normal.textColor };
        }

        public static GUIStyle none
        {
            get { return new GUIStyle(); }
        }

        /// <summary>
        /// A plain metric: 7 pixels a character, 15 a line.
        /// </summary>
        public Vector2 CalcSize(GUIContent content)
        {
            // Unity measures with the style's font and padding instead.
            string[] lines = (content.text ?? string.Empty).Split('\n');
            return new Vector2(lines.Max(l => l.TrimEnd('\r').Length) * 7f, lines.Length * 15f);
        }

        public float CalcHeight(GUIContent content, float width)
        {
            int perLine = Math.Max(1, (int)(width / 7f));
            return (content.text ?? string.Empty).Split('\n').Sum(l => Math.Max(1, (l.Length + perLine - 1) / perLine)) * 15f;
        }
    }

    public class GUISkin
    {
        public GUIStyle button = new GUIStyle();
        public GUIStyle box = new GUIStyle();
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        private static readonly Stack<Vector2> _offsets = new Stack<Vector2>();
        private static string _nextControlName;

        public static string tooltip = string.Empty;
        public static GUISkin skin = new GUISkin();

        internal static Vector2 Offset
        {
            get { return _offsets.Count > 0 ? _offsets.Peek() : Vector2.zero; }
        }

        internal static void BeginFrame()
        {
            _offsets.Clear();
            tooltip = string.Empty;
        }

        private static Rect Record(string kind, Rect rect, string text, string tip, bool hasImage)
        {
            var screen = new Rect(rect.x + Offset.x, rect.y + Offset.y, rect.width, rect.height);
            Engine.FrameControls.Add(new GuiControl { Kind = kind, Rect = screen, Text = text ?? string.Empty, Tooltip = tip ?? string.Empty, HasImage = hasImage, Name = _nextControlName });
            _nextControlName = null;
            if (screen.Contains(Input.MouseScreen) && kind != "Window")
                tooltip = tip ?? string.Empty;
            return screen;
        }

        private static bool Clicked(Rect screen)
        {
            return Event.current.type == EventType.MouseUp && screen.Contains(Input.MouseScreen);
        }

        private static void Push(float x, float y)
        {
            _offsets.Push(new Vector2(Offset.x + x, Offset.y + y));
        }

        /// <summary>
        /// Returns the rect it was given, as windows never move here; Unity returns the rect moved
        /// by any drag.
        /// </summary>
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
        {
            Record("Window", clientRect, text, null, false);
            Push(clientRect.x, clientRect.y);
            tooltip = string.Empty;
            func(id);
            _offsets.Pop();
            return clientRect;
        }

        /// <summary>
        /// Empty here; in Unity it lets the user drag the window.
        /// </summary>
        public static void DragWindow()
        {
        }

        public static void Label(Rect position, string text)
        {
            Record("Label", position, text, null, false);
        }

        /// <summary>
        /// The style is ignored here, unlike Unity, which draws with it.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style)
        {
            Record("Label", position, text, null, false);
        }

        public static void Box(Rect position, string text)
        {
            Record("Box", position, text, null, false);
        }

        public static void Box(Rect position, string text, GUIStyle style)
        {
            Record("Box", position, text, null, false);
        }

        /// <summary>
        /// Any mouse release over the rect counts as a click here; Unity also needs the press to
        /// have started on the same button.
        /// </summary>
        public static bool Button(Rect position, string text)
        {
            return Clicked(Record("Button", position, text, null, false));
        }

        public static bool Button(Rect position, GUIContent content, GUIStyle style)
        {
            content = content ?? new GUIContent();
            return Clicked(Record("Button", position, content.text, content.tooltip, content.image));
        }

        public static bool Button(Rect position, Texture image, GUIStyle style)
        {
            return Clicked(Record("Button", position, null, null, image));
        }

        public static string TextField(Rect position, string text)
        {
            Rect screen = Record("TextField", position, text, null, false);
            string typed;
            if (Engine.TakeTyped(screen, out typed))
            {
                Engine.FrameControls.Last().Text = typed;
                return typed;
            }
            return text;
        }

        public static void SetNextControlName(string name)
        {
            _nextControlName = name;
        }

        /// <summary>
        /// Empty here; Unity moves keyboard focus to the named control.
        /// </summary>
        public static void FocusControl(string name)
        {
        }

        /// <summary>
        /// The image is ignored and nothing is clipped to the group, unlike Unity.
        /// </summary>
        public static void BeginGroup(Rect position, Texture image)
        {
            Push(position.x, position.y);
        }

        public static void EndGroup()
        {
            _offsets.Pop();
        }

        /// <summary>
        /// The scroll position is held between 0 and how far the view outgrows the area.
        /// </summary>
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
        {
            // Only shifts the controls that follow; no scrollbars are drawn and nothing is clipped
            // to the area, unlike Unity.
            var scroll = new Vector2(Math.Clamp(scrollPosition.x, 0, Math.Max(0, viewRect.width - position.width)),
                Math.Clamp(scrollPosition.y, 0, Math.Max(0, viewRect.height - position.height)));
            Push(position.x - scroll.x, position.y - scroll.y);
            return scroll;
        }

        public static void EndScrollView()
        {
            _offsets.Pop();
        }
    }
}
