// Stand-in for the Unity engine (UnityEngine): IMGUI (GUILayout, GUILayoutUtility, Event) driven by the
// events the host queues (UnityStandIn.QueueGUIEvent). Nothing is drawn; layout is the plain rule told in
// UnityStandIn.cs, and a control takes a MouseDown inside its rect (Button returns true at once).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum EventType { MouseDown = 0, Repaint = 7, Used = 12 }

    public enum KeyCode { Escape = 27 }

    public class Event
    {
        public EventType type;
        public Vector2 mousePosition;
        public int clickCount;
        public static Event current { get; internal set; }
        public void Use() => type = EventType.Used;
    }

    public class GUIContent
    {
        public GUIContent(string text) { }
    }

    public class GUIStyle
    {
        /// <summary>
        /// The style name is ignored and a new empty style comes back, unlike Unity, which looks
        /// the name up in the current skin.
        /// </summary>
        public static implicit operator GUIStyle(string name) => new GUIStyle();
        public void Draw(Rect position, GUIContent content, bool isHover, bool isActive, bool on, bool hasKeyboardFocus) { }
        public void Draw(Rect position, string text, bool isHover, bool isActive, bool on, bool hasKeyboardFocus) { }
    }

    public sealed class GUILayoutOption
    {
        internal readonly bool height;
        internal readonly float value;
        internal GUILayoutOption(bool height, float value) { this.height = height; this.value = value; }
    }

    public static class GUILayoutUtility
    {
        class Group { public bool horizontal; public float x0, x, y, width, extent; }
        static readonly Stack<Group> groups = new();
        internal static void Begin() { groups.Clear(); Push(false, 0, 0, Screen.width); }
        internal static void Push(bool horizontal, float x, float y, float width) =>
            groups.Push(new Group { horizontal = horizontal, x0 = x, x = x, y = y, width = width });

        internal static void Horizontal() { var g = groups.Peek(); Push(true, g.x, g.y, 0); }
        internal static Rect Next(GUILayoutOption[] options, float defHeight = 20)
        {
            var g = groups.Peek();
            float w = options.LastOrDefault(o => !o.height)?.value ?? (g.horizontal ? 100 : g.width);
            float h = options.LastOrDefault(o => o.height)?.value ?? defHeight;
            var r = new Rect(g.x, g.y, w, h);
            Advance(g, w, h);
            return r;
        }
        static void Advance(Group g, float w, float h)
        {
            if (g.horizontal) { g.x += w; g.extent = Mathf.Max(g.extent, h); }
            else g.y += h;
        }
        internal static void Pop(bool advance)
        {
            var c = groups.Pop();
            if (advance) Advance(groups.Peek(), c.x - c.x0, c.extent);
        }
        internal static float Rest => Screen.height - groups.Peek().y;
        internal static bool Hit(Rect r)
        {
            var e = Event.current;
            if (e == null || e.type != EventType.MouseDown || !r.Contains(e.mousePosition)) return false;
            e.Use();
            return true;
        }

        public static Rect GetRect(GUIContent content, GUIStyle style, params GUILayoutOption[] options) => Next(options);
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width) => new GUILayoutOption(false, width);
        public static GUILayoutOption Height(float height) => new GUILayoutOption(true, height);
        /// <summary>
        /// This returns true on a MouseDown inside its rect, unlike Unity's button, which fires
        /// when the mouse is released over it.
        /// </summary>
        public static bool Button(string text, params GUILayoutOption[] options) => GUILayoutUtility.Hit(GUILayoutUtility.Next(options));
        public static void Label(string text, params GUILayoutOption[] options) => GUILayoutUtility.Next(options);
        public static void BeginHorizontal() => GUILayoutUtility.Horizontal();
        public static void EndHorizontal() => GUILayoutUtility.Pop(true);
        public static void BeginArea(Rect screenRect) => GUILayoutUtility.Push(false, screenRect.x, screenRect.y, screenRect.width);
        public static void EndArea() => GUILayoutUtility.Pop(false);
        /// <summary>
        /// The position comes back unchanged, with no scrollbars, wheel or clipping, unlike Unity,
        /// which returns the position as the user scrolled it.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
        {
            var r = GUILayoutUtility.Next(options, GUILayoutUtility.Rest);
            GUILayoutUtility.Push(false, r.x - scrollPosition.x, r.y - scrollPosition.y, r.width);
            return scrollPosition;
        }
        public static void EndScrollView() => GUILayoutUtility.Pop(false);
    }
}
