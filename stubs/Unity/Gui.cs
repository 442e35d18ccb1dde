// Stand-in for Unity's IMGUI, screen, cursor and input. Controls are laid out top to bottom and draw
// nothing: a pass records the text it drew (GUI.Drawn), and a host clicks a control by its text
// (GUI.Click), presses a key (Input.Press), moves the mouse (Event.current.mousePosition) or turns
// the wheel (Input.mouseScrollDelta).
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum EventType { Layout = 8, Repaint = 7 }
    public enum ScaleMode { StretchToFill }
    public enum TextAnchor { UpperLeft, MiddleLeft = 3 }
    public enum CursorLockMode { None, Locked }
    public enum KeyCode { None = 0, F7 = 288 }

    public class Event
    {
        public static Event current { get; } = new();
        public EventType type = EventType.Repaint;
        public Vector2 mousePosition;
    }

    public static class Screen
    {
        /// <summary>
        /// These are settable here so a host can size the screen; Unity's Screen.width and height
        /// are read-only.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static class Cursor
    {
        /// <summary>
        /// The cursor starts locked and hidden here, whereas in Unity it starts unlocked and
        /// visible.
        /// </summary>
        public static CursorLockMode lockState { get; set; } = CursorLockMode.Locked;
        public static bool visible { get; set; }
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> Down = new();
        /// <summary>
        /// The host sets this; in Unity it is read-only and comes from the mouse wheel.
        /// </summary>
        public static Vector2 mouseScrollDelta { get; set; }
        /// <summary>The host presses a key: it is down during the next frame.</summary>
        public static void Press(KeyCode key) => Down.Add(key);
        public static bool GetKeyDown(KeyCode key) => Down.Contains(key);
        internal static void EndFrame()
        {
            Down.Clear();
            mouseScrollDelta = Vector2.zero;
        }
    }

    public class GUIContent
    {
        public string text;
        public GUIContent(string text) => this.text = text;
    }

    public class GUIStyleState
    {
        public Texture2D background;
        public Color textColor;
    }

    public class GUIStyle
    {
        public GUIStyleState normal = new(), hover = new(), active = new(), onNormal = new(), onHover = new(), onActive = new();
        public RectOffset border = new(), padding = new(), margin = new();
        public int fontSize;
        public bool richText, wordWrap;
        public float fixedWidth, fixedHeight;
        public Vector2 contentOffset;
        public TextAnchor alignment;
        public Font font;

        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            foreach (var field in typeof(GUIStyle).GetFields())
                field.SetValue(this, field.GetValue(other) is GUIStyleState s ? new GUIStyleState { background = s.background, textColor = s.textColor } : field.GetValue(other));
        }

        /// <summary>About half a font size a character, wrapped to the width where wordWrap is on.</summary>
        public float CalcHeight(GUIContent content, float width)
        {
            if (fixedHeight > 0) return fixedHeight;
            float size = fontSize > 0 ? fontSize : 13;
            int lines = content.text.Split('\n').Length;
            if (wordWrap) lines = System.Math.Max(lines, (int)System.MathF.Ceiling(GUI.Plain(content.text).Length * size * 0.5f / System.Math.Max(1f, width - padding.horizontal)));
            return lines * size * 1.25f + padding.vertical;
        }
        public void Draw(Rect position, string text, bool isHover, bool isActive, bool on, bool hasKeyboardFocus) { }
    }

    public class GUISkin
    {
        public GUIStyle box = new(), label = new(), toggle = new(), button = new();
    }

    public class GUILayoutOption { }

    public static class GUI
    {
        public static GUISkin skin { get; } = new();
        public static Color color { get; set; } = Color.white;
        /// <summary>The text drawn in the last IMGUI pass, rich-text tags removed; toggles as [x] or [ ], buttons in brackets.</summary>
        public static readonly List<string> Drawn = new();
        private static string _click;

        /// <summary>The host clicks the button or toggle whose text is this, in the next pass.</summary>
        public static void Click(string text) => _click = text;
        internal static bool Clicked(string text)
        {
            if (_click == null || Plain(text).Trim() != _click) return false;
            _click = null;
            return true;
        }
        internal static string Plain(string text) => Regex.Replace(text, "<[^>]*>", "");
        internal static void BeginPass()
        {
            Drawn.Clear();
            GUILayoutUtility.Reset();
        }
        internal static void EndPass() => _click = null;

        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode = ScaleMode.StretchToFill) { }
        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords, bool alphaBlend) { }
        public static void Label(Rect position, string text, GUIStyle style) => Drawn.Add(Plain(text));
    }

    public static class GUILayoutUtility
    {
        private static readonly Stack<(float y, float width)> Areas = new();
        private static float _y, _width;

        internal static void Reset()
        {
            Areas.Clear();
            _y = 0;
            _width = Screen.width;
        }
        internal static void BeginArea(Rect area, GUIStyle style)
        {
            Areas.Push((_y, _width));
            _y = style?.padding.top ?? 0;
            _width = area.width - (style?.padding.horizontal ?? 0);
        }
        internal static void EndArea() => (_y, _width) = Areas.Pop();
        internal static void Space(float pixels) => _y += pixels;
        /// <summary>The next rect of the current area, in the area's own coordinates.</summary>
        public static Rect GetRect(float width, float height, params GUILayoutOption[] options)
        {
            Rect r = new(0, _y, _width, height);
            _y += height;
            return r;
        }
        internal static Rect Control(string text, GUIStyle style) => GetRect(_width, style.CalcHeight(new GUIContent(text), _width));
    }

    public static class GUILayout
    {
        public static void BeginArea(Rect screenRect) => GUILayoutUtility.BeginArea(screenRect, null);
        public static void BeginArea(Rect screenRect, GUIStyle style) => GUILayoutUtility.BeginArea(screenRect, style);
        public static void EndArea() => GUILayoutUtility.EndArea();
        /// <summary>
        /// This does nothing, so controls meant to share a row still stack downwards; Unity places
        /// them side by side.
        /// </summary>
        public static void BeginHorizontal() { }
        public static void EndHorizontal() { }
        /// <summary>
        /// This returns the position it is given; Unity returns the position moved by the
        /// scrollbars or the wheel.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;
        public static void EndScrollView() { }
        public static void Space(float pixels) => GUILayoutUtility.Space(pixels);
        public static GUILayoutOption ExpandWidth(bool expand) => new();
        public static GUILayoutOption ExpandHeight(bool expand) => new();

        public static void Label(string text, GUIStyle style)
        {
            GUI.Drawn.Add(GUI.Plain(text));
            GUILayoutUtility.Control(text, style);
        }
        public static bool Toggle(bool value, string text, GUIStyle style)
        {
            GUI.Drawn.Add((value ? "[x]" : "[ ]") + GUI.Plain(text));
            GUILayoutUtility.Control(text, style);
            return GUI.Clicked(text) ? !value : value;
        }
        public static bool Button(string text, GUIStyle style)
        {
            GUI.Drawn.Add("[" + GUI.Plain(text) + "]");
            GUILayoutUtility.Control(text, style);
            return GUI.Clicked(text);
        }
    }
}
