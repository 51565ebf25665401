/*
 * Records a store check-in for the given TDLinx with a comment, the device position, the standard
 * time zone name and the time the page was opened. On save, SaveCheckIn posts through
 * AddCheckinViewmodel when the internet is reachable. Otherwise it writes the check-in to local
 * offline storage: into the currently selected offline data set if there is one, or else into a
 * standalone check-in list. The online outcome comes back asynchronously through the view model's
 * PropertyChanged event, which Model_PropertyChanged turns into loader, message, navigation and
 * alert steps.
 */
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using BelteNex.Controls;
using BelteNex.Offline;
using BelteNex.Popup;
using BelteNex.Services;
using BelteNex.Services.Data;
using BelteNex.Services.Models;
using BelteNex.Services.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelteNex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CheckIn : ContentPage
    {
        /// <summary>
        /// View model that posts the check-in online; a change to its "Status" property drives
        /// Model_PropertyChanged.
        /// </summary>
        private AddCheckinViewmodel checkinModel;
        /// <summary>
        /// Latitude and longitude stay 0 unless FetchLocation obtains a position.
        /// </summary>
        private double latitude;
        private double longitude;
        private string tdLinx;
        private DateTime CheckinDateTime;
        private string timezone;
        private bool checkInternet;
        ObservableCollection<FullOfflineData> fullOfflineDataList;
        /// <summary>
        /// Collects check-ins added by SaveCheckIn; in the offline path with no selected data set,
        /// it is replaced by the stored list before adding.
        /// </summary>
        OfflineOwnAndCheckinData offlineCheckin;
        ObservableCollection<CheckinModel> _offlinecheckin;
        FullOfflineData offSelectedData;
        bool isOnline;

        public CheckIn(string TDLinx)
        {
            InitializeComponent();
            TopBarInfo.TitleText = AppResources.checkin;
            Init();
            offlineCheckin = new OfflineOwnAndCheckinData();
            offlineCheckin.checkinList= new ObservableCollection<CheckinModel>();
            checkinModel = new AddCheckinViewmodel(null);
            // Subscribed here, before any save can run, so the result of PostAddchecking reaches
            // Model_PropertyChanged.
            checkinModel.PropertyChanged += Model_PropertyChanged;
           
            tdLinx = TDLinx;
            // Taken once when the page is built, so the saved time is when the page opened, not
            // when Save was pressed.
            CheckinDateTime = DateTime.Now;
            timezone = TimeZone.CurrentTimeZone.StandardName;
            fullOfflineDataList = new ObservableCollection<FullOfflineData>();         
            offSelectedData = new FullOfflineData();                      
            _offlinecheckin = new ObservableCollection<CheckinModel>();
            // Not awaited: the constructor goes on while the position is fetched, and the
            // coordinate boxes fill in when it arrives.
            FetchLocation();
            NavigationPage.SetHasNavigationBar(this, false);
            isOnline = App.CheckIfInternet();
            // The toolbar turns green when online and red when offline; the "RefreshPage" handler
            // below repeats this each time App sends that message.
            if (isOnline == true)
            {
                stackToolbarColor.BackgroundColor = Color.FromHex("#00F000");
            }
            else
            {
                stackToolbarColor.BackgroundColor = Color.Red;
            }
            MessagingCenter.Subscribe<App>(this, "RefreshPage", async (sender) =>
            {
                isOnline = App.CheckIfInternet();
                if (isOnline == true)
                {
                    stackToolbarColor.BackgroundColor = Color.FromHex("#00F000");
                }
                else
                {
                    stackToolbarColor.BackgroundColor = Color.Red;
                }
            });
        }
        private async Task SaveCheckIn()
        {

            checkinModel.CommentText = CommentBox.Text;
            // Only null is replaced; an empty string is kept as it is.
            if (checkinModel.CommentText == null)
            {
                checkinModel.CommentText = " ";
            }
            CheckinModel checkinData = new CheckinModel(tdLinx, checkinModel.CommentText, latitude, longitude, timezone, CheckinDateTime);
            checkinModel.CheckinData = checkinData;
            checkInternet= App.CheckIfInternet();
            // The online path ends here, and the loader stays up until Model_PropertyChanged sees
            // the "Status" change.
            if (checkInternet)
            {
                await NavigationManager.Instance.ShowLoader();
                checkinModel.PostAddchecking();
                
            }
            else if (CentralDataManager.Instance.OfflineData.CurrentOfflineData != null)
            {
                
                await NavigationManager.Instance.ShowLoader();
                offlineCheckin.checkinList.Add(checkinData);
                offSelectedData = CentralDataManager.Instance.OfflineData.CurrentOfflineData;

                // The stored list is reloaded and the entry with the same OfflineSavedName is
                // removed, so the updated set replaces it instead of appearing twice. For example,
                // stored [A, B] with B selected gives [A], then [A, B] with the new check-in in B,
                // now at the end. If no name matches, FirstOrDefault yields null, nothing is
                // removed and the set is simply added.
                fullOfflineDataList = OfflineFunctions.GetFullOfflineData();
                fullOfflineDataList.Remove(fullOfflineDataList.FirstOrDefault(D => D.OfflineSavedName.Equals(offSelectedData.OfflineSavedName)));

                
                // Creates the check-in collection when the selected set has none yet.
                if (offSelectedData.Offlinecheckin == null) {
                    offSelectedData.Offlinecheckin = new ObservableCollection<CheckinModel>();
                }

                offSelectedData.Offlinecheckin.Add(checkinData);           
                offSelectedData = CentralDataManager.Instance.OfflineData.CurrentOfflineData;

                fullOfflineDataList.Add(offSelectedData);
                // The whole list is written back, not only the changed set.
                OfflineFunctions.AddFullOfflineData(fullOfflineDataList);

                // On iOS a popup shows the success text for one second before the toast; other
                // platforms get only the toast.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    await PopupNavigation.PushAsync(new iOSAlertPopup(AppResources.success_checkin), true);
                    await Task.Delay(1000);
                    await PopupNavigation.PopAllAsync(true);
                }
                DependencyService.Get<IToastMessage>().ShowLongAlert(AppResources.success_checkin);
                await NavigationManager.Instance.StopLoader();
                await NavigationManager.Instance.PopAsync();
            }
            // Runs only when offline with no offline data set selected, so at most one of the two
            // offline branches runs for a save.
            if ((!checkInternet) && (CentralDataManager.Instance.OfflineData.CurrentOfflineData == null))
            {
                // Added to the check-ins already kept, so no unsent one is overwritten.
                offlineCheckin.checkinList = OfflineFunctions.GetOfflineCheckInDetails();
                offlineCheckin.checkinList.Add(checkinData);
                OfflineFunctions.AddOfflineCheckInData(offlineCheckin.checkinList);
                if (Device.RuntimePlatform == Device.iOS)
                {
                    await PopupNavigation.PushAsync(new iOSAlertPopup(AppResources.success_checkin), true);
                    await Task.Delay(1000);
                    await PopupNavigation.PopAllAsync(true);
                }
                DependencyService.Get<IToastMessage>().ShowLongAlert(AppResources.success_checkin);
                await NavigationManager.Instance.PopAsync();
            }

        }

        /// <summary>
        /// Returning true consumes the hardware back button, so the page is left only through the
        /// top bar back action or after a save.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        protected async void OnSave(object sender, TopMenuBar.TopbarEventArgs e)
        {
            // Re-enabled by Model_PropertyChanged after an online result; the offline paths pop
            // the page instead.
            TopBarInfo.IsEnabled = false;
            // The online result is reported through the view model's "Status" property change,
            // not through a return value.
            await SaveCheckIn();
        }
      
        protected async void OnBackButton(object sender, TopMenuBar.TopbarEventArgs e)
        {
            // Disabled during navigation so a second tap cannot start another pop.
            TopBarInfo.IsEnabled = false;
            await NavigationManager.Instance.PopAsync();
            TopBarInfo.IsEnabled = true;
        }
       

        public async Task  FetchLocation()
        { 
            var locator = CrossGeolocator.Current;
            if (locator.IsGeolocationEnabled)
            {
                // Accuracy is in metres, and the position request times out after ten seconds.
                locator.DesiredAccuracy = 100;
                var position = await locator.GetPositionAsync(TimeSpan.FromMilliseconds(10000));
                longitude = position.Longitude;
                latitude = position.Latitude;
                LatitudeBox.Text = Convert.ToString(latitude);
                LongitudeBox.Text = Convert.ToString(longitude);
            }
            else
            {
                // Without geolocation the coordinates remain 0 and the device's location settings
                // are opened.
                DependencyService.Get<ILocationSettingsService>().OpenSettings();
            }
            // Reached in both branches, ending any loader that is showing.
            await NavigationManager.Instance.StopLoader();
           

        }

        void Init()
        {
            // Hands the toolbar stack and this page to App's online check.
            App.StartCheckifOnline(stackToolbarColor, this);
        }
        private async void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            // Every "Status" change ends the loader shown by SaveCheckIn, whether the post
            // succeeded or failed.
            if (e.PropertyName.Equals("Status"))
            {
                await NavigationManager.Instance.StopLoader();
            }
            if (e.PropertyName.Equals("Status") && checkinModel.Status == true)
            {
                // Announces the check-in under "Checkin" before leaving the page.
                MessagingCenter.Send<CheckIn>(this, "Checkin");
                await NavigationManager.Instance.PopAsync();
                if (Device.RuntimePlatform == Device.iOS)
                {
                    await PopupNavigation.PushAsync(new iOSAlertPopup(AppResources.success_checkin), true);
                    await Task.Delay(1000);
                    await PopupNavigation.PopAllAsync(true);
                }
                DependencyService.Get<IToastMessage>().ShowLongAlert(AppResources.success_checkin);
                TopBarInfo.IsEnabled = true;
            }
            else if (e.PropertyName.Equals("Status") && checkinModel.Status == false)
            {
                // On failure the page stays open and the top bar is re-enabled so the user can
                // save again.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    await PopupNavigation.PushAsync(new iOSAlertPopup(AppResources.trylater_err_msg_), true);
                    await Task.Delay(1000);
                    await PopupNavigation.PopAllAsync(true);
                }
                DependencyService.Get<IToastMessage>().ShowLongAlert(AppResources.trylater_err_msg_);
                TopBarInfo.IsEnabled = true;          
            }

        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<CheckIn>(this, "Checkin");
        }

    }
}
