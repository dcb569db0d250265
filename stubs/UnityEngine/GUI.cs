// Plain stand-in for the Unity engine (no rendering): the immediate-mode GUI.
// This file holds GUI, GUIContent, GUIStyle, GUISkin, Event, EventType, DrawnControl and GUIHost, which runs
// the OnGUI passes of a frame (Layout, input, Repaint) and records what the Repaint pass would draw as the screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum EventType
    {
        /// <summary>
        /// Only four of Unity's event types, with Unity's numbers for them; there is no MouseDown,
        /// KeyDown or other input type, so input reaches OnGUI only as a MouseUp pass.
        /// </summary>
        MouseUp = 1, Repaint = 7, Layout = 8, Ignore = 11
    }

    public class Event
    {
        public static Event current { get; set; } = new Event();
        /// <summary>
        /// Only the type is kept here, unlike Unity's Event, which also carries mousePosition,
        /// button, keyCode and more.
        /// </summary>
        public EventType type { get; set; } = EventType.Ignore;
    }

    public class GUIContent
    {
        public string text = "";
        public Texture image;
        public string tooltip = "";

        public GUIContent(string text) { this.text = text; }
        public GUIContent(Texture image) { this.image = image; }
        public GUIContent(string text, Texture image) { this.text = text; this.image = image; }
        public GUIContent(Texture image, string tooltip) { this.image = image; this.tooltip = tooltip; }
    }

    public class GUIStyle
    {
        static GUIStyle sNone;
        public static GUIStyle none { get { return sNone ?? (sNone = new GUIStyle()); } }

        public string name = "";
        public float fixedWidth;
        public float fixedHeight;
    }

    public class GUISkin
    {
        public GUIStyle box { get; } = new GUIStyle { name = "box" };
        public GUIStyle label { get; } = new GUIStyle { name = "label" };
        public GUIStyle textField { get; } = new GUIStyle { name = "textfield" };
        public GUIStyle textArea { get; } = new GUIStyle { name = "textarea" };
        public GUIStyle button { get; } = new GUIStyle { name = "button" };
        public GUIStyle toggle { get; } = new GUIStyle { name = "toggle" };
        public GUIStyle window { get; } = new GUIStyle { name = "window" };
        public GUIStyle scrollView { get; } = new GUIStyle { name = "scrollview" };
        public GUIStyle[] customStyles = new GUIStyle[0];
        public string name = "";

        // Unity's lookup: case-insensitive, custom styles override the built-in ones, the last one of a name wins.
        public GUIStyle FindStyle(string styleName)
        {
            if (styleName == null)
                return null;
            if (customStyles != null)
                for (int i = customStyles.Length - 1; i >= 0; i--)
                    if (customStyles[i] != null && string.Equals(customStyles[i].name, styleName, StringComparison.OrdinalIgnoreCase))
                        return customStyles[i];
            // Only these eight built-in styles are searched; Unity's skin also has others, such as
            // horizontalSlider and verticalScrollbar, which this lookup never finds.
            foreach (GUIStyle style in new[] { box, label, textField, textArea, button, toggle, window, scrollView })
                if (style != null && string.Equals(style.name, styleName, StringComparison.OrdinalIgnoreCase))
                    return style;
            return null;
        }

        public GUIStyle GetStyle(string styleName)
        {
            GUIStyle style = FindStyle(styleName);
            if (style != null)
                return style;
            Debug.LogError("Unable to find style '" + styleName + "' in skin '" + name + "' " + Event.current.type);
            return GUIStyle.none;
        }
    }

    public class DrawnControl
    {
        public string Kind, Text, Image, Style, Tooltip;
        public Rect? Rect;
        public bool Disabled;
        internal MonoBehaviour Owner;   // behaviour whose OnGUI made the control
        internal int Index;             // index of the control within that OnGUI call

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(Kind);
            if (!string.IsNullOrEmpty(Text))
                sb.Append(" text=\"").Append(OneLine(Text)).Append('"');
            if (!string.IsNullOrEmpty(Image))
                sb.Append(" image=").Append(Image);
            if (!string.IsNullOrEmpty(Style))
                sb.Append(" style=").Append(Style);
            if (!string.IsNullOrEmpty(Tooltip))
                sb.Append(" tooltip=\"").Append(OneLine(Tooltip)).Append('"');
            if (Rect.HasValue)
            {
                UnityEngine.Rect r = Rect.Value;
                sb.Append(" rect=(").Append(Num(r.x)).Append(',').Append(Num(r.y)).Append(',')
                  .Append(Num(r.width)).Append(',').Append(Num(r.height)).Append(')');
            }
            if (Disabled)
                sb.Append(" disabled");
            return sb.ToString();
        }

        static string OneLine(string s) { return s.Replace("\r", "").Replace("\n", "\\n"); }
        static string Num(float f) { return f.ToString("0.##", CultureInfo.InvariantCulture); }
    }

    public class GUI
    {
        static GUISkin sSkin;
        static string sTooltip = "";

        public static int depth { get; set; }
        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        public static string tooltip { get { return sTooltip; } set { sTooltip = value ?? ""; } }
        public static GUISkin skin { get { return sSkin ?? GUIHost.DefaultSkin; } set { sSkin = value ?? GUIHost.DefaultSkin; } }

        /// <summary>
        /// Only shifts later rects by the group's origin; unlike Unity, nothing is clipped to the
        /// group's rect, so controls outside it are still recorded and can still be clicked.
        /// </summary>
        public static void BeginGroup(Rect position) { GUIHost.PushOffset(position.x, position.y); }
        public static void EndGroup() { GUIHost.PopOffset(); }

        public static void DrawTexture(Rect position, Texture image)
        {
            GUIHost.Record("DrawTexture", new GUIContent(image), null, GUIHost.Absolute(position));
        }

        public static void Label(Rect position, GUIContent content) { Label(position, content, skin.label); }
        public static void Label(Rect position, string text, GUIStyle style) { Label(position, new GUIContent(text), style); }
        public static void Label(Rect position, Texture image, GUIStyle style) { Label(position, new GUIContent(image), style); }
        public static void Label(Rect position, GUIContent content, GUIStyle style)
        {
            GUIHost.Record("Label", content, style, GUIHost.Absolute(position));
        }

        public static bool Button(Rect position, string text, GUIStyle style) { return Button(position, new GUIContent(text), style); }
        public static bool Button(Rect position, Texture image, GUIStyle style) { return Button(position, new GUIContent(image), style); }
        public static bool Button(Rect position, GUIContent content, GUIStyle style)
        {
            DrawnControl c = GUIHost.Record("Button", content, style, GUIHost.Absolute(position));
            // Unlike Unity, where only a real mouse press and release inside the rect makes Button
            // return true, a control picked by GUIHost.RequestClick also returns true here, during
            // the MouseUp pass only.
            return GUIHost.IsClicked(c) || GUIHost.IsReleasedInside(c);
        }
    }

    internal static class GUIHost
    {
        enum Pass { None, Layout, Input, Repaint }

        class Target
        {
            public MonoBehaviour Owner;
            public int Index;        // index on the screen the request was made on (or last frame's, when held)
            public int Resolved;     // index in this frame's call sequence, -1 when gone
            public string What, Kind;
            public bool Held;        // a RepeatButton kept pressed by mouse button 0
        }

        static readonly Regex sRichText = new Regex("</?(b|i|color|size|material|quad)(=[^>]*)?>", RegexOptions.IgnoreCase);
        static List<DrawnControl> sScreen = new List<DrawnControl>();
        static List<DrawnControl> sDrawing = new List<DrawnControl>();
        static readonly List<DrawnControl> sCallControls = new List<DrawnControl>();
        static readonly List<Target> sPending = new List<Target>();
        static readonly List<Target> sTargets = new List<Target>();
        static readonly List<Target> sHeld = new List<Target>();
        static readonly List<Vector2> sOffsets = new List<Vector2>();
        static Pass sPass;
        static MonoBehaviour sOwner;
        static int sIndex;
        static bool sMouseUp, sHasDown;
        static Vector2 sDownPosition;
        static GUISkin sDefaultSkin;

        internal static GUISkin DefaultSkin { get { return sDefaultSkin ?? (sDefaultSkin = new GUISkin { name = "Default" }); } }
        internal static Vector2 Mouse { get; private set; }
        internal static Vector2 Offset { get { return sOffsets.Count == 0 ? new Vector2(0, 0) : sOffsets[sOffsets.Count - 1]; } }

        internal static IReadOnlyList<DrawnControl> Screen { get { return sScreen; } }

        internal static void Reset()
        {
            sScreen = new List<DrawnControl>();
            sDrawing = new List<DrawnControl>();
            sCallControls.Clear();
            sPending.Clear();
            sTargets.Clear();
            sHeld.Clear();
            sOffsets.Clear();
            sPass = Pass.None;
            sOwner = null;
            sIndex = 0;
            sMouseUp = sHasDown = false;
            sDefaultSkin = null;
            Mouse = new Vector2(0, 0);
            Event.current = new Event();
            ResetGUIState();
            GUI.depth = 0;
        }

        internal static bool RequestClick(string what)
        {
            string w = what == null ? "" : what.Trim();
            if (w.Length == 0)
                return false;
            for (int i = sScreen.Count - 1; i >= 0; i--)
            {
                DrawnControl c = sScreen[i];
                if (c.Disabled || c.Owner == null || !IsClickable(c.Kind) || !Matches(c, w))
                    continue;
                sPending.Add(new Target { Owner = c.Owner, Index = c.Index, Resolved = -1, What = w, Kind = c.Kind });
                if (c.Rect.HasValue)
                {
                    Rect r = c.Rect.Value;
                    Input.SetMousePositionInternal(new Vector3(r.x + r.width / 2, UnityEngine.Screen.height - (r.y + r.height / 2), 0));
                }
                return true;
            }
            return false;
        }

        internal static void RunFrame(List<MonoBehaviour> behaviours)
        {
            Vector3 mouse = Input.mousePosition;
            Mouse = new Vector2(mouse.x, UnityEngine.Screen.height - mouse.y);
            if (Input.GetMouseButtonDown(0))
            {
                sHasDown = true;
                sDownPosition = Mouse;
            }
            sMouseUp = Input.GetMouseButtonUp(0);

            sTargets.Clear();
            sTargets.AddRange(sPending);
            sPending.Clear();
            bool clickPending = sTargets.Count > 0;
            if (Input.GetMouseButton(0))
                sTargets.AddRange(sHeld);
            sHeld.Clear();

            int count = behaviours.Count;
            int[] depths = new int[count];
            sPass = Pass.Layout;
            Event.current.type = EventType.Layout;
            for (int i = 0; i < count; i++)
            {
                sCallControls.Clear();
                depths[i] = Call(behaviours[i]);
                Resolve(behaviours[i]);
            }

            // Back to front: highest depth first, creation order among equal depths.
            List<int> order = new List<int>();
            for (int i = 0; i < count; i++)
                order.Add(i);
            order.Sort((a, b) => depths[a] != depths[b] ? depths[b].CompareTo(depths[a]) : a.CompareTo(b));

            if (clickPending || sMouseUp)
            {
                sPass = Pass.Input;
                Event.current.type = EventType.MouseUp;
                for (int i = count - 1; i >= 0; i--)
                    Call(behaviours[order[i]]);
            }

            sPass = Pass.Repaint;
            Event.current.type = EventType.Repaint;
            sDrawing = new List<DrawnControl>();
            foreach (int i in order)
                Call(behaviours[i]);
            sScreen = sDrawing;

            foreach (Target t in sTargets)
                if (t.Kind == "RepeatButton" && t.Resolved >= 0)
                    sHeld.Add(new Target { Owner = t.Owner, Index = t.Resolved, Resolved = -1, What = t.What, Kind = t.Kind, Held = true });
            sTargets.Clear();
            if (sMouseUp)
                sHasDown = false;
            sPass = Pass.None;
            sOwner = null;
            Event.current.type = EventType.Ignore;
            ResetGUIState();
        }

        static int Call(MonoBehaviour behaviour)
        {
            ResetGUIState();
            GUI.depth = 0;
            sOwner = behaviour;
            sIndex = 0;
            sOffsets.Clear();
            GUILayoutUtility.Begin();
            try
            {
                behaviour.InvokeOnGUI();
            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString());
            }
            return GUI.depth;
        }

        static void ResetGUIState()
        {
            GUI.skin = null;
            GUI.color = Color.white;
            GUI.backgroundColor = Color.white;
            GUI.enabled = true;
            GUI.tooltip = "";
        }

        // After a behaviour's Layout call: find which control of this frame each target of the behaviour means,
        // the same index when it still matches, else the matching control of the same kind closest to it.
        static void Resolve(MonoBehaviour behaviour)
        {
            foreach (Target t in sTargets)
            {
                if (t.Owner != behaviour)
                    continue;
                t.Resolved = -1;
                foreach (DrawnControl c in sCallControls)
                    if (c.Kind == t.Kind && Matches(c, t.What)
                        && (t.Resolved < 0 || Math.Abs(c.Index - t.Index) < Math.Abs(t.Resolved - t.Index)))
                        t.Resolved = c.Index;
            }
        }

        internal static void PushOffset(float x, float y)
        {
            Vector2 o = Offset;
            sOffsets.Add(new Vector2(o.x + x, o.y + y));
        }

        internal static void PopOffset()
        {
            if (sOffsets.Count > 0)
                sOffsets.RemoveAt(sOffsets.Count - 1);
        }

        internal static Rect Absolute(Rect r)
        {
            Vector2 o = Offset;
            return new Rect(r.x + o.x, r.y + o.y, r.width, r.height);
        }

        internal static DrawnControl Record(string kind, GUIContent content, GUIStyle style, Rect rect)
        {
            Texture image = content == null ? null : content.image;
            DrawnControl c = new DrawnControl
            {
                Kind = kind,
                Text = content == null || string.IsNullOrEmpty(content.text) ? null : content.text,
                Image = image == null ? null : image.name,
                Style = style == null || string.IsNullOrEmpty(style.name) ? null : style.name,
                Tooltip = content == null || string.IsNullOrEmpty(content.tooltip) ? null : content.tooltip,
                Rect = rect,
                Disabled = !GUI.enabled,
                Owner = sOwner,
                Index = sIndex++
            };
            if (c.Tooltip != null && Contains(rect, Mouse))
                GUI.tooltip = c.Tooltip;
            if (sPass == Pass.Layout)
                sCallControls.Add(c);
            else if (sPass == Pass.Repaint)
                sDrawing.Add(c);
            return c;
        }

        // A Button or Toggle picked by a click request: true in the input pass only.
        internal static bool IsClicked(DrawnControl c)
        {
            return sPass == Pass.Input && IsTarget(c, false);
        }

        // A RepeatButton picked by a click request, or held since: true in every pass.
        internal static bool IsRepeating(DrawnControl c)
        {
            return sPass != Pass.None && IsTarget(c, true);
        }

        // An explicit-rect control: mouse button 0 went up this frame inside the rect, and went down inside it.
        internal static bool IsReleasedInside(DrawnControl c)
        {
            return sPass == Pass.Input && !c.Disabled && sMouseUp && sHasDown && c.Rect.HasValue
                && Contains(c.Rect.Value, Mouse) && Contains(c.Rect.Value, sDownPosition);
        }

        static bool IsTarget(DrawnControl c, bool held)
        {
            if (c.Disabled || c.Owner == null)
                return false;
            foreach (Target t in sTargets)
                if (t.Owner == c.Owner && (held || !t.Held) && t.Kind == c.Kind
                    && (sPass == Pass.Layout ? t.Index : t.Resolved) == c.Index && Matches(c, t.What))
                    return true;
            return false;
        }

        static bool IsClickable(string kind)
        {
            return kind == "Button" || kind == "Toggle" || kind == "RepeatButton";
        }

        // Text (also without rich-text tags), image name or style name equals `what`, after trimming.
        static bool Matches(DrawnControl c, string what)
        {
            if (c.Text != null && (c.Text.Trim() == what || StripRichText(c.Text).Trim() == what))
                return true;
            return (c.Image != null && c.Image.Trim() == what) || (c.Style != null && c.Style.Trim() == what);
        }

        internal static string StripRichText(string text) { return sRichText.Replace(text, ""); }

        internal static bool Contains(Rect r, Vector2 p)
        {
            return p.x >= r.x && p.x < r.x + r.width && p.y >= r.y && p.y < r.y + r.height;
        }
    }
}
