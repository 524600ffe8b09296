// Stand-in for Mono.Android's Android.Widget: text, buttons, images, lists and toasts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Views;
using Java.Lang;

namespace Android.Widget
{
    /// <summary>
    /// Shows a text, plain or with spans.
    /// </summary>
    public class TextView : View
    {
        public TextView(Context context) : base(context)
        {
        }

        public enum BufferType
        {
            Spannable,
        }

        ICharSequence TextFormatted { get; set; } = new Java.Lang.String("");

        public string Text
        {
            get { return TextFormatted.ToString(); }
            set { TextFormatted = new Java.Lang.String(value); }
        }

        public void SetText(ICharSequence text, BufferType type)
        {
            TextFormatted = text;
        }

        internal override void Print(StringBuilder screen, string indent)
        {
            string shown = TextFormatted is SpannableStringBuilder spans ? spans.Marked() : Text;
            if (shown.Length > 0)
            {
                screen.AppendLine(indent + IdName + ": " + shown + (Enabled ? "" : " (disabled)"));
            }
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }
    }

    /// <summary>
    /// Shows one of the app's drawables.
    /// </summary>
    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        Drawable Drawable { get; set; }

        public void SetImageResource(int resId)
        {
            Drawable = Android.Support.V4.Content.ContextCompat.GetDrawable(Context, resId);
        }

        internal override void Print(StringBuilder screen, string indent)
        {
            screen.AppendLine(indent + IdName + ": " + Drawable?.Name);
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }
    }

    /// <summary>
    /// A view whose children are the rows of an adapter.
    /// </summary>
    public class AdapterView : ViewGroup
    {
        public AdapterView(Context context) : base(context)
        {
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(int position)
            {
                Position = position;
            }

            public int Position { get; }
        }

        public class ItemLongClickEventArgs : EventArgs
        {
            public ItemLongClickEventArgs(int position)
            {
                Position = position;
            }

            public int Position { get; }
        }
    }

    /// <summary>
    /// A list whose rows come from its adapter's GetView, built again when the adapter's data
    /// changes; a row is tapped or long-pressed by its position.
    /// </summary>
    public class ListView : AdapterView
    {
        BaseAdapter adapter;

        public ListView(Context context) : base(context)
        {
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;

        public BaseAdapter Adapter
        {
            get { return adapter; }
            set
            {
                adapter = value;
                adapter.Lists.Add(this);
                Refresh();
            }
        }

        /// <summary>
        /// The row at the top of the list as it is scrolled.
        /// </summary>
        public int FirstVisiblePosition { get; set; }

        public void SmoothScrollToPosition(int position)
        {
            FirstVisiblePosition = position;
        }

        internal void PerformItemClick(int position)
        {
            CheckRow(position);
            ItemClick?.Invoke(this, new ItemClickEventArgs(position));
        }

        internal void PerformItemLongClick(int position)
        {
            CheckRow(position);
            ItemLongClick?.Invoke(this, new ItemLongClickEventArgs(position));
        }

        void CheckRow(int position)
        {
            if (position < 0 || position >= Children.Count())
            {
                throw new ArgumentOutOfRangeException(nameof(position), "The list has no row " + position);
            }
        }

        internal void Refresh()
        {
            View[] rows = Children.ToArray();
            RemoveAllViews();
            for (int position = 0; position < adapter.Count; position++)
            {
                AddView(adapter.GetView(position, position < rows.Length ? rows[position] : null, this));
            }
        }

        internal override void Print(StringBuilder screen, string indent)
        {
            screen.AppendLine(indent + IdName + ": top row " + FirstVisiblePosition);
            int position = 0;
            foreach (View row in Children)
            {
                screen.AppendLine(indent + "  row " + position++ + ":");
                row.Print(screen, indent + "    ");
            }
        }
    }

    /// <summary>
    /// Gives a list its rows; NotifyDataSetChanged rebuilds the lists that show it.
    /// </summary>
    public abstract class BaseAdapter
    {
        internal List<ListView> Lists { get; } = new List<ListView>();

        public abstract int Count { get; }

        public abstract long GetItemId(int position);

        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public void NotifyDataSetChanged()
        {
            foreach (ListView list in Lists)
            {
                list.Refresh();
            }
        }
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
    }

    public enum ToastLength
    {
        Long,
    }

    /// <summary>
    /// A short message; the phone keeps the last one shown.
    /// </summary>
    public class Toast
    {
        readonly string text;

        Toast(string text)
        {
            this.text = text;
        }

        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            return new Toast(text);
        }

        public void Show()
        {
            lock (Launcher.Ui)
            {
                Launcher.LastToast = text;
            }
        }
    }
}
