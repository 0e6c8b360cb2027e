/*
 * Reports whether Android is in light or dark mode by reading the night bits of the app context's
 * UI mode. The async method wraps the synchronous result in an already completed task.
 */
using System;
using BriteDex.Classes;
using System.Threading.Tasks;
using Android.App;
using Android.Content.Res;
using Plugin.CurrentActivity;

namespace BriteDex.Droid.Renderers
{
    public class Environment_Android : IEnvironment
    {
        public Task<Theme> GetOperatingSystemThemeAsync()
        {
            return Task.FromResult(GetOperatingSystemTheme());
        }

        public Theme GetOperatingSystemTheme()
        {
            // SDK versions below 8 predate the night-mode flags, so they are treated as light.
            if ((int)global::Android.OS.Build.VERSION.SdkInt < 8)
            {
                return Theme.Light;
            }

            Android.Content.Res.UiMode currentMode = CrossCurrentActivity.Current.AppContext.Resources.Configuration.UiMode & UiMode.NightMask;

            switch (currentMode)
            {
                case UiMode.NightNo:
                    return Theme.Light;

                case UiMode.NightYes:
                    return Theme.Dark;

                default:
                    // An undefined night mode reaches this branch and throws, so callers must be
                    // ready for NotSupportedException.
                    throw new NotSupportedException(string.Format("UiMode {0} not supported", currentMode));
            }
        }
    }
}
