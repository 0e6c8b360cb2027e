// Stands in for Mono.Android's Android.App, Android.OS and Android.Content: the activity lifecycle the phone drives, contexts, intents, UiMode.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    public enum Result { Canceled = 0, Ok = -1 }

    public class Application : Context
    {
        public static Context Context { get; } = new Context();
    }

    // The phone runs the lifecycle through the Perform* methods, as Android's ActivityThread does.
    public class Activity : Context
    {
        public ScreenOrientation RequestedOrientation { get; set; }
        public bool IsFinishing { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
        public virtual void OnBackPressed() => Finish();
        /// <summary>
        /// Finish here only sets IsFinishing; Android also goes on to pause, stop and destroy the
        /// activity.
        /// </summary>
        public void Finish() => IsFinishing = true;

        public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);
        public void PerformStart() => OnStart();
        public void PerformResume() => OnResume();
        public void PerformPause() => OnPause();
        public void PerformStop() => OnStop();
        public void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
    }

    public enum BuildVersionCodes { Tiramisu = 33 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// This stub always reports the Tiramisu level; Android reports the device's own API
            /// level.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }
}

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string LayoutInflaterService = "layout_inflater";

        public Resources Resources { get; } = new Resources();

        /// <summary>
        /// Any name other than the layout inflater gives null in this stub; Android returns the
        /// matching system service for each known name.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name) => name == LayoutInflaterService ? new LayoutInflater(this) : null;
    }

    public class Intent : Java.Lang.Object
    {
        readonly Dictionary<string, string> extras = new Dictionary<string, string>();

        public Intent PutExtra(string name, string value)
        {
            extras[name] = value;
            return this;
        }

        public string GetStringExtra(string name) => extras.TryGetValue(name, out var value) ? value : null;
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1, FullSensor = 10 }

    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenLayout = 0x100, UiMode = 0x200, ScreenSize = 0x400, SmallestScreenSize = 0x800 }

    public enum Permission { Denied = -1, Granted = 0 }
}

namespace Android.Content.Res
{
    [Flags]
    public enum UiMode { NightUndefined = 0, TypeNormal = 1, NightNo = 0x10, NightYes = 0x20, NightMask = 0x30 }

    public class Configuration
    {
        public UiMode UiMode { get; set; }
    }

    public class Resources
    {
        static Type table;

        // The app's generated Resource class: <assembly name>.Resource, as Xamarin.Android names it.
        internal static Type Table => table ??= AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(a.GetName().Name + ".Resource")).First(t => t != null);

        // The phone's night mode setting: BRITEDEX_NIGHT=yes, no (the default) or undefined.
        public Configuration Configuration => new Configuration
        {
            UiMode = UiMode.TypeNormal | (Environment.GetEnvironmentVariable("BRITEDEX_NIGHT") switch { "yes" => UiMode.NightYes, "undefined" => UiMode.NightUndefined, _ => UiMode.NightNo })
        };

        public string GetResourceEntryName(int resid) => Table.GetNestedTypes().SelectMany(t => t.GetFields()).First(f => f.IsLiteral && (int)f.GetRawConstantValue() == resid).Name;

        internal static int GetId(string type, string name) => (int)Table.GetNestedType(type).GetField(name).GetRawConstantValue();
    }
}
