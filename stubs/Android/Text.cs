// Stand-in for Mono.Android's Android.Text, Android.Text.Style, Android.Graphics,
// Android.Graphics.Drawables and Java.Lang: texts with coloured spans, colours, drawables, classes.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Text.Style;
using Java.Lang;

namespace Java.Lang
{
    /// <summary>
    /// A text that a view can show.
    /// </summary>
    public interface ICharSequence
    {
        string ToString();
    }

    public class String : ICharSequence
    {
        readonly string text;

        public String(string text)
        {
            this.text = text;
        }

        public override string ToString()
        {
            return text;
        }
    }

    /// <summary>
    /// A class, as intents and task stacks name activities.
    /// </summary>
    public class Class
    {
        Class(Type type)
        {
            Type = type;
        }

        internal Type Type { get; }

        public static Class FromType(Type type)
        {
            return new Class(type);
        }
    }
}

namespace Android.Text
{
    [Flags]
    public enum SpanTypes
    {
        InclusiveExclusive = 17,
    }

    /// <summary>
    /// A text with spans, such as a colour over some of its characters.
    /// </summary>
    public class SpannableStringBuilder : ICharSequence
    {
        readonly string text;
        readonly List<(object What, int Start, int End)> spans = new List<(object, int, int)>();

        public SpannableStringBuilder(string text)
        {
            this.text = text;
        }

        public void SetSpan(object what, int start, int end, SpanTypes flags)
        {
            spans.Add((what, start, end));
        }

        /// <summary>
        /// The text with each coloured span marked, e.g. "System Voltage:[#FFFF0000 Various]".
        /// </summary>
        internal string Marked()
        {
            string marked = text;
            foreach (var span in spans.Where(s => s.What is ForegroundColorSpan).OrderByDescending(s => s.Start))
            {
                marked = marked.Insert(span.End, "]").Insert(span.Start, "[" + ((ForegroundColorSpan)span.What).ForegroundColor);
            }

            return marked;
        }

        public override string ToString()
        {
            return text;
        }
    }
}

namespace Android.Text.Style
{
    public class ForegroundColorSpan
    {
        public ForegroundColorSpan(Android.Graphics.Color color)
        {
            ForegroundColor = color;
        }

        internal Android.Graphics.Color ForegroundColor { get; }
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        readonly uint argb;

        internal Color(uint argb)
        {
            this.argb = argb;
        }

        public static Color Red
        {
            get { return new Color(0xFFFF0000); }
        }

        public override string ToString()
        {
            return "#" + argb.ToString("X8");
        }
    }
}

namespace Android.Graphics.Drawables
{
    /// <summary>
    /// One of the app's drawables, by its resource name.
    /// </summary>
    public class Drawable
    {
        internal Drawable(string name)
        {
            Name = name;
        }

        internal string Name { get; }
    }
}
