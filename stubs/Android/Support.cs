// Stand-in for the Android v4 support library (Android.Support.V4.App, .Content, .View):
// fragments, the pager that hosts them, notifications, drawables and colours.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.V4.View;
using Android.Views;
using Java.Lang;

namespace Android.Support.V4.App
{
    using View = Android.Views.View;

    /// <summary>
    /// A part of an activity's screen; attached to its activity before OnCreate, destroyed and
    /// detached when the activity is destroyed.
    /// </summary>
    public class Fragment
    {
        public FragmentActivity Activity { get; private set; }

        public Context Context
        {
            get { return Activity; }
        }

        public bool IsAdded
        {
            get { return Activity != null; }
        }

        public bool IsVisible
        {
            get { return IsAdded && View != null; }
        }

        internal View View { get; private set; }

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return null;
        }

        public virtual void OnResume()
        {
        }

        public virtual void OnDestroy()
        {
        }

        public void StartActivity(Intent intent)
        {
            Activity.StartActivity(intent);
        }

        internal void Attach(FragmentActivity activity)
        {
            Activity = activity;
        }

        internal View CreateView(ViewGroup container)
        {
            View = OnCreateView(LayoutInflater.From(Activity), container, null);
            return View;
        }
    }

    /// <summary>
    /// An activity that hosts fragments and passes its resume and destroy on to them.
    /// </summary>
    public class FragmentActivity : Activity
    {
        public FragmentActivity()
        {
            SupportFragmentManager = new FragmentManager(this);
        }

        public FragmentManager SupportFragmentManager { get; }

        internal override void Resume()
        {
            base.Resume();
            foreach (Fragment fragment in SupportFragmentManager.Fragments)
            {
                fragment.OnResume();
            }
        }

        internal override void Destroy()
        {
            foreach (Fragment fragment in SupportFragmentManager.Fragments)
            {
                fragment.OnDestroy();
                fragment.Attach(null);
            }

            base.Destroy();
        }
    }

    /// <summary>
    /// The fragments of one activity.
    /// </summary>
    public class FragmentManager
    {
        internal FragmentManager(FragmentActivity activity)
        {
            Activity = activity;
        }

        internal FragmentActivity Activity { get; }

        internal List<Fragment> Fragments { get; } = new List<Fragment>();
    }

    /// <summary>
    /// Gives a pager one fragment a page: attached, created, and its view built into the pager.
    /// </summary>
    public abstract class FragmentPagerAdapter : PagerAdapter
    {
        readonly FragmentManager manager;

        public FragmentPagerAdapter(FragmentManager fm)
        {
            manager = fm;
        }

        public abstract Fragment GetItem(int position);

        internal override View InstantiateItem(ViewGroup container, int position)
        {
            Fragment fragment = GetItem(position);
            manager.Fragments.Add(fragment);
            fragment.Attach(manager.Activity);
            fragment.OnCreate(null);
            return fragment.CreateView(container);
        }
    }

    public class NotificationCompat
    {
        /// <summary>
        /// Builds a notification.
        /// </summary>
        public class Builder
        {
            readonly Notification notification = new Notification();

            public Builder(Context context)
            {
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                notification.ContentIntent = intent;
                return this;
            }

            public Builder SetPriority(int pri)
            {
                notification.Priority = pri;
                return this;
            }

            public Builder SetVibrate(long[] pattern)
            {
                notification.Vibrate = pattern;
                return this;
            }

            public Builder SetSound(Android.Net.Uri sound)
            {
                notification.Sound = sound;
                return this;
            }

            public Builder SetLights(int argb, int onMs, int offMs)
            {
                // The blink times onMs and offMs are dropped in this stub, unlike Android, which
                // keeps them with the colour.
                notification.LedArgb = argb;
                return this;
            }

            public Builder SetContentTitle(string title)
            {
                notification.Title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                notification.Text = text;
                return this;
            }

            public Builder SetSmallIcon(int icon)
            {
                notification.SmallIcon = icon;
                return this;
            }

            public Notification Build()
            {
                return notification;
            }
        }
    }

    /// <summary>
    /// Posts notifications; one posted under an id replaces the last one with that id.
    /// </summary>
    public class NotificationManagerCompat
    {
        public static NotificationManagerCompat From(Context context)
        {
            return new NotificationManagerCompat();
        }

        public void Notify(int id, Notification notification)
        {
            lock (Launcher.Ui)
            {
                Launcher.Notifications[id] = notification;
            }
        }
    }
}

