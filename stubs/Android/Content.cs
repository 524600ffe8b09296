// Stand-in for Mono.Android's Android.Content, Android.Content.PM, Android.OS, Android.Net and
// Android.Media: contexts with the app's resources, intents, bundles and the default sound.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Android.Content
{
    /// <summary>
    /// The app's environment. Resources are found as on a phone: ids through the app's Resource
    /// class, files among the app's Resources folder, which its assembly carries.
    /// </summary>
    public abstract class Context
    {
        Type ResourceClass(string kind)
        {
            return GetType().Assembly.GetTypes().First(t => t.Name == "Resource" && !t.IsNested).GetNestedType(kind);
        }

        internal int ResourceId(string kind, string name)
        {
            FieldInfo field = ResourceClass(kind)?.GetField(name)
                ?? throw new InvalidOperationException("No resource found: " + kind + "." + name);
            return (int)field.GetValue(null);
        }

        internal string ResourceName(string kind, int id)
        {
            FieldInfo field = ResourceClass(kind)?.GetFields().FirstOrDefault(f => (int)f.GetValue(null) == id)
                ?? throw new InvalidOperationException("Resource ID #0x" + id.ToString("x") + " not found");
            return field.Name;
        }

        /// <summary>
        /// Opens the file of a layout or drawable, e.g. layout/settings.xml.
        /// </summary>
        internal Stream OpenResource(string kind, int id, string extension)
        {
            return OpenResourceFile(kind.ToLowerInvariant() + "/" + ResourceName(kind, id) + extension);
        }

        /// <summary>
        /// Opens a file of the app's Resources folder by its path, e.g. values/colors.xml.
        /// </summary>
        internal Stream OpenResourceFile(string path)
        {
            return GetType().Assembly.GetManifestResourceStream(path)
                ?? throw new FileNotFoundException("Resource file not found: " + path);
        }
    }

    /// <summary>
    /// Names the activity to start, with its extras.
    /// </summary>
    public class Intent
    {
        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        internal Type Component { get; }

        internal Android.OS.Bundle Extras { get; } = new Android.OS.Bundle();

        public Intent PutExtra(string name, int value)
        {
            Extras.PutInt(name, value);
            return this;
        }

        public int GetIntExtra(string name, int defaultValue)
        {
            return Extras.GetInt(name, defaultValue);
        }
    }

    /// <summary>
    /// Tells a dialog's button handler which button was pressed.
    /// </summary>
    public class DialogClickEventArgs : EventArgs
    {
        internal DialogClickEventArgs(int which)
        {
            Which = which;
        }

        internal int Which { get; }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Portrait = 1,
    }
}

namespace Android.OS
{
    /// <summary>
    /// Values passed along with an intent.
    /// </summary>
    public class Bundle
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        internal void PutInt(string key, int value)
        {
            values[key] = value;
        }

        internal int GetInt(string key, int defaultValue)
        {
            return values.TryGetValue(key, out object value) ? (int)value : defaultValue;
        }
    }
}

namespace Android.Net
{
    /// <summary>
    /// Names a content item, such as a sound.
    /// </summary>
    public class Uri
    {
        readonly string text;

        Uri(string text)
        {
            this.text = text;
        }

        internal static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        public override string ToString()
        {
            return text;
        }
    }
}

namespace Android.Media
{
    public enum RingtoneType
    {
        Notification = 2,
    }

    public static class RingtoneManager
    {
        /// <summary>
        /// The phone's default sound of this kind, e.g. content://settings/system/notification_sound.
        /// </summary>
        public static Android.Net.Uri GetDefaultUri(RingtoneType type)
        {
            return Android.Net.Uri.Parse("content://settings/system/" + type.ToString().ToLowerInvariant() + "_sound");
        }
    }
}
