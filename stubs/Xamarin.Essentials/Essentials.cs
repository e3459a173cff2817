// Stand-in for the Xamarin.Essentials package, whose netstandard assembly only throws: it takes
// that dll's place at run time, so every member the app calls keeps the package's exact
// signature. The device is this machine posing as an Android phone with a fixed portrait screen;
// the browser, launcher and maps app print and record what they would open.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Local = 2,
        ConstrainedInternet = 3,
        Internet = 4,
    }

    public static class Connectivity
    {
        static volatile NetworkAccess access = NetworkAccess.Internet;

        public static NetworkAccess NetworkAccess => access;

        /// <summary>Sets what NetworkAccess reports from now on (Internet at start).</summary>
        public static void SetNetworkAccess(NetworkAccess networkAccess) => access = networkAccess;
    }

    public readonly struct DevicePlatform
    {
        readonly string name;

        DevicePlatform(string name) => this.name = name;

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public override string ToString() => name ?? string.Empty;
    }

    public static class DeviceInfo
    {
        public static string Manufacturer => RuntimeInformation.OSDescription;
        public static string Model => Environment.MachineName;
        public static DevicePlatform Platform => DevicePlatform.Android;
        public static string VersionString => Environment.OSVersion.VersionString;
    }

    public enum DisplayOrientation
    {
        Unknown = 0,
        Portrait = 1,
        Landscape = 2,
    }

    public readonly struct DisplayInfo
    {
        internal DisplayInfo(double width, double height, double density, DisplayOrientation orientation)
        {
            Width = width;
            Height = height;
            Density = density;
            Orientation = orientation;
        }

        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
        public DisplayOrientation Orientation { get; }
    }

    public static class DeviceDisplay
    {
        /// <summary>A 1080x1920 px portrait phone screen at density 2.625 (about 411x731 units).</summary>
        public static DisplayInfo MainDisplayInfo { get; } = new DisplayInfo(1080, 1920, 2.625, DisplayOrientation.Portrait);
    }

    public enum BrowserLaunchMode
    {
        SystemPreferred = 0,
        External = 1,
    }

    public enum BrowserTitleMode
    {
        Default = 0,
        Show = 1,
        Hide = 2,
    }

    public class BrowserLaunchOptions
    {
        public BrowserLaunchMode LaunchMode { get; set; }
        public BrowserTitleMode TitleMode { get; set; }
        public System.Drawing.Color? PreferredToolbarColor { get; set; }
        public System.Drawing.Color? PreferredControlColor { get; set; }
    }

    public static class Browser
    {
        /// <summary>Every page opened, oldest first; Options is null when none were given.</summary>
        public static List<(Uri Uri, BrowserLaunchOptions Options)> Opened { get; } = new List<(Uri, BrowserLaunchOptions)>();

        public static Task OpenAsync(string uri) => Open(new Uri(uri), null);

        public static Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options) => Open(uri, options);

        static Task<bool> Open(Uri uri, BrowserLaunchOptions options)
        {
            if (uri == null)
                throw new ArgumentNullException(nameof(uri));
            lock (Opened)
                Opened.Add((uri, options));
            Console.WriteLine($"[Browser] opening {uri}");
            return Task.FromResult(true);
        }
    }

    public static class Launcher
    {
        /// <summary>Every address handed to the system, oldest first.</summary>
        public static List<Uri> Opened { get; } = new List<Uri>();

        public static Task OpenAsync(Uri uri)
        {
            if (uri == null)
                throw new ArgumentNullException(nameof(uri));
            lock (Opened)
                Opened.Add(uri);
            Console.WriteLine($"[Launcher] opening {uri}");
            return Task.CompletedTask;
        }
    }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public enum NavigationMode
    {
        None = 0,
        Default = 1,
        Bicycling = 2,
        Driving = 3,
        Transit = 4,
        Walking = 5,
    }

    public class MapLaunchOptions
    {
        public NavigationMode NavigationMode { get; set; }
    }

    public static class Map
    {
        /// <summary>Every place the maps app was opened at, oldest first.</summary>
        public static List<(Location Location, MapLaunchOptions Options)> Opened { get; } = new List<(Location, MapLaunchOptions)>();

        public static Task OpenAsync(Location location, MapLaunchOptions options)
        {
            if (location == null)
                throw new ArgumentNullException(nameof(location));
            lock (Opened)
                Opened.Add((location, options));
            Console.WriteLine($"[Map] opening {location.Latitude},{location.Longitude} ({options?.NavigationMode})");
            return Task.CompletedTask;
        }
    }
}
