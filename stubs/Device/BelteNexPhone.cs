// Phone stand-in (stubs/Device): the parts of the phone that belong to BelteNex: starting the
// app as the Android host would, its platform services, the popup layer of Rg.Plugins.Popup, the
// map renderer of BelteNexMap, the network, the location and the camera.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Globalization;
using System.Reflection;
using Plugin.Geolocator;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace BelteNex.PhoneStandIn
{
    public partial class Phone
    {
        PhotoPickerService _photos;
        readonly Dictionary<BelteNexMap, Pin> _highlighted = new Dictionary<BelteNexMap, Pin>();

        /// <summary>Starts BelteNex (creating App as the platform's host does, then OnStart).</summary>
        public static Phone Start() => Start(() => new BelteNex.App());

        partial void RegisterAppServices()
        {
            _photos = new PhotoPickerService(this);
            DependencyService.RegisterSingleton<IToastMessage>(new ToastMessage(this));
            DependencyService.RegisterSingleton<ISaveOfflineData>(new SaveOfflineData());
            DependencyService.RegisterSingleton<ILocationSettingsService>(new LocationSettingsService(this));
            DependencyService.RegisterSingleton<BelteNex.Services.Interfaces.IDeviceService>(new DeviceService());
            DependencyService.RegisterSingleton<IPhotoPickerService>(_photos);
            // On Android the location grant comes from the system, which keeps it across runs.
            // Here the status last written by AfterAction is read from a file and set by hand. A
            // missing file, or text that names no PermissionStatus, leaves the plugin's status as
            // it is.
            var saved = PermissionFile;
            if (File.Exists(saved) && Enum.TryParse<PermissionStatus>(File.ReadAllText(saved).Trim(), out var status))
                CrossPermissions.SetPermissionStatus(Permission.Location, status);
        }

        // ---- the location permission, kept by the phone across runs like Android keeps it ----

        static string PermissionFile => Path.Combine(DataFolder, "permission-location");

        PermissionStatus _locationBefore;

        static PermissionStatus LocationPermission() => CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location).Result;

        partial void BeforeAction() => _locationBefore = LocationPermission();

        /// <summary>
        /// No permission prompt is shown here: a status that differs from the one read before the
        /// action is reported as the user's answer and saved for the next start.
        /// </summary>
        partial void AfterAction()
        {
            var now = LocationPermission();
            if (now == _locationBefore)
                return;
            Say("PERMISSION: the app asked for the location; the user answered " + (now == PermissionStatus.Granted ? "Allow" : now.ToString()));
            File.WriteAllText(PermissionFile, now.ToString());
        }

        static readonly System.Globalization.CultureInfo s_phoneCulture = System.Globalization.CultureInfo.CurrentCulture;
        static readonly System.Globalization.CultureInfo s_phoneUICulture = System.Globalization.CultureInfo.CurrentUICulture;

        partial void ResetApp()
        {
            PopupNavigation.Instance.PopAllAsync(false);
            _highlighted.Clear();
            // The app's navigation singleton (with its loader flag) starts afresh too.
            typeof(NavigationManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // So does its data cache (the last location, searches and settings read), as in a new process.
            typeof(BelteNex.Services.Data.CentralDataManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // The old app's message subscribers go too (its pages would answer the new app's messages); the phone's stay.
            var subscriptions = (System.Collections.IDictionary)typeof(MessagingCenter).GetField("_subscriptions", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(MessagingCenter.Instance);
            foreach (System.Collections.IList list in subscriptions.Values)
                for (int i = list.Count - 1; i >= 0; i--)
                    if (!(((WeakReference)list[i].GetType().GetProperty("Subscriber").GetValue(list[i])).Target is Phone))
                        list.RemoveAt(i);
            // The old app's network handler goes with it, and the phone is online again for the new one.
            typeof(Connectivity).GetField("ConnectivityChanged", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // Xamarin.Essentials reads the network state from the device and has no setter for it;
            // here it is set directly, so each new app starts online whatever Offline set.
            Connectivity.SetNetworkAccess(NetworkAccess.Internet);
            // The old app set the main thread's culture (the histories do); a new process starts with the phone's own.
            System.Threading.Thread.CurrentThread.CurrentCulture = s_phoneCulture;
            System.Threading.Thread.CurrentThread.CurrentUICulture = s_phoneUICulture;
        }

        partial void ReadPopups(List<Page> popups) => popups.AddRange(PopupNavigation.Instance.PopupStack);

        partial void BackOnPopup(Page popup) => PopupNavigation.SendBackButtonPressed();

        // ---- network, location, camera ----

        public string Offline()
        {
            Do(() => Connectivity.SetNetworkAccess(NetworkAccess.None));
            return Screen();
        }

        public string Online()
        {
            Do(() => Connectivity.SetNetworkAccess(NetworkAccess.Internet));
            return Screen();
        }

        /// <summary>Sets the phone's location; a map showing the user follows it.</summary>
        public string Gps(double latitude, double longitude)
        {
            Do(() =>
            {
                // Plugin.Geolocator takes the position from the device; here SetPosition fixes it,
                // and maps that show the user or listen for changes are told through
                // OnMapLocationChange directly.
                CrossGeolocator.SetPosition(latitude, longitude);
                foreach (var map in MapsOnScreen().Where(m => m.IsShowingUser || m.OnMapLocationChange != null))
                    map.OnMapLocationChange?.Invoke(latitude, longitude);
            });
            return Screen();
        }

        /// <summary>Long-presses the map on the screen at that place.</summary>
        public string LongPress(double latitude, double longitude)
        {
            Do(() =>
            {
                var map = MapsOnScreen().FirstOrDefault();
                if (map == null)
                    throw new PhoneException("No map is on the screen.");
                map.CustomLocationLongPress?.Invoke(new Position(latitude, longitude));
            });
            return Screen();
        }

        /// <summary>The next camera or gallery pick returns this file.</summary>
        public string Photo(string file)
        {
            if (string.IsNullOrWhiteSpace(file))
                throw new PhoneException("Name a file: photo <file>");
            var path = Path.GetFullPath(file.Trim());
            if (!File.Exists(path))
                throw new PhoneException("No such file: " + path);
            _photos.NextPhoto = path;
            Say("(the next photo taken or picked is " + path + ")");
            return Show();
        }

        // ---- the map renderer ----

        List<BelteNexMap> MapsOnScreen()
        {
            var maps = new List<BelteNexMap>();
            void Visit(Element e)
            {
                if (e is VisualElement v && !v.IsVisible)
                    return;
                if (e is BelteNexMap m)
                    maps.Add(m);
                foreach (var c in ((IElementController)e).LogicalChildren)
                    Visit(c);
            }
            var popups = Popups();
            var top = popups.Count > 0 ? popups[popups.Count - 1] : Leaf(ShownRoot());
            if (top != null)
                Visit(top);
            return maps;
        }

        /// <summary>What the map's renderer does when it is made: it takes over the highlight.</summary>
        static partial void Rendered(Element element)
        {
            if (element is BelteNexMap map && map.ClearMarkerHighlight == null)
            {
                var phone = s_current;
                map.ClearMarkerHighlight = () => phone?._highlighted.Remove(map);
            }
        }

        partial void DescribeExtra(Element e, int depth, ScreenBuilder b, ref bool handled)
        {
            if (!(e is Map map))
                return;
            handled = true;
            var bnx = map as BelteNexMap;
            var region = map.VisibleRegion;
            var line = region == null ? "(no region)" : string.Format(CultureInfo.InvariantCulture, "center {0:0.#####},{1:0.#####} radius {2:0.###} km", region.Center.Latitude, region.Center.Longitude, region.Radius.Kilometers);
            b.Add(new ScreenItem
            {
                Name = NameOf(map, b),
                Kind = map.GetType().Name,
                Text = "map",
                Element = map,
                Line = line + " (tap: the map itself)",
                OnTap = () => bnx?.ClearStoreDetailInfoPopup?.Invoke(),
            }, depth);
            if (map.IsShowingUser)
            {
                b.Add(new ScreenItem
                {
                    Kind = "LocationButton",
                    Text = "location button",
                    Element = "location button",
                    Line = "(the map's my-location button)",
                    OnTap = () => bnx?.OnLocationButtonClick?.Invoke(map, EventArgs.Empty),
                }, depth + 1);
            }
            foreach (var pin in map.Pins.ToList())
            {
                var p = pin;
                var shopPin = pin as BelteNexMapPin;
                var text = new List<string>();
                text.Add(Quote(pin.Label));
                if (!string.IsNullOrEmpty(pin.Address))
                    text.Add("address " + Quote(pin.Address));
                text.Add(string.Format(CultureInfo.InvariantCulture, "at {0:0.#####},{1:0.#####}", pin.Position.Latitude, pin.Position.Longitude));
                if (!string.IsNullOrEmpty(shopPin?.TDLinx))
                    text.Add("TDLinx " + shopPin.TDLinx);
                if (shopPin?.ShopInfo != null)
                    text.Add("store " + Quote(shopPin.ShopInfo.storeName));
                if (bnx != null && _highlighted.TryGetValue(bnx, out var lit) && lit == pin)
                    text.Add("(highlighted)");
                var item = new ScreenItem
                {
                    Kind = "Pin",
                    Text = shopPin?.ShopInfo?.storeName ?? pin.Label,
                    Element = pin,
                    Line = string.Join(" ", text),
                    OnTap = () =>
                    {
                        if (bnx == null)
                            return;
                        // Clearing comes before storing the tapped pin because
                        // ClearMarkerHighlight, as set in Rendered, removes this map's entry and
                        // would otherwise drop the new one.
                        bnx.ClearMarkerHighlight?.Invoke();
                        _highlighted[bnx] = p;
                        if (shopPin?.ShopInfo != null)
                            bnx.StorePinSelected?.Invoke(true);
                        bnx.OnMarkerPinClick?.Invoke(shopPin?.ShopInfo);
                    },
                };
                if (pin.Label != null)
                    item.Texts.Add(pin.Label);
                if (!string.IsNullOrEmpty(shopPin?.TDLinx))
                    item.Texts.Add(shopPin.TDLinx);
                b.Add(item, depth + 1);
            }
        }
    }
}
