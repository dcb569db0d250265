// Plain stand-in for the Unity engine (no rendering): automatic GUI layout.
// This file holds GUILayout, GUILayoutUtility (a simple flow layout giving plausible absolute rects) and GUILayoutOption.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GUILayoutOption
    {
        internal enum Type { Width, Height }
        internal readonly Type type;
        internal readonly float value;
        internal GUILayoutOption(Type type, float value) { this.type = type; this.value = value; }
    }

    public class GUILayout
    {
        public static GUILayoutOption Width(float width) { return new GUILayoutOption(GUILayoutOption.Type.Width, width); }
        public static GUILayoutOption Height(float height) { return new GUILayoutOption(GUILayoutOption.Type.Height, height); }

        public static void BeginArea(Rect screenRect) { GUILayoutUtility.BeginArea(screenRect); }
        public static void EndArea() { GUILayoutUtility.EndArea(); }

        public static void BeginHorizontal(params GUILayoutOption[] options) { GUILayoutUtility.BeginGroup(false, null, options); }
        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { GUILayoutUtility.BeginGroup(false, style, options); }
        public static void EndHorizontal() { GUILayoutUtility.EndGroup(); }
        public static void BeginVertical(params GUILayoutOption[] options) { GUILayoutUtility.BeginGroup(true, null, options); }
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { GUILayoutUtility.BeginGroup(true, style, options); }
        public static void EndVertical() { GUILayoutUtility.EndGroup(); }

        // No scrolling is simulated: the position is given back unchanged and offsets the content.
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
        {
            GUILayoutUtility.BeginScrollView(scrollPosition, options);
            return scrollPosition;
        }
        public static void EndScrollView() { GUILayoutUtility.EndScrollView(); }

        public static void Space(float pixels) { GUILayoutUtility.Space(pixels); }
        /// <summary>
        /// Does nothing here, so later controls are not pushed apart. In Unity, FlexibleSpace adds
        /// an element that expands to take up the group's leftover space.
        /// </summary>
        public static void FlexibleSpace() { }

        public static void Label(string text, params GUILayoutOption[] options) { Label(new GUIContent(text), GUI.skin.label, options); }
        public static void Label(Texture image, params GUILayoutOption[] options) { Label(new GUIContent(image), GUI.skin.label, options); }
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { Label(new GUIContent(text), style, options); }
        public static void Label(Texture image, GUIStyle style, params GUILayoutOption[] options) { Label(new GUIContent(image), style, options); }
        public static void Label(GUIContent content, GUIStyle style, params GUILayoutOption[] options)
        {
            GUIHost.Record("Label", content, style, GUILayoutUtility.ControlRect(content, style, options));
        }

        public static bool Button(string text, params GUILayoutOption[] options) { return Button(new GUIContent(text), GUI.skin.button, options); }
        public static bool Button(Texture image, params GUILayoutOption[] options) { return Button(new GUIContent(image), GUI.skin.button, options); }
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return Button(new GUIContent(text), style, options); }
        public static bool Button(GUIContent content, GUIStyle style, params GUILayoutOption[] options)
        {
            return GUIHost.IsClicked(GUIHost.Record("Button", content, style, GUILayoutUtility.ControlRect(content, style, options)));
        }

        public static bool RepeatButton(string text, GUIStyle style, params GUILayoutOption[] options) { return RepeatButton(new GUIContent(text), style, options); }
        public static bool RepeatButton(GUIContent content, GUIStyle style, params GUILayoutOption[] options)
        {
            return GUIHost.IsRepeating(GUIHost.Record("RepeatButton", content, style, GUILayoutUtility.ControlRect(content, style, options)));
        }

        public static bool Toggle(bool value, Texture image, GUIStyle style, params GUILayoutOption[] options) { return Toggle(value, new GUIContent(image), style, options); }
        public static bool Toggle(bool value, GUIContent content, GUIStyle style, params GUILayoutOption[] options)
        {
            DrawnControl c = GUIHost.Record("Toggle", content, style, GUILayoutUtility.ControlRect(content, style, options));
            return GUIHost.IsClicked(c) ? !value : value;
        }
    }

    public class GUILayoutUtility
    {
        // A layout group: vertical groups stack downwards, horizontal ones go right. X/Y are absolute.
        class Group
        {
            public bool Vertical, IsArea, IsScroll;
            public float X, Y, Cursor, Extent;
            public float FixedWidth = -1, FixedHeight = -1;
        }

        static readonly List<Group> sGroups = new List<Group>();
        static Rect sLastRect = new Rect(0, 0, 1, 1);

        public static Rect GetRect(float width, float height) { return NextRect(width, height); }
        public static Rect GetLastRect() { return sLastRect; }

        // Before each OnGUI call: a root vertical group at the top-left of the screen.
        internal static void Begin()
        {
            sGroups.Clear();
            sGroups.Add(new Group { Vertical = true, IsArea = true });
            sLastRect = new Rect(0, 0, 1, 1);
        }

        static Group Top
        {
            get
            {
                if (sGroups.Count == 0)
                    Begin();
                return sGroups[sGroups.Count - 1];
            }
        }

        internal static void BeginArea(Rect screenRect)
        {
            Rect r = GUIHost.Absolute(screenRect);
            GUIHost.PushOffset(screenRect.x, screenRect.y);
            sGroups.Add(new Group { Vertical = true, IsArea = true, X = r.x, Y = r.y, FixedWidth = r.width, FixedHeight = r.height });
        }

        internal static void EndArea()
        {
            // Groups left open inside the area are dropped without any message, and EndArea with
            // no area open does nothing. Unity reports such unbalanced Begin and End calls as GUI
            // errors.
            while (sGroups.Count > 1 && !Top.IsArea)
                sGroups.RemoveAt(sGroups.Count - 1);
            if (sGroups.Count > 1)
            {
                sGroups.RemoveAt(sGroups.Count - 1);
                GUIHost.PopOffset();
            }
        }

        internal static void BeginGroup(bool vertical, GUIStyle style, GUILayoutOption[] options)
        {
            Vector2 at = NextPosition();
            Group g = new Group { Vertical = vertical, X = at.x, Y = at.y };
            Size(style, options, out g.FixedWidth, out g.FixedHeight);
            sGroups.Add(g);
        }

        internal static void EndGroup()
        {
            Group g = Top;
            // An EndHorizontal or EndVertical that meets an open area or scroll view is ignored
            // silently here. In Unity a mismatched End call produces a GUI error.
            if (g.IsArea || g.IsScroll)
                return;
            sGroups.RemoveAt(sGroups.Count - 1);
            PlaceGroup(g);
        }

        internal static void BeginScrollView(Vector2 scrollPosition, GUILayoutOption[] options)
        {
            Vector2 at = NextPosition();
            Group g = new Group { Vertical = true, IsScroll = true, X = at.x - scrollPosition.x, Y = at.y - scrollPosition.y };
            Size(null, options, out g.FixedWidth, out g.FixedHeight);
            Vector2 offset = GUIHost.Offset;
            GUIHost.PushOffset(g.X - offset.x, g.Y - offset.y);
            sGroups.Add(g);
        }

        internal static void EndScrollView()
        {
            while (sGroups.Count > 1 && !Top.IsArea && !Top.IsScroll)
                sGroups.RemoveAt(sGroups.Count - 1);
            Group g = Top;
            if (!g.IsScroll)
                return;
            sGroups.RemoveAt(sGroups.Count - 1);
            GUIHost.PopOffset();
            PlaceGroup(g);
        }

        internal static void Space(float pixels)
        {
            Top.Cursor += pixels;
        }

        // Size: GUILayout.Width/Height options, else the style's fixed size, else the content's default size.
        internal static Rect ControlRect(GUIContent content, GUIStyle style, GUILayoutOption[] options)
        {
            float width, height;
            Size(style, options, out width, out height);
            if (width < 0 || height < 0)
            {
                // The size is estimated from character counts, not measured with the style's font
                // as Unity's GUIStyle.CalcSize does, so these rects differ from the ones Unity
                // would give.
                Vector2 size = ContentSize(content);
                if (width < 0)
                    width = size.x;
                if (height < 0)
                    height = size.y;
            }
            return NextRect(width, height);
        }

        static void Size(GUIStyle style, GUILayoutOption[] options, out float width, out float height)
        {
            width = height = -1;
            if (options != null)
                foreach (GUILayoutOption option in options)
                {
                    if (option == null)
                        continue;
                    if (option.type == GUILayoutOption.Type.Width)
                        width = option.value;
                    else
                        height = option.value;
                }
            if (width < 0 && style != null && style.fixedWidth > 0)
                width = style.fixedWidth;
            if (height < 0 && style != null && style.fixedHeight > 0)
                height = style.fixedHeight;
        }

        // Text (rich-text tags left out): 8 pixels per character of the longest line + 10, 22 per line; an image: its size; both: side by side.
        static Vector2 ContentSize(GUIContent content)
        {
            string text = content == null ? null : content.text;
            Texture image = content == null ? null : content.image;
            float textWidth = 10, textHeight = 22;
            if (!string.IsNullOrEmpty(text))
            {
                string[] lines = GUIHost.StripRichText(text).Split('\n');
                int longest = 0;
                foreach (string line in lines)
                    longest = Math.Max(longest, line.TrimEnd('\r').Length);
                textWidth = longest * 8 + 10;
                textHeight = 22 * lines.Length;
            }
            if (image == null)
                return new Vector2(textWidth, textHeight);
            if (string.IsNullOrEmpty(text))
                return new Vector2(image.width, image.height);
            return new Vector2(image.width + textWidth, Math.Max(image.height, textHeight));
        }

        static Vector2 NextPosition()
        {
            Group g = Top;
            return g.Vertical ? new Vector2(g.X, g.Y + g.Cursor) : new Vector2(g.X + g.Cursor, g.Y);
        }

        static Rect NextRect(float width, float height)
        {
            // Each rect is fixed as soon as it is asked for, with no style margins, padding or
            // spacing between controls. Unity first measures every control in a layout pass and
            // applies the styles' margins before the controls get their rects.
            Vector2 at = NextPosition();
            Group g = Top;
            g.Cursor += g.Vertical ? height : width;
            g.Extent = Math.Max(g.Extent, g.Vertical ? width : height);
            sLastRect = new Rect(at.x, at.y, width, height);
            return sLastRect;
        }

        static void PlaceGroup(Group g)
        {
            float width = g.FixedWidth >= 0 ? g.FixedWidth : (g.Vertical ? g.Extent : g.Cursor);
            float height = g.FixedHeight >= 0 ? g.FixedHeight : (g.Vertical ? g.Cursor : g.Extent);
            NextRect(width, height);
        }
    }
}
