// Stand-in for the Android classes that the app's Android head calls (there is no Android SDK here):
// only those members, each doing what the phone would do as far as the app can see it.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public string Name { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public Views.SoftInput WindowSoftInputMode { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    public class Activity : Context
    {
        /// <summary>
        /// Empty here, so the theme is never applied, unlike Android, whose SetTheme sets the
        /// activity's theme.
        /// </summary>
        public void SetTheme(int resId)
        {
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        internal void Create() => OnCreate(null);
    }
}

namespace Android.Content
{
    public class Context
    {
        /// <summary>The intents started and not yet shown on the screen.</summary>
        internal readonly List<Intent> Started = new List<Intent>();

        /// <summary>
        /// Only records the intent for the screen to list, unlike Android, which starts the
        /// matching activity.
        /// </summary>
        public void StartActivity(Intent intent) => Started.Add(intent);
    }

    public class Intent
    {
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionDial = "android.intent.action.DIAL";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ExtraEmail = "android.intent.extra.EMAIL";

        readonly string action;
        readonly Net.Uri data;
        readonly Dictionary<string, string[]> extras = new Dictionary<string, string[]>();
        string type;

        public Intent(string action, Net.Uri data = null)
        {
            this.action = action;
            this.data = data;
        }

        public Intent SetType(string type)
        {
            this.type = type;
            return this;
        }

        public Intent PutExtra(string name, string[] value)
        {
            extras[name] = value;
            return this;
        }

        public override string ToString() => action + (data == null ? "" : " data=" + data) + (type == null ? "" : " type=" + type)
            + string.Concat(extras.Select(extra => " " + extra.Key + "=" + string.Join(",", extra.Value)));
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400 }

    public enum ScreenOrientation { Portrait = 1 }
}

namespace Android.Views
{
    public enum SoftInput { AdjustResize = 0x10 }
}

namespace Android.OS
{
    public class Bundle
    {
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        readonly int argb;

        public Color(int argb) => this.argb = argb;
    }
}

namespace Android.Net
{
    public class Uri
    {
        readonly string text;

        Uri(string text) => this.text = text;

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => text;
    }
}

namespace Android.Net.Http
{
    public class SslError
    {
    }
}
