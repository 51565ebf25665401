// Phone stand-in (stubs/Device): the Forms platform of the phone without a screen. It stands in
// for what Forms.Init of Xamarin.Forms.Platform.Android sets up: Device.PlatformServices,
// Device.Info, the animation ticker, system resources and the store of Application.Properties.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace BelteNex.PhoneStandIn
{
    public sealed class HeadlessPlatformServices : Xamarin.Forms.Internals.IPlatformServices
    {
        readonly MainLoop _loop;
        readonly Action<string> _openUri;
        readonly Action _quit;

        public HeadlessPlatformServices(MainLoop loop, Action<string> openUri, Action quit)
        {
            _loop = loop;
            _openUri = openUri;
            _quit = quit;
        }

        public bool IsInvokeRequired => !_loop.IsMainThread;

        /// <summary>
        /// Always Light in this stub, while the Android platform reports the device's night mode
        /// setting as Dark or Light.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Xamarin.Forms.Device.Android;

        public void BeginInvokeOnMainThread(Action action) => _loop.Post(action);

        public Ticker CreateTicker() => new LoopTicker(_loop);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                var sb = new StringBuilder();
                foreach (var b in md5.ComputeHash(Encoding.UTF8.GetBytes(input)))
                    sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }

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
            using (var client = new HttpClient())
            {
                var response = await client.GetAsync(uri, cancellationToken);
                if (!response.IsSuccessStatusCode)
                    return null;
                return new MemoryStream(await response.Content.ReadAsByteArrayAsync());
            }
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStorage(Path.Combine(Phone.DataFolder, "isolated"));

        public void OpenUriAction(Uri uri) => _openUri(uri.ToString());

        public void StartTimer(TimeSpan interval, Func<bool> callback) => _loop.StartTimer(interval, callback);

        public void QuitApplication() => _quit();

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // No pixels here: a rough size from the text, so layouts get numbers to work with.
            string text = (view as Label)?.Text ?? (view as Button)?.Text ?? (view as Entry)?.Text ?? (view as Entry)?.Placeholder;
            // The Android platform measures the real native view; here width is 8 per character
            // (at least 10, or 40 with no text) and wraps to the constraint: 30 characters give
            // 240, so against a width of 100 a Label's height 20 becomes 20×3 = 60 and the width
            // 100.
            double width = text == null ? 40 : Math.Max(10, text.Length * 8);
            double height = view is Button || view is Entry || view is Picker || view is Editor ? 48 : view is Image ? 40 : 20;
            if (!double.IsInfinity(widthConstraint) && width > widthConstraint && widthConstraint > 0)
            {
                height *= Math.Ceiling(width / widthConstraint);
                width = widthConstraint;
            }
            return new SizeRequest(new Size(width, height));
        }
    }

    /// <summary>Screen of a common Android phone: 1080x1920 pixels at 2.625 scale.</summary>
    sealed class HeadlessDeviceInfo : Xamarin.Forms.Internals.DeviceInfo
    {
        /// <summary>
        /// Fixed values, where Android reports the real display; the scaled size is the pixel size
        /// over the factor, 1080/2.625 = 411.43 and 1920/2.625 = 731.43.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(411.43, 731.43);
        public override double ScalingFactor => 2.625;
    }

    /// <summary>Animation frames every 16 ms on the main loop while an animation runs.</summary>
    sealed class LoopTicker : Ticker
    {
        readonly MainLoop _loop;
        object _timer;

        public LoopTicker(MainLoop loop) { _loop = loop; }

        protected override void EnableTimer()
        {
            if (_timer != null)
                return;
            _timer = _loop.StartTimer(TimeSpan.FromMilliseconds(16), () =>
            {
                SendSignals();
                return _timer != null;
            }, true);
        }

        protected override void DisableTimer()
        {
            if (_timer != null)
                _loop.StopTimer(_timer);
            _timer = null;
        }
    }

    sealed class HeadlessSystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var resources = new ResourceDictionary();
            // Each key gets an empty Label style here, where Android fills these styles with font
            // sizes and colours from the app's theme.
            foreach (var key in new[] { "TitleStyle", "SubtitleStyle", "BodyStyle", "CaptionStyle", "ListItemTextStyle", "ListItemDetailTextStyle" })
                resources[key] = new Style(typeof(Label));
            return resources;
        }
    }

    /// <summary>Application.Properties in PropertyStore.forms of the data folder, written as Android's Forms writes it.</summary>
    sealed class FileDeserializer : IDeserializer
    {
        string StoreFile => Path.Combine(Phone.DataFolder, "PropertyStore.forms");

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            if (!File.Exists(StoreFile))
                return Task.FromResult<IDictionary<string, object>>(null);
            try
            {
                using (var stream = File.OpenRead(StoreFile))
                using (var reader = XmlDictionaryReader.CreateBinaryReader(stream, XmlDictionaryReaderQuotas.Max))
                {
                    var dcs = new DataContractSerializer(typeof(Dictionary<string, object>));
                    return Task.FromResult<IDictionary<string, object>>((IDictionary<string, object>)dcs.ReadObject(reader));
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Could not read properties: " + ex.Message);
                return Task.FromResult<IDictionary<string, object>>(null);
            }
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            Directory.CreateDirectory(Phone.DataFolder);
            var temp = StoreFile + ".tmp";
            using (var stream = File.Create(temp))
            using (var writer = XmlDictionaryWriter.CreateBinaryWriter(stream))
            {
                var dcs = new DataContractSerializer(typeof(Dictionary<string, object>));
                dcs.WriteObject(writer, new Dictionary<string, object>(properties));
            }
            File.Copy(temp, StoreFile, true);
            File.Delete(temp);
            return Task.CompletedTask;
        }
    }

    sealed class FolderStorage : IIsolatedStorageFile
    {
        readonly string _root;

        public FolderStorage(string root)
        {
            _root = root;
            Directory.CreateDirectory(root);
        }

        string Full(string path) => Path.Combine(_root, path);

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Full(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTime(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }
}
