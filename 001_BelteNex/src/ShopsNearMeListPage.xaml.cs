using System;
using System.Collections.ObjectModel;
using System.Linq;
using Rg.Plugins.Popup.Services;
using BelteNex.Controls;
using BelteNex.Popup;
using BelteNex.Services.Data;
using BelteNex.Services.ModelClasses;
using Xamarin.Forms;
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
            if (!App.CheckIfInternet())
            {
                stackToolbarColor.BackgroundColor = Color.Red;
            }
            _offline = offline;
            listViewStores.ItemTapped += ListViewStores_ItemTapped;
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
            listViewStores.IsVisible = !lb_noStores.IsVisible;
        }

        private async void ListViewStores_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            listViewStores.SelectedItem = null;
            var shop = (ShopInfo)e.Item;
            await NavigationManager.Instance.ShowLoader();
            await NavigationManager.Instance.PushAsync(new StoreDetailInfo(shop.TDLInx, _offline));
        }

        /// <summary>
        /// MainPage subscribes to "ApplyFilter": it pops this page and draws the list on the map.
        /// An offline set has no map, so the map icon goes back to the offline sets.
        /// </summary>
        protected async void OnMapClick(object sender, TopMenuBar.TopbarEventArgs e)
        {
            if (_offline)
            {
                await NavigationManager.Instance.PopAsync();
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
