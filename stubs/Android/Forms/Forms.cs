// Stand-in for Xamarin.Forms.Platform.Android's Forms.Init: the platform services Forms needs, on the phone's UI thread.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        internal static SynchronizationContext UiContext;
        internal static Thread UiThread;

        // The device's data folder, where Application.Properties are kept.
        public static string DataFolder => System.Environment.GetEnvironmentVariable("BRITEDEX_DATA") ?? "data";

        // Called on the UI thread, whose SynchronizationContext receives every post and timer.
        public static void Init(Context activity, Bundle bundle)
        {
            UiContext = SynchronizationContext.Current;
            UiThread = Thread.CurrentThread;
            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new AndroidDeviceInfo();
            // The idiom is always Phone in this stub, where Forms on Android picks Tablet for a
            // screen whose smallest width is at least 600 dp.
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            DependencyService.Register<IDeserializer, Deserializer>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
        }

        class AndroidDeviceInfo : DeviceInfo
        {
            /// <summary>
            /// The screen size and scaling factor are fixed here, where Forms on Android reads them
            /// from the device's display.
            /// </summary>
            public override Size PixelScreenSize => new Size(1080, 1920);
            public override Size ScaledScreenSize => new Size(360, 640);
            public override double ScalingFactor => 3;
        }

        class AndroidPlatformServices : IPlatformServices
        {
            static readonly HttpClient http = new HttpClient();

            public bool IsInvokeRequired => Thread.CurrentThread != UiThread;
            public string RuntimePlatform => Device.Android;
            /// <summary>
            /// This stub always gives Light, where Forms on Android follows the system's night
            /// mode.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action) => UiContext.Post(_ => action(), null);

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => UiContext.Post(__ =>
                {
                    if (callback())
                        timer.Change(interval, Timeout.InfiniteTimeSpan);
                    else
                        timer.Dispose();
                }, null), null, interval, Timeout.InfiniteTimeSpan);
            }

            public Ticker CreateTicker() => new UiTicker();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input)
            {
                var sb = new StringBuilder();
                foreach (var b in MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(input)))
                    sb.Append(b.ToString("x2"));
                return sb.ToString();
            }

            // Android's default text size, in sp; the app names no other size.
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;

            public Color GetNamedColor(string name) => Color.Default;
            /// <summary>
            /// The cancellation token is ignored here, where Forms on Android passes it to the
            /// request.
            /// </summary>
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri);
            public IIsolatedStorageFile GetUserStoreForApplication() => new IsolatedStorageFile();
            /// <summary>
            /// This stub only writes the address to the console, where Forms on Android starts an
            /// activity to view it.
            /// </summary>
            public void OpenUriAction(Uri uri) => Console.WriteLine("opens " + uri);
            public void QuitApplication() => Console.WriteLine("the app quits");
            /// <summary>
            /// This stub always gives a zero size, where Forms on Android measures the element's
            /// native view.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));
        }

        // Animations step every 16 ms on the UI thread (posted with the ticker, so the phone can tell frames from work).
        class UiTicker : Ticker
        {
            Timer timer;

            protected override void EnableTimer() => timer = new Timer(_ => UiContext.Post(__ => SendSignals(-1), this), null, 16, 16);

            protected override void DisableTimer() => timer?.Dispose();
        }

        // The app's own storage (Forms caches downloaded images there), in the data folder.
        class IsolatedStorageFile : IIsolatedStorageFile
        {
            static string Full(string path) => Path.Combine(DataFolder, "files", path);

            public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));
            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTime(Full(path))));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }

        class SystemResourcesProvider : ISystemResourcesProvider
        {
            // The app uses none of the platform's styles.
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        // Application.Properties in a file of the data folder, as Forms keeps them in the app's storage.
        class Deserializer : IDeserializer
        {
            static string FilePath => Path.Combine(DataFolder, "PropertyStore.forms");
            static readonly DataContractSerializer serializer = new DataContractSerializer(typeof(Dictionary<string, object>));

            public Task<IDictionary<string, object>> DeserializePropertiesAsync()
            {
                if (!File.Exists(FilePath))
                    return Task.FromResult<IDictionary<string, object>>(null);
                using (var stream = File.OpenRead(FilePath))
                    return Task.FromResult((IDictionary<string, object>)serializer.ReadObject(stream));
            }

            public Task SerializePropertiesAsync(IDictionary<string, object> properties)
            {
                Directory.CreateDirectory(DataFolder);
                lock (serializer)
                    using (var stream = File.Create(FilePath))
                        serializer.WriteObject(stream, new Dictionary<string, object>(properties));
                return Task.CompletedTask;
            }
        }
    }
}
