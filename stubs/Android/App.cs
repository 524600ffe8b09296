// Stand-in for Mono.Android's Android.App: activities, dialogs, notifications, and the phone that
// launches the app and shows its screen (Launcher).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
    /// <summary>
    /// Declares an activity; the launcher starts the one marked MainLauncher.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    /// <summary>
    /// One screen of the app.
    /// </summary>
    public class Activity : Context
    {
        public Intent Intent { get; private set; }

        internal View Content { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        public void SetContentView(int layoutResID)
        {
            Content = LayoutInflater.From(this).Inflate(layoutResID, null, false);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return Content?.FindViewById<T>(id);
        }

        /// <summary>
        /// Runs the action on the UI thread: one action at a time, as on a phone.
        /// </summary>
        public void RunOnUiThread(Action action)
        {
            lock (Launcher.Ui)
            {
                action();
            }
        }

        public void StartActivity(Intent intent)
        {
            Launcher.Start(intent);
        }

        public void Finish()
        {
            Launcher.Finish(this);
        }

        internal void Create(Intent intent)
        {
            Intent = intent;
            OnCreate(null);
        }

        internal virtual void Resume()
        {
            OnResume();
        }

        internal virtual void Destroy()
        {
            OnDestroy();
        }
    }

    /// <summary>
    /// A window over the activity; the phone keeps the ones showing.
    /// </summary>
    public class Dialog
    {
        public Dialog(Context context)
        {
        }

        internal bool Cancelable { get; private set; } = true;

        public void SetCancelable(bool flag)
        {
            Cancelable = flag;
        }

        public void Show()
        {
            lock (Launcher.Ui)
            {
                Launcher.Dialogs.Remove(this);
                Launcher.Dialogs.Add(this);
            }
        }

        public void Dismiss()
        {
            lock (Launcher.Ui)
            {
                Launcher.Dialogs.Remove(this);
            }
        }

        internal virtual string Describe()
        {
            return "dialog";
        }
    }

    /// <summary>
    /// A dialog with a title, a message and buttons; a pressed button runs its handler and closes
    /// the dialog.
    /// </summary>
    public class AlertDialog : Dialog
    {
        readonly List<(string Text, EventHandler<DialogClickEventArgs> Handler, int Which)> buttons =
            new List<(string, EventHandler<DialogClickEventArgs>, int)>();

        protected AlertDialog(Context context) : base(context)
        {
        }

        public string Title { get; private set; }

        public string Message { get; private set; }

        public void SetMessage(string message)
        {
            Message = message;
        }

        /// <summary>
        /// Presses the button with this text; false if the dialog has none.
        /// </summary>
        internal bool Press(string text)
        {
            var button = buttons.FirstOrDefault(b => b.Text == text);
            if (button.Text == null)
            {
                return false;
            }

            Dismiss();
            button.Handler(this, new DialogClickEventArgs(button.Which));
            return true;
        }

        internal override string Describe()
        {
            return "dialog: " + Title + ": " + Message + string.Concat(buttons.Select(b => " [" + b.Text + "]"));
        }

        public class Builder
        {
            readonly AlertDialog dialog;

            public Builder(Context context)
            {
                dialog = new AlertDialog(context);
            }

            public Builder SetTitle(string title)
            {
                dialog.Title = title;
                return this;
            }

            public Builder SetMessage(string message)
            {
                dialog.Message = message;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.buttons.Add((text, handler, -1));
                return this;
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.buttons.Add((text, handler, -2));
                return this;
            }

            public AlertDialog Create()
            {
                return dialog;
            }
        }
    }

    public enum ProgressDialogStyle
    {
        Spinner,
    }

    /// <summary>
    /// A dialog with a spinner and a message, closed by the app.
    /// </summary>
    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context) : base(context)
        {
        }

        public bool Indeterminate { get; set; }

        internal ProgressDialogStyle Style { get; private set; }

        public void SetProgressStyle(ProgressDialogStyle style)
        {
            Style = style;
        }

        internal override string Describe()
        {
            return "progress: " + Message;
        }
    }

    /// <summary>
    /// A notification as the app built it.
    /// </summary>
    public class Notification
    {
        public string Title { get; internal set; }
        public string Text { get; internal set; }
        internal int SmallIcon { get; set; }
        internal int Priority { get; set; }
        internal long[] Vibrate { get; set; }
        internal Android.Net.Uri Sound { get; set; }
        internal int LedArgb { get; set; }
        internal PendingIntent ContentIntent { get; set; }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 134217728,
    }

    /// <summary>
    /// The activities a tapped notification starts, bottom first.
    /// </summary>
    public class PendingIntent
    {
        internal PendingIntent(Intent[] intents)
        {
            Intents = intents;
        }

        internal Intent[] Intents { get; }
    }

    public class TaskStackBuilder
    {
        readonly Context context;
        readonly List<Intent> intents = new List<Intent>();

        TaskStackBuilder(Context context)
        {
            this.context = context;
        }

        public static TaskStackBuilder Create(Context context)
        {
            return new TaskStackBuilder(context);
        }

        public TaskStackBuilder AddParentStack(Java.Lang.Class sourceActivityClass)
        {
            intents.Add(new Intent(context, sourceActivityClass.Type));
            return this;
        }

        public TaskStackBuilder AddNextIntent(Intent nextIntent)
        {
            intents.Add(nextIntent);
            return this;
        }

        public PendingIntent GetPendingIntent(int requestCode, PendingIntentFlags flags)
        {
            return new PendingIntent(intents.ToArray());
        }
    }

    /// <summary>
    /// The phone: launches the app's main activity, keeps the stack of activities, the dialogs
    /// showing, the last toast and the posted notifications, takes the user's input on the UI
    /// thread, and prints what the screen shows.
    /// </summary>
    public static class Launcher
    {
        /// <summary>
        /// Held by whatever runs on the UI thread.
        /// </summary>
        public static readonly object Ui = new object();

        static readonly List<Activity> activities = new List<Activity>();

        public static List<Dialog> Dialogs { get; } = new List<Dialog>();

        public static string LastToast { get; internal set; }

        public static Dictionary<int, Notification> Notifications { get; } = new Dictionary<int, Notification>();

        public static Activity Top
        {
            get { lock (Ui) { return activities.LastOrDefault(); } }
        }

        /// <summary>
        /// Starts the app afresh on its MainLauncher activity.
        /// </summary>
        public static Activity Launch(Assembly app)
        {
            lock (Ui)
            {
                activities.Clear();
                Dialogs.Clear();
                Notifications.Clear();
                LastToast = null;
                Type main = app.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
                return Start(new Intent(null, main));
            }
        }

        internal static Activity Start(Intent intent)
        {
            lock (Ui)
            {
                if (intent.Component.GetCustomAttribute<ActivityAttribute>() == null)
                {
                    throw new InvalidOperationException("Unable to find explicit activity class " + intent.Component + "; have you declared this activity?");
                }

                Activity activity = (Activity)Activator.CreateInstance(intent.Component);
                activities.Add(activity);
                activity.Create(intent);
                activity.Resume();
                return activity;
            }
        }

        internal static void Finish(Activity activity)
        {
            lock (Ui)
            {
                bool top = activity == Top;
                if (activities.Remove(activity))
                {
                    activity.Destroy();
                    if (top && Top != null)
                    {
                        Top.Resume();
                    }
                }
            }
        }

        /// <summary>
        /// The view of the top activity whose id has this name.
        /// </summary>
        public static View Find(string idName)
        {
            lock (Ui)
            {
                return Top?.Content?.Find(view => view.IdName == idName)
                    ?? throw new ArgumentException("No view " + idName + " on the screen");
            }
        }

        public static bool Tap(string idName)
        {
            lock (Ui)
            {
                return Find(idName).PerformClick();
            }
        }

        public static void Click(string idName, int row)
        {
            lock (Ui)
            {
                ((Android.Widget.ListView)Find(idName)).PerformItemClick(row);
            }
        }

        public static void Hold(string idName, int row)
        {
            lock (Ui)
            {
                ((Android.Widget.ListView)Find(idName)).PerformItemLongClick(row);
            }
        }

        /// <summary>
        /// Presses a button of the newest open dialog that has one with this text.
        /// </summary>
        public static bool Press(string text)
        {
            lock (Ui)
            {
                return Dialogs.OfType<AlertDialog>().Reverse().ToArray().Any(dialog => dialog.Press(text));
            }
        }

        /// <summary>
        /// The back key: closes the top activity.
        /// </summary>
        public static void Back()
        {
            lock (Ui)
            {
                Top?.Finish();
            }
        }

        /// <summary>
        /// What the screen shows: the top activity's views, the dialogs, the last toast and the
        /// notifications.
        /// </summary>
        public static string Screen()
        {
            lock (Ui)
            {
                var screen = new StringBuilder();
                screen.AppendLine(Top == null ? "(no activity: the app is closed)" : "[" + Top.GetType().Name + "]");
                Top?.Content?.Print(screen, "");
                foreach (Dialog dialog in Dialogs)
                {
                    screen.AppendLine(dialog.Describe());
                }

                if (LastToast != null)
                {
                    screen.AppendLine("toast: " + LastToast);
                }

                foreach (var posted in Notifications)
                {
                    screen.AppendLine("notification " + posted.Key + ": " + posted.Value.Title + ": " + posted.Value.Text);
                }

                return screen.ToString();
            }
        }
    }
}
