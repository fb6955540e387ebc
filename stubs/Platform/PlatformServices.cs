// The phone platform stand-in: what Xamarin.Forms asks of the platform (Device.PlatformServices, Device.Info,
// the ticker, the system resources and the user store), answered on this machine as an Android phone.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DaltaRa.Platform
{
    /// <summary>
    /// Answers Xamarin.Forms' platform questions as one fixed Android phone: main-thread posts and
    /// timers go to MainThread's queue, opened URIs and quitting go to Phone, image streams come
    /// through one shared HttpClient, and the user store is a folder under the temp path.
    /// </summary>
    sealed class PhonePlatformServices : IPlatformServices
    {
        static readonly HttpClient http = new HttpClient();

        public bool IsInvokeRequired => !MainThread.IsMainThread;

        /// <summary>
        /// Always Light in this stub, whereas a real Android phone reports Dark while the system's
        /// night mode is on.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => MainThread.Post(action);

        public Ticker CreateTicker() => new PhoneTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => Hex(SHA256.HashData(Encoding.UTF8.GetBytes(input ?? "")));

        public string GetMD5Hash(string input) => Hex(MD5.HashData(Encoding.UTF8.GetBytes(input ?? "")));

        static string Hex(byte[] bytes) => Convert.ToHexString(bytes).ToLowerInvariant();

        // Android's sizes in scaled pixels.
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode) return null;
            return await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStore();

        public void OpenUriAction(Uri uri) => Phone.OpenUri(uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback) => MainThread.StartTimer(interval, callback);

        public void QuitApplication() => Phone.Quit();

        // Nothing is laid out: every view asks for the same small size.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            => new SizeRequest(new Size(100, 20));
    }

    /// <summary>A 360x640 phone, portrait.</summary>
    sealed class PhoneDeviceInfo : DeviceInfo
    {
        public PhoneDeviceInfo() => CurrentOrientation = DeviceOrientation.Portrait;
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    /// <summary>Animations are off on this phone, so Forms finishes them at once; the timer is there for anything else.</summary>
    sealed class PhoneTicker : Ticker
    {
        bool running;

        public override bool SystemEnabled => false;

        protected override void EnableTimer()
        {
            if (running) return;
            running = true;
            MainThread.StartTimer(TimeSpan.FromMilliseconds(16), () =>
            {
                if (running) SendSignals();
                return running;
            });
        }

        protected override void DisableTimer() => running = false;
    }

    /// <summary>Device.Styles' system styles, as Application's constructor asks for them.</summary>
    sealed class PhoneSystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var d = new ResourceDictionary();
            d[Device.Styles.TitleStyleKey] = LabelStyle(24);
            d[Device.Styles.SubtitleStyleKey] = LabelStyle(16);
            d[Device.Styles.BodyStyleKey] = LabelStyle(16);
            d[Device.Styles.CaptionStyleKey] = LabelStyle(12);
            d[Device.Styles.ListItemTextStyleKey] = LabelStyle(16);
            d[Device.Styles.ListItemDetailTextStyleKey] = LabelStyle(14);
            return d;
        }

        static Style LabelStyle(double size)
        {
            var style = new Style(typeof(Label));
            style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = size });
            return style;
        }
    }

    /// <summary>The application's user store (Forms keeps its image cache there): a folder under the temp folder.</summary>
    sealed class FolderStore : IIsolatedStorageFile
    {
        /// <summary>
        /// Unlike an app's private store on a phone, this folder is shared by every run on the
        /// machine and Init does not clear it, so files Forms caches here survive from one run to
        /// the next.
        /// </summary>
        static readonly string root = Path.Combine(Path.GetTempPath(), "DaltaRa.Platform.store");

        static string Full(string path) => Path.Combine(root, (path ?? "").TrimStart('/', '\\'));

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Full(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path)
            => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access)
            => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            var full = Full(path);
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            return Task.FromResult<Stream>(new FileStream(full, mode, access, share));
        }
    }
}
