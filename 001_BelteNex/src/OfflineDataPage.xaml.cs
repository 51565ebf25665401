/*
 * Shows the offline data sets saved for the user's current country and data area, sorted by saved
 * name, and lets the user open or delete one. The constructor loads every stored set through
 * OfflineFunctions, filters and binds them, or shows an empty-state panel when none match. It also
 * colours a toolbar strip by connectivity and recolours it on each "RefreshPage" message from App.
 * Tapping a row stores it as the current offline data and opens the shop list, while deleting
 * removes it from the bound list and from storage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

using RestSharp;

using BelteNex.Helpers;
using BelteNex.Offline;
using BelteNex.Controls;
using BelteNex.Services.Data;
using BelteNex.Services.Models;


namespace BelteNex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OfflineDataPage : ContentPage
    {
        
        /// <summary>
        /// Sets kept after filtering; offLineList is the collection actually bound to the list
        /// view.
        /// </summary>
        private List<FullOfflineData> ListOfflineData;
        private ObservableCollection<FullOfflineData> offLineList;

        private bool checkInternet = false;

        public OfflineDataPage()
        {
            InitializeComponent();
            TopBarInfo.NoMenuTitleText = AppResources.menuofflinedata;
            NavigationPage.SetHasNavigationBar(this, false);

            Init();

            ListOfflineData = new List<FullOfflineData>();
            offLineList = new ObservableCollection<FullOfflineData>();
              
            ListOfflineData = OfflineFunctions.GetFullOfflineData().ToList();
            // A set is kept only if both its country and its data area equal the user's settings.
            ListOfflineData = ListOfflineData.Where(x => x.SettingsDetails.countryVal == MySettings.TDUserSettingsData.countryVal).Where(y => y.SettingsDetails.dataArea == MySettings.TDUserSettingsData.dataArea).ToList();
            
            foreach (var item in ListOfflineData)
            {
                offLineList.Add(item);
            }

            if (offLineList.Count > 0)
            {
                // The bound collection is replaced by a sorted copy, so entries named "B", "A" are
                // shown as "A", "B".
                offLineList = new ObservableCollection<FullOfflineData>(offLineList.OrderBy(x => x.OfflineSavedName));

                listView.IsVisible = true;
                listView.ItemsSource = offLineList;
            }
            else
            {
                stackData.IsVisible = true;
            }

            // The tap handler is attached even when the list stays hidden.
            listView.ItemTapped += ListView_ItemTapped;

            checkInternet = App.CheckIfInternet();
            if (checkInternet)
            {
                // Green means online and red means offline; the subscription below applies the
                // same rule on each refresh.
                stackToolbarColor.BackgroundColor = Color.FromHex("#00F000");
            }
            else
            {
                stackToolbarColor.BackgroundColor = Color.Red;
            }
            MessagingCenter.Subscribe<App>(this, "RefreshPage", async (sender) =>
            {
                checkInternet = App.CheckIfInternet();
                if (checkInternet)
                {
                    stackToolbarColor.BackgroundColor = Color.FromHex("#00F000");
                }
                else
                {
                    stackToolbarColor.BackgroundColor = Color.Red;
                }

             });

        }

        private async void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Clearing the selection leaves no row highlighted after the tap.
            listView.SelectedItem = null;
            FullOfflineData itm = (FullOfflineData)e.Item;

            // The current data and its results list are stored before the page is pushed, so they
            // are set when the next page opens.
            CentralDataManager.Instance.OfflineData.CurrentOfflineData = itm;
            OfflineFunctions.AddOfflineResultsList(itm.OfflineResultList);

            await Navigation.PushAsync(new ShopsNearMeListPage(true));
        }

        private async void DeleteTapped(object sender, EventArgs e)
        {
            Image img = (Image)sender;
            // The delete image's BindingContext is the row's FullOfflineData.
            FullOfflineData selectedRow = (FullOfflineData)img.BindingContext;

            if (await DisplayAlert(AppResources.delete_query_header_msg, AppResources.delete_query_msg + ":" + selectedRow.OfflineSavedName, AppResources.yes, AppResources.no))
            {
                // The bound list matches by saved name only and removes the first match.
                var articleToDelete = offLineList.Where(itm => itm.OfflineSavedName == selectedRow.OfflineSavedName).FirstOrDefault();
                offLineList.Remove(articleToDelete);

                listView.ItemsSource = offLineList;
                // The stored sets of every country and data area are read back, the set is removed
                // from them, and they are written back so the deletion persists.
                var fullOfflineDataList = OfflineFunctions.GetFullOfflineData();
                // Storage is matched on both name and saved time, so one set is removed even if
                // another has the same name.
                fullOfflineDataList.Remove(fullOfflineDataList.FirstOrDefault(D => D.OfflineSavedName == articleToDelete.OfflineSavedName && D.SavedDateTime == articleToDelete.SavedDateTime));
                OfflineFunctions.AddFullOfflineData(fullOfflineDataList);
            }
        }

        protected async void OnBackButton(object sender, TopMenuBar.TopbarEventArgs e)
        {
            // The top bar is disabled while the pop is pending so a second tap cannot start
            // another pop.
            TopBarInfo.IsEnabled = false;
            await NavigationManager.Instance.PopAsync();
            TopBarInfo.IsEnabled = true;
        }

        private void Init() {
            App.StartCheckifOnline(stackToolbarColor, this);
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true ignores the hardware back button, so the page is left only through
            // the top bar's back handler.
            return true;
        }
    }
}
