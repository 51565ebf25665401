using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Rg.Plugins.Popup.Services;
using BelteNex.Controls;
using BelteNex.Popup;
using BelteNex.Services.Data;
using BelteNex.Services.ModelClasses;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace BelteNex
{
    /// <summary>
    /// The current result list as a list, or, offline, the result list of the open offline set.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShopsNearMeListPage : ContentPage
    {
        private bool _offline;
        private ObservableCollection<ShopInfo> shops;

        public ShopsNearMeListPage(bool offline)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            App.StartCheckifOnline(stackToolbarColor, this);
            // StartCheckifOnline leaves the strip green on a page opened offline.
            MessagingCenter.Subscribe<App>(this, "RefreshPage", sender => stackToolbarColor.BackgroundColor = App.CheckIfInternet() ? Color.FromHex("#00F000") : Color.Red);
            stackToolbarColor.BackgroundColor = App.CheckIfInternet() ? Color.FromHex("#00F000") : Color.Red;
            _offline = offline;
            listViewStores.ItemTapped += ListViewStores_ItemTapped;
            mapStores.OnMarkerPinClick = OpenStore;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (_offline)
            {
                shops = CentralDataManager.Instance.OfflineData.CurrentOfflineData?.OfflineResultList;
            }
            else
            {
                var resultList = CentralDataManager.Instance.ShopsData.GetResultListViewModel();
                shops = resultList == null ? null : (resultList.IsSearchSelection ? resultList.SearchedShops : resultList.Shops);
            }
            listViewStores.ItemsSource = shops;
            lb_noStores.IsVisible = shops == null || shops.Count == 0;
            listViewStores.IsVisible = !lb_noStores.IsVisible && !mapStores.IsVisible;
            if (_offline && !lb_noStores.IsVisible)
            {
                // The set's stores are also pinned on this page's map, as MainPage pins a result list.
                mapStores.Pins.Clear();
                var nfi = new CultureInfo("en-US");
                foreach (var shop in shops)
                {
                    mapStores.Pins.Add(new BelteNexMapPin
                    {
                        Position = string.IsNullOrEmpty(shop.storeLatitude) || string.IsNullOrEmpty(shop.storeLongitude) ? new Position(0.0, 0.0) : new Position(double.Parse(shop.storeLatitude, nfi), double.Parse(shop.storeLongitude, nfi)),
                        Type = PinType.Generic,
                        Address = string.Format("{0}\n{1}\n{2}\n{3}", "TDLinx:" + shop.TDLInx, shop.storeName, shop.postcode, shop.street),
                        Label = (Device.RuntimePlatform == Device.iOS) ? "Pin_" + shop.iconType : "drawable/pin_" + shop.iconType,
                        TDLinx = shop.TDLInx,
                        ShopInfo = shop
                    });
                }
                mapStores.MoveToRegion(MapSpan.FromCenterAndRadius(mapStores.Pins[0].Position, Distance.FromKilometers(2)));
            }
        }

        private void ListViewStores_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            listViewStores.SelectedItem = null;
            OpenStore((ShopInfo)e.Item);
        }

        private async void OpenStore(ShopInfo shop)
        {
            await NavigationManager.Instance.ShowLoader();
            await NavigationManager.Instance.PushAsync(new StoreDetailInfo(shop.TDLInx, _offline));
        }

        /// <summary>
        /// MainPage subscribes to "ApplyFilter": it pops this page and draws the list on the map.
        /// MainPage draws nothing offline, so for an offline set the map icon switches between the
        /// list and this page's own map.
        /// </summary>
        protected void OnMapClick(object sender, TopMenuBar.TopbarEventArgs e)
        {
            if (_offline)
            {
                mapStores.IsVisible = !mapStores.IsVisible && !lb_noStores.IsVisible;
                listViewStores.IsVisible = !mapStores.IsVisible && !lb_noStores.IsVisible;
                return;
            }
            MessagingCenter.Send(this, "ApplyFilter");
        }

        protected async void OnDownload(object sender, TopMenuBar.TopbarEventArgs e)
        {
            // Only an online result list can be saved as an offline set.
            if (_offline || shops == null || shops.Count == 0 || !App.CheckIfInternet())
            {
                return;
            }
            await PopupNavigation.Instance.PushAsync(new SaveOfflineDataPopup(shops, shops.Select(S => S.TDLInx).ToList()));
        }

        protected override bool OnBackButtonPressed()
        {
            // As on the other pages, the top bar's back button is the way off this page.
            return true;
        }

        protected async void OnBackButton(object sender, TopMenuBar.TopbarEventArgs e)
        {
            TopBarInfo.IsEnabled = false;
            await NavigationManager.Instance.PopAsync();
            TopBarInfo.IsEnabled = true;
        }
    }
}