namespace Android.Support.V4.Content
{
    using System;
    using System.IO;
    using System.Xml.Linq;

    public static class ContextCompat
    {
        /// <summary>
        /// One of the app's drawables; a missing resource or image fails.
        /// </summary>
        public static Drawable GetDrawable(Context context, int id)
        {
            // Only a .png file is looked for in this stub, so an XML drawable fails here, unlike
            // Android, which also loads XML drawables.
            context.OpenResource("Drawable", id, ".png").Dispose();
            return new Drawable(context.ResourceName("Drawable", id));
        }

        /// <summary>
        /// One of the app's colours from its values/colors.xml, as 0xAARRGGBB; a missing one fails.
        /// </summary>
        public static int GetColor(Context context, int id)
        {
            string name = context.ResourceName("Color", id);
            XElement colors;
            using (Stream file = context.OpenResourceFile("values/colors.xml"))
            {
                colors = XElement.Load(file);
            }

            // Only values/colors.xml is searched in this stub, unlike Android, which finds a
            // colour in any values file.
            string hex = colors.Elements("color").Single(color => (string)color.Attribute("name") == name).Value.Trim().TrimStart('#');
            uint argb = Convert.ToUInt32(hex, 16);
            // A six-digit colour gets full alpha, e.g. #FF0000 gives 0xFFFF0000, but a three-digit
            // #F00 is read as 0x00000F00 here, unlike Android, which expands it to 0xFFFF0000.
            return (int)(hex.Length == 6 ? argb | 0xFF000000 : argb);
        }
    }
}

namespace Android.Support.V4.View
{
    using View = Android.Views.View;

    /// <summary>
    /// Pages with a tab title each; the pages are built when the adapter is set, and the titles
    /// are read again on the adapter's NotifyDataSetChanged.
    /// </summary>
    public class ViewPager : ViewGroup
    {
        PagerAdapter adapter;

        public ViewPager(Context context) : base(context)
        {
        }

        public string[] Titles { get; private set; } = new string[0];

        public PagerAdapter Adapter
        {
            get { return adapter; }
            set
            {
                adapter = value;
                adapter.Pager = this;
                // All pages are built as soon as the adapter is set, unlike Android's ViewPager,
                // which builds only the current page and its neighbours within the offscreen
                // limit, as the user swipes.
                for (int position = 0; position < adapter.Count; position++)
                {
                    AddView(adapter.InstantiateItem(this, position));
                }

                UpdateTitles();
            }
        }

        internal void UpdateTitles()
        {
            Titles = Enumerable.Range(0, adapter.Count).Select(position => adapter.GetPageTitleFormatted(position)?.ToString()).ToArray();
        }

        internal override void Print(StringBuilder screen, string indent)
        {
            screen.AppendLine(indent + "tabs: " + string.Join(" | ", Titles));
            base.Print(screen, indent);
        }
    }

    public abstract class PagerAdapter
    {
        internal ViewPager Pager { get; set; }

        public abstract int Count { get; }

        public virtual ICharSequence GetPageTitleFormatted(int position)
        {
            return null;
        }

        public void NotifyDataSetChanged()
        {
            // Only the tab titles are re-read in this stub; pages are never added or removed,
            // unlike Android, where the pager rebuilds its pages to match the adapter's new count.
            Pager?.UpdateTitles();
        }

        internal abstract View InstantiateItem(ViewGroup container, int position);
    }
}
