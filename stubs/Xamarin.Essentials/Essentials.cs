// Stand-in for Xamarin.Essentials: the device APIs the app calls, answered from this machine's settings; the device sets the network and shows what Browser/Share opened.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static void Init(object activity, object bundle)
        {
        }

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, object grantResults)
        {
        }
    }

    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

    public static class Connectivity
    {
        // Set by the device's offline/online commands.
        public static NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;
    }

    // The app imports it with `using static`; no permission is asked here.
    public static class Permissions
    {
    }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
        public double? Altitude { get; }
    }

    public static class Geolocation
    {
        // Setting BRITEDEX_LOCATION, written "latitude,longitude"; no location when unset.
        public static Task<Location> GetLastKnownLocationAsync()
        {
            var parts = Environment.GetEnvironmentVariable("BRITEDEX_LOCATION")?.Split(',');
            return Task.FromResult(parts?.Length == 2
                ? new Location(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture))
                : null);
        }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
    }

    public class FeatureNotEnabledException : InvalidOperationException
    {
    }

    public class PermissionException : UnauthorizedAccessException
    {
    }

    public class DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
    }

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo { get; set; } = new DisplayInfo(1080, 1920, 3);
    }

    public readonly struct DevicePlatform
    {
        readonly string name;

        DevicePlatform(string name)
        {
            this.name = name;
        }

        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public override string ToString() => name;
    }

    public enum BrowserLaunchMode { SystemPreferred, External }

    public enum BrowserTitleMode { Default, Show, Hide }

    public class BrowserLaunchOptions
    {
        public BrowserLaunchMode LaunchMode { get; set; }
        public BrowserTitleMode TitleMode { get; set; }
        public System.Drawing.Color PreferredToolbarColor { get; set; }
        public System.Drawing.Color PreferredControlColor { get; set; }
    }

    public static class Browser
    {
        // What the browser was asked to open, as "opens <url>", for the device to show.
        public static List<string> Opened { get; } = new List<string>();

        public static Task OpenAsync(Uri uri, BrowserLaunchOptions options)
        {
            Opened.Add("opens " + uri);
            return Task.CompletedTask;
        }
    }

    public class ShareTextRequest
    {
        public string Uri { get; set; }
        public string Title { get; set; }
        public string Subject { get; set; }
    }

    public static class Share
    {
        // What the share sheet was asked to share, for the device to show.
        public static List<string> Shared { get; } = new List<string>();

        public static Task RequestAsync(ShareTextRequest request)
        {
            Shared.Add("shares " + request.Title + " (" + request.Subject + ") " + request.Uri);
            return Task.CompletedTask;
        }
    }
}
