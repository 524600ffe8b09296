// Stand-in for Mono.Android's Android.Views: views, their tree, and the inflater that builds it
// from the app's layout XML.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Android.Content;
using Android.Widget;

namespace Android.Views
{
    /// <summary>
    /// One view of the screen.
    /// </summary>
    public class View
    {
        public View(Context context)
        {
            Context = context;
        }

        internal Context Context { get; }

        internal int Id { get; set; }

        /// <summary>
        /// The name of the view's id in its layout, as the screen shows it.
        /// </summary>
        internal string IdName { get; set; }

        public bool Enabled { get; set; } = true;

        public event EventHandler Click;

        /// <summary>
        /// A tap: raises Click while the view is enabled.
        /// </summary>
        internal bool PerformClick()
        {
            if (!Enabled)
            {
                return false;
            }

            Click?.Invoke(this, EventArgs.Empty);
            return true;
        }

        public T FindViewById<T>(int id) where T : View
        {
            return Find(view => view.Id == id) as T;
        }

        /// <summary>
        /// The first view of this tree, depth first, that matches.
        /// </summary>
        internal View Find(Func<View, bool> match)
        {
            return match(this) ? this : Children.Select(child => child.Find(match)).FirstOrDefault(found => found != null);
        }

        internal virtual IEnumerable<View> Children
        {
            get { return Enumerable.Empty<View>(); }
        }

        /// <summary>
        /// Writes what this view shows, a line for each view that shows something.
        /// </summary>
        internal virtual void Print(StringBuilder screen, string indent)
        {
            foreach (View child in Children)
            {
                child.Print(screen, indent);
            }
        }
    }

    /// <summary>
    /// A view that holds others.
    /// </summary>
    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        internal override IEnumerable<View> Children
        {
            get { return children; }
        }

        internal void AddView(View child)
        {
            children.Add(child);
        }

        internal void RemoveAllViews()
        {
            children.Clear();
        }
    }

    /// <summary>
    /// Builds a view tree from one of the app's layouts, resolving the layout and each android:id
    /// through the app's Resource class; an unknown view class, layout or id fails the inflation.
    /// </summary>
    public class LayoutInflater
    {
        static readonly XNamespace Android = "http://schemas.android.com/apk/res/android";
        readonly Context context;

        LayoutInflater(Context context)
        {
            this.context = context;
        }

        public static LayoutInflater From(Context context)
        {
            return new LayoutInflater(context);
        }

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            XElement layout;
            using (Stream file = context.OpenResource("Layout", resource, ".xml"))
            {
                layout = XElement.Load(file);
            }

            View view = Build(layout);
            if (attachToRoot && root != null)
            {
                root.AddView(view);
                return root;
            }

            return view;
        }

        View Build(XElement element)
        {
            string name = element.Name.LocalName.Split('.').Last();
            Type type = typeof(View).Assembly.GetTypes().FirstOrDefault(t => t.Name == name && typeof(View).IsAssignableFrom(t))
                ?? throw new InvalidOperationException("Error inflating class " + element.Name.LocalName);
            View view = (View)Activator.CreateInstance(type, context);

            string id = (string)element.Attribute(Android + "id");
            if (id != null)
            {
                view.IdName = id.Substring(id.IndexOf('/') + 1);
                view.Id = context.ResourceId("Id", view.IdName);
            }

            if (view is TextView textView && element.Attribute(Android + "text") is XAttribute text)
            {
                textView.Text = text.Value;
            }

            foreach (XElement child in element.Elements())
            {
                ((ViewGroup)view).AddView(Build(child));
            }

            return view;
        }
    }
}
