/*
 * Shows a map of shops around the device position or a place the user picks, and turns shop query
 * results into map pins. The constructor loads the client logos, starts a position fix and, when
 * online, wires up the map, the place search bar and the MessagingCenter subscriptions. A position
 * from the geolocator, a chosen place or a long press is stored in
 * CentralDataManager.Instance.ShopsData.CurrentLocation, reverse-geocoded by updateCurrentLocation
 * and drawn through ManagePins. Near-me, saved, advanced and store-code searches all build a
 * SearchQueryData and pass it to viewModel.ResultListCommand; the view model's "Success"
 * notification then reaches ViewModel_PropertyChanged, which calls PopulateShops to rebuild the
 * pins. Screens share state through ShopsData: a record number and displaying count of -1 mean "no
 * current result", and the saved page name decides what OnAppearing redraws.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Rg.Plugins.Popup.Extensions;
using BelteNex.Controls;
using BelteNex.Helpers;
using BelteNex.ModelClasses;
using BelteNex.Popup;
using BelteNex.Services;
using BelteNex.Services.APIServices;
using BelteNex.Services.Data;
using BelteNex.Services.ModelClasses;
using BelteNex.Services.Models;
using BelteNex.Services.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Device = Xamarin.Forms.Device;
using Position = Xamarin.Forms.Maps.Position;
using static BelteNex.Controls.TopMenuBar;
using static BelteNex.Controls.BottomMenuBar;

namespace BelteNex
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Last position taken from the geolocator, a chosen place or a long press. It is copied
        /// into ShopsData.CurrentLocation. When geolocation is off, the previous value is stored
        /// again; on a first run that is (0,0), which OnRefresh and TDLinxCaltaviaSearch treat as
        /// having no location.
        /// </summary>
        Position _myPosition;
        readonly string GooglePlacesApiKey = "YOUR_GOOGLE_PLACES_API_KEY";
        /// <summary>
        /// Pin labels that mark the two kinds of location pin in ManagePins. LOCATION_LABEL marks a
        /// device fix and CUSTOM_LOCATION_LABEL marks a chosen place. The first contains the second
        /// as a substring, so the custom-pin test there must also exclude LOCATION_LABEL.
        /// </summary>
        const string LOCATION_LABEL = "ic_location_red";
        const string CUSTOM_LOCATION_LABEL = "ic_location";
        /// <summary>
        /// Runs the shop queries. IsEventBound records that ViewModel_PropertyChanged is already
        /// attached, so the search methods attach it at most once. OnAppearing may swap in a stored
        /// instance, and ClearMapIconsAndResultList recreates it when null.
        /// </summary>
        ResultListViewModel viewModel = null;
        /// <summary>
        /// Kept as one instance so the same recognizer can be removed from stackStoreInfo by
        /// reference when the page goes offline and added back when it comes online.
        /// </summary>
        readonly TapGestureRecognizer storeTDLinxTap = new TapGestureRecognizer();
        /// <summary>
        /// Connectivity snapshot taken in the constructor, onPageRefresh and OnSavedQueriesClick.
        /// It gates near-me, check-in history, OnAppearing and the loader stop in FetchLocation.
        /// </summary>
        bool onLineStatus;
        public Action<object> searchAction { get; set; }
        public Action<object> shopsAction { get; set; }

        /// <summary>
        /// Set when master data has loaded, either in the LoadAppData callback or from
        /// AppConstants.SettingsResponse in FetchLocation. Together with locationFound it lets
        /// whichever of the two finishes last stop the loader.
        /// </summary>
        bool dataInitialised;
        bool locationFound;
        /// <summary>
        /// True when the current position came from a chosen place or a long press. It picks the
        /// pin label and decides which location pins ReInitPinsFromSource keeps.
        /// </summary>
        bool isCustomLocation;
        TDLoader tDLoader;
        /// <summary>
        /// One static client, shared by both logo downloads.
        /// </summary>
        static readonly HttpClient _client = new HttpClient();

        IMasterDataService service;

        /// <summary>
        /// Shop of the most recently tapped marker; the directions tap reads its coordinates for
        /// the destination.
        /// </summary>
        ShopInfo markerShopInfo;
        /// <summary>
        /// True while the store detail panel is open; the back button and the close handlers clear
        /// it.
        /// </summary>
        bool isStoreDetails;

        bool pageInitialised;
        /// <summary>
        /// Store code of the shop in the detail panel, passed to StoreDetailInfo when the panel is
        /// tapped.
        /// </summary>
        string currentShopTDLinx;
        string CurrentLanguageShort;
        string _userID;
        /// <summary>
        /// Scratch position overwritten by PrepareShopPins for each shop in turn.
        /// </summary>
        Position position;

        /// <summary>
        /// When true, OnRefresh asks for 5 records instead of 100. listviewSelected sets it after a
        /// place is chosen and OnNearMeClick clears it.
        /// </summary>
        bool recordCountFlag;
        /// <summary>
        /// Set just before listviewSelected writes the chosen description into the search bar, so
        /// the TextChanged that follows takes the closing branch instead of opening suggestions
        /// again.
        /// </summary>
        bool isCustomLocationSelected;
        /// <summary>
        /// Latest place-search result applied by Search_Bar_PlacesRetrieved.
        /// Search_Bar_TextChangedAsync reads it to detect an empty result.
        /// </summary>
        AutoCompleteResult autoCompleteResults;

        string oldTextValue = "";
        string newTextValue = "";
        /// <summary>
        /// Debounce token. Each place result replaces and cancels the previous source, so only a
        /// result left alone for one second is shown.
        /// </summary>
        CancellationTokenSource throttleCts = new CancellationTokenSource();


        #region CaltaviaSearch

        /// <summary>
        /// Settings snapshot. OnRefresh, ToggleSearchMode and TDLinxCaltaviaSearch reload it before
        /// use, while CaltaviaSearchDoneTapped reads countryVal from whatever was loaded last.
        /// </summary>
        protected SettingsResponse RootSettings;
        DataAreaViewModel dataAreaViewModel;
        DefaultCriteriaViewModel defaultCriteriaViewModel;
        CaltaviaSearchPicklistViewModel caltaviaSearchPicklistViewModel;
        /// <summary>
        /// True after a long press chose a custom location and until the locate button is used.
        /// While true, updateCurrentLocation restores the top bar and hides the suggestion list.
        /// </summary>
        bool isLongPressForCustomLocation = false;
        /// <summary>
        /// Marks that the current query came from the store-code search. ManagePins then opens the
        /// result's panel, and ViewModel_PropertyChanged shows a different message for an empty
        /// result. Most other actions clear it.
        /// </summary>
        bool isCaltaviaSearchDone;
        bool isCaltaviaSearchResult = false;
        /// <summary>
        /// Set when an empty place result arrives; once true, the empty-result branch in
        /// Search_Bar_TextChangedAsync is skipped.
        /// </summary>
        bool valuesAreThere;
        /// <summary>
        /// Connectivity read only in the constructor, to choose between the remote logo and the
        /// copy on disk.
        /// </summary>
        bool isOnline;
        #endregion

        [Obsolete("Ignore this message!")]

        public MainPage()
        {
            InitializeComponent();
            // The view model and its handler are set up before any search can run. IsEventBound is
            // raised so later searches do not attach a second handler.
            this.viewModel = new ResultListViewModel();
            this.viewModel.PropertyChanged += ViewModel_PropertyChanged;
            this.viewModel.IsEventBound = true;
            defaultCriteriaViewModel = new DefaultCriteriaViewModel(null);
            tDLoader = new TDLoader();
            NavigationPage.SetHasNavigationBar(this, false);
            // SetupMapAndPage, called further down, decides from this value whether to wire the
            // map and search bar.
            this.onLineStatus = App.CheckIfInternet();
            // results_list holds the place predictions; picking one is handled in
            // listviewSelected.
            results_list.ItemSelected += listviewSelected;
            var ClientID = MySettings.ClientID;
            isOnline = App.CheckIfInternet();

            // Only the display width is used below to choose the logo size tags, and it is
            // compared against the fixed thresholds in the size methods.
            var deviceInfo = DeviceDisplay.MainDisplayInfo;

            // Both platform branches choose size tags, build URLs ending in /<client
            // id>/logo_<tag>.png and /<client id>/login_<tag>.png, and start the downloads without
            // awaiting them. Offline, the top bar reads MainPageLogo.png, the copy a previous
            // successful download left on disk.
            if (DeviceInfo.Platform.ToString() == "iOS")
            {
                string PictureSizeForSignInPage = string.Empty;
                string PictureSize = IOSPictureSizeCalculation(deviceInfo.Height, deviceInfo.Width);
                string imagePath = "https://assets.example/tdm/" + MySettings.ClientID.ToString() + "/logo_" + PictureSize + ".png";
                DownloadMainPageLogo(imagePath);
                if (isOnline)
                {
                    TopBarInfo.ClientLogo = imagePath;
                }
                else
                {
                    TopBarInfo.ClientLogo = ImageService.GetFromDisk("MainPageLogo.png");
                }
                PictureSizeForSignInPage = IOSPictureSizeCalculationForSignInPage(deviceInfo.Height, deviceInfo.Width);
                DownloadSignInLogo("https://assets.example/tdm/" + MySettings.ClientID.ToString() + "/login_" + PictureSizeForSignInPage + ".png");
            }
            if (DeviceInfo.Platform.ToString() == "Android")
            {
                string PictureSizeForSignInPage = string.Empty;
                string PictureSize = AndroidPictureSizeCalculation(deviceInfo.Height, deviceInfo.Width);
                string imagePath = "https://assets.example/tdm/" + MySettings.ClientID.ToString() + "/logo_" + PictureSize + ".png";
                DownloadMainPageLogo(imagePath);
                if (isOnline)
                {
                    TopBarInfo.ClientLogo = imagePath;
                }
                else
                {
                    TopBarInfo.ClientLogo = ImageService.GetFromDisk("MainPageLogo.png");
                }
                PictureSizeForSignInPage = AndroidPictureSizeCalculationForSignInPage(deviceInfo.Height, deviceInfo.Width);
                DownloadSignInLogo("https://assets.example/tdm/" + MySettings.ClientID.ToString() + "/login_" + PictureSizeForSignInPage + ".png");
            }
            // Tapping the store panel shows the loader and opens the detail page for
            // currentShopTDLinx. SetupMapAndPage and onPageRefresh add this handler's recognizer
            // only while online.
            storeTDLinxTap.Tapped += async (s, e) =>
                    {
                        await NavigationManager.Instance.ShowLoader();
                        await NavigationManager.Instance.PushAsync(new StoreDetailInfo(currentShopTDLinx,false));
                    };
            // FetchLocation is async void and runs alongside SetupMapAndPage. Whichever of the
            // location fix and the data load completes second stops the loader.
            FetchLocation();
            SetupMapAndPage();
            // Only iOS gets the separate current-location button; on other platforms ManagePins
            // turns on the map's own user marker.
            currentLocationiOS.IsVisible = Device.RuntimePlatform == Device.iOS;
            // "RefreshPage" from App re-checks connectivity and rewires the page.
            // "RefreshPageFromSavedQueries" clears the pins and result lists.
            MessagingCenter.Subscribe<App>(this, "RefreshPage", onPageRefresh);
            MessagingCenter.Subscribe<SavedSearchQueries>(this, "RefreshPageFromSavedQueries", ClearMapIconsAndResultList);
            pageInitialised = true;
            _userID = MySettings.UserID.ToString();
            ((App)Application.Current).NextPageName = TDPageNames.MainPage;
            RootSettings = CentralDataManager.Instance.SettingsData.GetSettings();
            MessagingServiceForCaltaviaSearch();
        }

        /// <summary>
        /// Chooses the sign-in logo tag from the width alone, with a single threshold: 640 or less
        /// gives "192_54" and anything wider, say 1242, gives "256_71".
        /// </summary>
        public string IOSPictureSizeCalculationForSignInPage(double height, double width)
        {
            string PictureSize = string.Empty;
            if (width <= 640)
            {
                PictureSize = "192_54";
            }
            else
            {
                PictureSize = "256_71";
            }
            return PictureSize;
        }

        /// <summary>
        /// Android sign-in logo tag from width. Widths up to 320 give "192_54", up to 480 give
        /// "256_71", and anything wider gives "384_106". For example 480 gives "256_71" and 1080
        /// gives "384_106".
        /// </summary>
        public string AndroidPictureSizeCalculationForSignInPage(double height, double width)
        {
            string PictureSize = string.Empty;
            if (width <= 240)
            {
                PictureSize = "192_54";
            }
            else if (width <= 320)
            {
                PictureSize = "192_54";
            }
            else if (width <= 480)
            {
                PictureSize = "256_71";
            }
            else if (width <= 640)
            {
                PictureSize = "384_106";
            }
            else
            {
                PictureSize = "384_106";
            }
            return PictureSize;
        }

        /// <summary>
        /// iOS top-bar logo tag from width in three tiers. For example 320 gives "60_60", 640 gives
        /// "120_120" and 641 or more gives "180_180".
        /// </summary>
        public string IOSPictureSizeCalculation(double height, double width)
        {
            string PictureSize = string.Empty;
            if (width <= 320)
            {
                PictureSize = "60_60";
            }
            else if (width <= 640)
            {
                PictureSize = "120_120";
            }
            else
            {
                PictureSize = "180_180";
            }
            return PictureSize;
        }

        /// <summary>
        /// Android top-bar logo tag in five width tiers: up to 240 "36_36", 320 "48_48", 480
        /// "72_72", 640 "96_96", then "144_144". For example 400 gives "72_72" and 720 gives
        /// "144_144".
        /// </summary>
        public string AndroidPictureSizeCalculation(double height, double width)
        {
            string PictureSize = string.Empty;
            if (width <= 240)
            {
                PictureSize = "36_36";
            }
            else if (width <= 320)
            {
                PictureSize = "48_48";
            }
            else if (width <= 480)
            {
                PictureSize = "72_72";
            }
            else if (width <= 640)
            {
                PictureSize = "96_96";
            }
            else
            {
                PictureSize = "144_144";
            }
            return PictureSize;
        }

        /// <summary>
        /// Reacts once the default criteria requested in OnAdvancedSearch have arrived (Status
        /// true). It stops the loader, opens the advanced search page and re-enables the top bar.
        /// </summary>
        [Obsolete("Ignore this message!")]
        private async void DefaultCriteriaViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Status") && this.defaultCriteriaViewModel.Status)
            {
                await NavigationManager.Instance.StopLoader();
                await NavigationManager.Instance.PushAsync(new AdvancedSearchLatest());
                TopBarInfo.IsEnabled = true;
            }
        }

        /// <summary>
        /// Resets the search state and both shop lists, stores -1 as record and displaying counts,
        /// and stores "AdvancedSearch" as the page name. It then calls OnAppearing, whose
        /// AdvancedSearch branch sees both counts at -1 and calls PopulateShops(false, true) to
        /// empty the shop pins. Offline, OnAppearing returns before that branch. The sender may be
        /// null; several callers pass null.
        /// </summary>
        void ClearMapIconsAndResultList(SavedSearchQueries sender)
        {
            if (viewModel == null)
            {
                viewModel = new ResultListViewModel();
            }
            isCaltaviaSearchDone = false;
            viewModel.IsSearchSelection = false;
            viewModel.SearchBarText = "";

            viewModel.Shops?.Clear();
            viewModel.SearchedShops?.Clear();
            CentralDataManager.Instance.ShopsData.ShopsByHierarchies = null;
            CentralDataManager.Instance.ShopsData.SaveRecordNumber(-1);
            CentralDataManager.Instance.ShopsData.SaveResultListViewModel(viewModel);
            CentralDataManager.Instance.ShopsData.SaveDisplayingCountNumber(-1);
            CentralDataManager.Instance.ShopsData.savePageName("AdvancedSearch");
            this.OnAppearing();
        }

        /// <summary>
        /// Re-reads connectivity and switches the page between its online and offline states.
        /// Online, it re-enables the map, rewires the search bar and map delegates, renews the
        /// subscriptions and fetches a new fix. Offline, it greys the page and drops the
        /// subscriptions.
        /// </summary>
        void onPageRefresh(App sender)
        {
            this.onLineStatus = App.CheckIfInternet();

            if (this.onLineStatus)
            {
                tdMap.IsEnabled = true;
                stackToolbarColor.BackgroundColor = Color.FromHex("#00F000");
                MainBottomMenu.SavedQueriesTextColor = Color.White; ;
                TopBarInfo.SearchlblTextColor = Color.White;
                MainBottomMenu.MainBackGroundColor = Color.Black;
                MainBottomMenu.NearMeBackTextColor = Color.White;
                MainBottomMenu.PrevCheckInTextColor = Color.White;
                TopBarInfo.SearchlblTextColor = Color.White;
                search_bar.ApiKey = GooglePlacesApiKey;
                search_bar.Type = PlaceType.Cities;
                // Removed before adding, so a page set up online keeps one of each handler.
                search_bar.PlacesRetrieved -= Search_Bar_PlacesRetrieved;
                search_bar.PlacesRetrieved += Search_Bar_PlacesRetrieved;
                search_bar.TextChanged -= Search_Bar_TextChangedAsync;
                search_bar.TextChanged += Search_Bar_TextChangedAsync;
                search_bar.MinimumSearchText = 2;
                search_bar.Keyboard = Keyboard.Text;
                // bindMapEvents assigns the map delegates with "=" and clears the navigation
                // button's recognizers first, so calling it again replaces the handlers instead of
                // adding to them.
                bindMapEvents();
                // Unsubscribing before subscribing leaves exactly one callback per message no
                // matter how often the page is refreshed. "SavedQueriesOn" is removed here but not
                // subscribed again.
                bindMessagingEvents(false);
                bindMessagingEvents();
                FetchLocation();
                // The store panel opens details only while online; the offline branch removes the
                // same recognizer, and it is removed here too so it is added once.
                stackStoreInfo.GestureRecognizers.Remove(storeTDLinxTap);
                stackStoreInfo.GestureRecognizers.Add(storeTDLinxTap);

            }
            else
            {
                tdMap.IsEnabled = false;
                stackToolbarColor.BackgroundColor = Color.Red;
                TopBarInfo.SearchlblTextColor = Color.FromHex("#b2b2b2");
                MainBottomMenu.MainBackGroundColor = Color.Gray;
                bindMessagingEvents(false);
                stackStoreInfo.GestureRecognizers.Remove(storeTDLinxTap);
            }

        }

        [Obsolete("Ignore this message!")]
        void SetupMapAndPage()
        {
            // The two alternatives together reduce to onLineStatus alone, so this setup runs
            // whenever the page is online.
            if ((!pageInitialised && this.onLineStatus) || (pageInitialised && this.onLineStatus))
            {
                this.service = ServiceFactory.CreateMasterDataService();
                // The callback marks data as loaded and stops the loader only if the location fix
                // already finished; otherwise FetchLocation stops it when the fix completes.
                this.service.LoadAppData(async () =>
                {
                    dataInitialised = true;
                    if (locationFound)
                    {
                        await NavigationManager.Instance.StopLoader();
                    }
                    else
                    {
                        new System.Threading.Timer(context =>
                        {
                        }).Change(5000, -1);
                    }

                });
                // ServicePointManager is process-wide, so this callback applies to every
                // connection that consults it, not just this page's. It accepts a server
                // certificate only when SslPolicyErrors is None.
                ServicePointManager.ServerCertificateValidationCallback = CertificateValidationCallBack;
                search_bar.ApiKey = GooglePlacesApiKey;
                search_bar.Type = PlaceType.Cities;
                search_bar.PlacesRetrieved += Search_Bar_PlacesRetrieved;
                search_bar.TextChanged += Search_Bar_TextChangedAsync;
                search_bar.MinimumSearchText = 2;
                bindMapEvents();
                bindMessagingEvents();

                // The panel tap is attached only in the online setup; the offline branch below
                // removes it.
                stackStoreInfo.GestureRecognizers.Add(storeTDLinxTap);
            }

            // Offline: the map is disabled, the address shows the not-available text, colours turn
            // grey and red, and the message handlers and panel tap are detached.
            if (!this.onLineStatus)
            {
                TopBarInfo.Address = AppResources.location_NA;
                tdMap.IsEnabled = false;
                TopBarInfo.SearchlblTextColor = Color.FromHex("#b2b2b2");
                MainBottomMenu.MainBackGroundColor = Color.Gray;
                stackToolbarColor.BackgroundColor = Color.Red;
                stackStoreInfo.GestureRecognizers.Remove(storeTDLinxTap);
                bindMessagingEvents(false);
            }
        }

        /// <summary>
        /// With true, subscribes "ApplyCriteria", which runs a saved or current search, and
        /// "ApplyFilter", which pops the list page and redraws pins from the current view model
        /// lists. With false, it removes both and also "SavedQueriesOn".
        /// </summary>
        internal void bindMessagingEvents(bool bindMessages = true)
        {
            if(bindMessages)
            {
                MessagingCenter.Subscribe<AdvancedSearchLatest>(this, "ApplyCriteria", async sender =>
                {
                    ExecuteSearchCriteria(false);
                });
                MessagingCenter.Subscribe<ShopsNearMeListPage>(this, "ApplyFilter", async sender =>
                {
                    await NavigationManager.Instance.PopAsync();
                    PopulateShops(false,false);
                });
            } else
            {
                MessagingCenter.Unsubscribe<AdvancedSearchLatest>(this, "ApplyCriteria");
                MessagingCenter.Unsubscribe<ShopsNearMeListPage>(this, "ApplyFilter");
                MessagingCenter.Unsubscribe<AdvancedSearchLatest>(this, "SavedQueriesOn");
            }
        }

        /// <summary>
        /// Any certificate policy error, such as a name mismatch or a broken chain, makes the
        /// callback return false and the connection fail.
        /// </summary>
        bool CertificateValidationCallBack(
       object sender,
       X509Certificate certificate,
       X509Chain chain,
       SslPolicyErrors sslPolicyErrors)
        {
            // If the certificate is a valid, signed certificate, return true.
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// The iOS location button clears results and fetches a new fix through
        /// OnClickCurrentLocationButtoniOS.
        /// </summary>
        async void OnCurrentLocate(object sender, EventArgs e)
        {
            OnClickCurrentLocationButtoniOS();
        }

        /// <summary>
        /// Runs the near-me search around the stored location, or reruns the saved search if the
        /// user chooses to. Results arrive later through ViewModel_PropertyChanged; any exception
        /// stops the loader and is logged. Both the success and the catch path end by closing the
        /// search panel.
        /// </summary>
        async void OnRefresh(object sender, EventArgs e)
        {

            try
            {
                
                SearchQueryData queryForResult = new SearchQueryData();
                viewModel.IsSearchSelection = false;
                viewModel.SearchBarText = "";
                var isSearch = false;
                // Unboxing CurrentLocation to Position throws when nothing has been stored yet.
                // The exception lands in the catch, which stops the loader.
                var LocPosition = (Position)CentralDataManager.Instance.ShopsData.CurrentLocation;
                var dataAreaList = CentralDataManager.Instance.SettingsData.GetDataAreasList();
                // Data areas whose id contains "1409". An empty match makes storeDataArea[0]
                // throw, which also ends in the catch.
                var storeDataArea = dataAreaList.Where(x => x.dataAreaId.Contains("1409")).ToList();

                // (0,0) counts as no location: the user is told to enable location, and the method
                // returns before the loader starts and before the panel is closed.
                if (LocPosition.Latitude == 0 && LocPosition.Longitude == 0)
                {
                    await DisplayAlert(AppResources.location_enable, AppResources.location_alert_desc, "Ok");
                    return;
                }

                // When a search context is stored, the user decides whether to rerun it (isSearch
                // true) or search near the location.
                if (CentralDataManager.Instance.ShopsData.GetCurrentSearchContext() != null)
                {
                    isSearch = await AskToRerunSavedSearch(isSearch);
                }

                await NavigationManager.Instance.ShowLoader();

                if (isSearch)
                {
                    ExecuteSearchCriteria(true);
                }
                else{
                    queryForResult.dataAreaId = Convert.ToInt32(storeDataArea[0].dataAreaId);
                    // The data area is switched only when the stored one differs from the matched
                    // id.
                    if (MySettings.DataAreaInfo != storeDataArea[0].dataAreaId)
                        UpdateDataArea();

                    RootSettings = CentralDataManager.Instance.SettingsData.GetSettings();
                    var criteria = new List<Services.ModelClasses.Criterion>();
                    queryForResult.latitude = LocPosition.Latitude;
                    queryForResult.longitude = LocPosition.Longitude;
                    queryForResult.distance = RootSettings.distance4ShopsNearMe;
                    queryForResult.recordFrom = 1;
                    // For example, after choosing a place recordCountFlag is true and 5 records
                    // are requested; from the near-me tab 100 are requested. The count is stored
                    // so PopulateShops can show "shown/total".
                    queryForResult.recordNumber = (recordCountFlag) ? 5 : 100;
                    CentralDataManager.Instance.ShopsData.SaveDisplayingCountNumber(queryForResult.recordNumber);
                    queryForResult.criteria = criteria;
                    viewModel.IsSearchSelection = false;
                    // Only starts the query; the pins are drawn when the view model raises
                    // "Success".
                    this.viewModel?.ResultListCommand(queryForResult);
                    if (!this.viewModel.IsEventBound)
                    {
                        this.viewModel.PropertyChanged += ViewModel_PropertyChanged;
                        this.viewModel.IsEventBound = true;
                    }
                }
            }
            catch (Exception ex)
            {      
                await NavigationManager.Instance.StopLoader();        
                Debug.WriteLine(ex.Message);
            }


            // Reached after both success and caught failure: the search panel closes and the top
            // bar returns.
            myStack1.IsVisible = false;
            TopBarInfo.IsVisible = true;
        }

        /// <summary>
        /// Returns true when the stored search should be rerun. On iOS a two-button alert decides.
        /// On Android, the action sheet's cancel text is "yes" and its destructive text is "no".
        /// "yes" clears the stored context and fields and returns the incoming value, which
        /// OnRefresh passes as false. "no" returns true, and any other result, including the third
        /// button, also returns true.
        /// </summary>
        private async Task<bool> AskToRerunSavedSearch(bool isSearch)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                isSearch = await AskToRerunSavedSearchByAlert(isSearch);
            }

            if (Device.RuntimePlatform == Device.Android)
            {
                string result = await DisplayActionSheet(AppResources.search, AppResources.yes, AppResources.no, AppResources.search_with_query);
                if (result == AppResources.yes)
                {
                    CentralDataManager.Instance.ShopsData.SaveCurrentSearchContext(null);
                    CentralDataManager.Instance.ShopsData.SaveCurrentSearchFields(null);
                }
                else if (result == AppResources.no)
                {
                    isSearch = true;
                }
                else
                {
                    return true;
                }
            }

            return isSearch;
        }

        /// <summary>
        /// "yes" drops the stored search context and fields so a plain near-me search follows; "no"
        /// keeps them and returns true so ExecuteSearchCriteria reruns them.
        /// </summary>
        private async Task<bool> AskToRerunSavedSearchByAlert(bool isSearch)
        {
            bool answer = await DisplayAlert(AppResources.search, AppResources.search_with_query, AppResources.yes, AppResources.no);

            if (answer)
            {
                CentralDataManager.Instance.ShopsData.SaveCurrentSearchContext(null);
                CentralDataManager.Instance.ShopsData.SaveCurrentSearchFields(null);
            }
            else
            {
                isSearch = true;
            }

            return isSearch;
        }

        /// <summary>
        /// Creates the data area view model on first use, then stores the first id containing
        /// "1409" in MySettings and the app properties and runs the update command. The [0] index
        /// expects at least one match; an empty list throws to the caller.
        /// </summary>
        private void UpdateDataArea()
        {
            if (dataAreaViewModel == null)
            {
                dataAreaViewModel = new DataAreaViewModel(null);
            }
            var dataAreaList = CentralDataManager.Instance.SettingsData.GetDataAreasList();

            if (dataAreaList != null)
            {
                MySettings.DataAreaInfo = dataAreaList.Where(x => x.dataAreaId.Contains("1409")).ToList()[0].dataAreaId;
                Application.Current.Properties["dataAreaId"] = MySettings.DataAreaInfo;
                dataAreaViewModel.DataAreaID = MySettings.DataAreaInfo;
                dataAreaViewModel.UpdateDataAreaCommand?.Invoke();
            }
        }

        /// <summary>
        /// With isSearch true, reruns the current search context and names the page "Shops near
        /// me". With false, takes the saved query once, clearing it, and falls back to the current
        /// context. In that case it also marks the view model as an advanced search. A null
        /// criteria object returns before the loader shows.
        /// </summary>
        private async Task ExecuteSearchCriteria(bool isSearch = true)
        {
            SearchQueryData searchCriteria;

            if (isSearch)
            {
            	searchCriteria = CentralDataManager.Instance.ShopsData.GetCurrentSearchContext();
            	CentralDataManager.Instance.ShopsData.savePageName("Shops near me"); 
            }            
            else
            {
                searchCriteria = CentralDataManager.Instance.ShopsData.GetSavedQueryData();
                // Clearing the saved query makes it one-shot, so the next "ApplyCriteria" falls
                // back to the current context.
                CentralDataManager.Instance.ShopsData.SaveSavedQueryData(null);
                if (searchCriteria == null)
                {
                    searchCriteria = CentralDataManager.Instance.ShopsData.GetCurrentSearchContext();
                }
                viewModel.IsSearch = true;
                viewModel.IsShopsNearMe = false;
                viewModel.IsSearchSelection = false;
                viewModel.SearchBarText = "";
            }


            if (searchCriteria == null) return;

            await NavigationManager.Instance.ShowLoader();

            // Old results are cleared before the new query so stale pins are not mixed with the
            // new ones.
            resetShopsListContext();

            var location = (Position)CentralDataManager.Instance.ShopsData.CurrentLocation;

            // The criteria object is changed in place: its coordinates become the current
            // location, whichever location the search was saved with.
            searchCriteria.latitude = location.Latitude;
            searchCriteria.longitude = location.Longitude;
            // The maximum record count goes through Convert.ToInt16, so a configured value above
            // 32767 would throw an OverflowException here.
            searchCriteria.recordNumber = Convert.ToInt16(CentralDataManager.Instance.SettingsData.GetMaxRecordCount().ToString());
            CentralDataManager.Instance.ShopsData.SaveDisplayingCountNumber(searchCriteria.recordNumber);

            this.viewModel?.ResultListCommand(searchCriteria);
            if (this.viewModel != null && !this.viewModel.IsEventBound)
            {
                this.viewModel.PropertyChanged += ViewModel_PropertyChanged;
                this.viewModel.IsEventBound = true;
            }            
        }

        /// <summary>
        /// Empties both shop lists and the hierarchy shops and sets the record number to -1. The
        /// displaying count is left alone; callers that need it at -1 set it themselves.
        /// </summary>
        void resetShopsListContext()
        {
            viewModel.IsSearchSelection = false;
            viewModel.SearchBarText = "";
            viewModel.Shops?.Clear();
            viewModel.SearchedShops?.Clear();
            CentralDataManager.Instance.ShopsData.ShopsByHierarchies = null;
            CentralDataManager.Instance.ShopsData.SaveRecordNumber(-1);
        }

        /// <summary>
        /// Opens the search panel in place of the top bar. In place-search mode it also shows the
        /// place stack and hides the suggestion overlay when the last result had no places. On iOS
        /// the bar gets a fixed width, and the iOS location button is hidden while suggestions are
        /// listed.
        /// </summary>
        async void OnDropdownButton(object sender, TappedEventArgs e)
        {

            
            if (!stackCaltavia.IsVisible)
            {
                TopBarInfo.IsVisible = false;
                myStack1.IsVisible = true;
                

                if (!stackGoogle.IsVisible)
                {
                    stackGoogle.IsVisible = true;
                }
                if (autoCompleteResults != null)
                {
                    if (autoCompleteResults?.AutoCompletePlaces != null)
                    {
                        if (autoCompleteResults?.AutoCompletePlaces.Count <= 0)
                        {
                            absol.IsVisible = false;
                        }
                    }
                }
            }
            else
            {
                TopBarInfo.IsVisible = false;
                myStack1.IsVisible = true;

            }
            if (Device.OS == TargetPlatform.iOS)
            {
            	search_bar.WidthRequest = 350;
            }
            if (results_list.IsVisible)
            {
                currentLocationiOS.IsVisible = false;
            }
        }

        /// <summary>
        /// Opens the advanced search page. If the default criteria are not cached yet, it first
        /// requests them and leaves the push to DefaultCriteriaViewModel_PropertyChanged. The top
        /// bar is re-enabled at the end of either path, even while the request is still running.
        /// </summary>
        [Obsolete("Ignore this message!")]
        public async void OnAdvancedSearch(object sender, TopbarEventArgs e)
        {
            isCaltaviaSearchDone = false;
            try
            {
                if (CentralDataManager.Instance.ShopsData.DefaultCriteria == null)
                {
                    await NavigationManager.Instance.ShowLoader();
                    defaultCriteriaViewModel.GetDefaultCriteriaListCommand?.Invoke();
                    defaultCriteriaViewModel.PropertyChanged += DefaultCriteriaViewModel_PropertyChanged;
                }
                else
                {
                    await NavigationManager.Instance.ShowLoader();

                    await NavigationManager.Instance.PushAsync(new AdvancedSearchLatest());
                    await NavigationManager.Instance.StopLoader();

                }
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.ToString());
                this.TopBarInfo.IsEnabled = true;
                await NavigationManager.Instance.StopLoader();
            }
            this.TopBarInfo.IsEnabled = true;
        }

        /// <summary>
        /// The top bar is disabled while the menu popup is being pushed and re-enabled whether the
        /// push succeeds or throws.
        /// </summary>
        public async void OnMenuClicked(object sender, TopbarEventArgs e)
        {
            try
            {
                TopBarInfo.IsEnabled = false;
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new ShortMenuPage());
                TopBarInfo.IsEnabled = true;
            }
            catch (Exception)
            {
                TopBarInfo.IsEnabled = true;
            }
        }

        /// <summary>
        /// Near-me tab: does nothing offline, and shows an alert (not awaited) while master data is
        /// still loading. Otherwise it highlights the tab, clears the store-code state and sets
        /// recordCountFlag false, so OnRefresh requests 100 records.
        /// </summary>
        protected async void OnNearMeClick(object sender, MainEventArgs e)
        {
            if (!this.onLineStatus)
                return;

            if (!(CentralDataManager.Instance.SettingsData.GetIsDataLoaded()))
            {
                DisplayAlert("Alert", "Data loading", "Ok");
                return;
            }

            MainBottomMenu.NearMeIconVisibility = true;
            MainBottomMenu.NearMeBackTextColor = Color.FromHex("#62F662");

            MainBottomMenu.SavedQueriesIconVisibility = false;
            MainBottomMenu.SavedQueriesTextColor = Color.White;

            MainBottomMenu.PrevCheckinIconVisibility = false;
            MainBottomMenu.PrevCheckInTextColor = Color.White;
            isCaltaviaSearchDone = false;
            recordCountFlag = false;
            OnRefresh(sender, e);
        }

        /// <summary>
        /// Saved-queries tab: refreshes connectivity but does not stop when offline. It clears the
        /// clicked flag that OnAppearing checks, so returning to this page does not reopen the
        /// popup again, then shows the loader and pushes the saved queries popup.
        /// </summary>
        protected async void OnSavedQueriesClick(object sender, MainEventArgs e)
        {
            isCaltaviaSearchDone = false;
            onLineStatus = App.CheckIfInternet();
            MainBottomMenu.NearMeIconVisibility = false;
            MainBottomMenu.NearMeBackTextColor = Color.White;

            MainBottomMenu.SavedQueriesIconVisibility = true;
            MainBottomMenu.SavedQueriesTextColor = Color.FromHex("#62F662");

            MainBottomMenu.PrevCheckinIconVisibility = false;
            MainBottomMenu.PrevCheckInTextColor = Color.White;

            CentralDataManager.Instance.SettingsData.SaveClickedSavedQueries(false);
            await NavigationManager.Instance.ShowLoader();
            await Rg.Plugins.Popup.Services.PopupNavigation.PushAsync(new SavedSearchQueries());
        }

        /// <summary>
        /// Check-in history tab: does nothing offline. The bottom menu is disabled while the
        /// history page is pushed and re-enabled after the push returns.
        /// </summary>
        protected async void OnPrevCheckinClick(object sender, MainEventArgs e)
        {
            if (!this.onLineStatus)
                return;
            this.MainBottomMenu.IsEnabled = false;

            MainBottomMenu.NearMeIconVisibility = false;
            MainBottomMenu.NearMeBackTextColor = Color.White;

            MainBottomMenu.SavedQueriesIconVisibility = false;
            MainBottomMenu.SavedQueriesTextColor = Color.White;

            MainBottomMenu.PrevCheckinIconVisibility = true;
            MainBottomMenu.PrevCheckInTextColor = Color.FromHex("#62F662");

            await NavigationManager.Instance.PushAsync(new CheckInHistoryByUser(MySettings.UserID.ToString()));
            this.MainBottomMenu.IsEnabled = true;
        }

        /// <summary>
        /// With an empty store-code field, closes the search panel and restores the top bar. With
        /// text present, it only clears the field, so a second tap closes the panel. Either way an
        /// open store detail panel is closed as well.
        /// </summary>
        public async void OnCloseButtonClick(object sender, EventArgs e)
        {
            tdMap.ClearMarkerHighlight();
            DisplayLocationiOSButton(true);
            MainBottomMenu.IsVisible = true;
            if (string.IsNullOrEmpty(entryCaltaviaSearch.Text))
            {
                myStack1.IsVisible = false;
                TopBarInfo.IsVisible = true;
                entryCaltaviaSearch.Text = "";
                this.popupLoadingView.IsVisible = false;
            }
            else
            {
                entryCaltaviaSearch.Text = string.Empty;
                this.popupLoadingView.IsVisible = false;
            }

            if (actIndBackground.IsVisible)
            {
                actIndBackground.IsVisible = false;
                MainBottomMenu.IsVisible = true;
                isStoreDetails = false;
            }
        }

        void bindMapEvents()
        {
            // The locate button leaves long-press mode, clears store-code results, pins, counters
            // and lists, then shows the loader and fetches a new fix.
            tdMap.OnLocationButtonClick = async (src, e) =>
            {
                isLongPressForCustomLocation = false;
                isCaltaviaSearchDone = false;
                ClearPinsAndRecordNumberForCaltaviaSearch();
                ClearMapIconsAndResultList(null);
                await NavigationManager.Instance.ShowLoader();
                FetchLocation();
            };
            // When the map asks for the store popup to close, the panel is hidden, the bottom menu
            // returns and the marker highlight is cleared, on both platforms.
            tdMap.ClearStoreDetailInfoPopup = () =>
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    if (actIndBackground.IsVisible)
                    {
                        actIndBackground.IsVisible = false;
                        MainBottomMenu.IsVisible = true;
                        isStoreDetails = false;
                        tdMap.ClearMarkerHighlight();
                    }
                }
                else if (Device.RuntimePlatform == Device.iOS)
                {
                    if (actIndBackground.IsVisible)
                    {
                        actIndBackground.IsVisible = false;
                        MainBottomMenu.IsVisible = true;
                        isStoreDetails = false;
                        tdMap.ClearMarkerHighlight();
                    }
                }
            };
            // A long press is ignored while the store-code search is shown. Otherwise it closes
            // the suggestion list and makes the pressed point the custom location through
            // updateLocationOnMapTap.
            tdMap.CustomLocationLongPress = (tapAndHoldPosition) =>
            {
                if (!stackCaltavia.IsVisible)
                {
                    stackGoogle.IsVisible = false;
                    results_list.ItemsSource = null;
                    results_list.IsVisible = false;
                    TopBarInfo.IsVisible = true;
                    DisplayLocationiOSButton(true);
                    isLongPressForCustomLocation = true;
                    updateLocationOnMapTap(tapAndHoldPosition);
                }
            };
            // A marker tap centres on the store, keeping the current zoom radius, and fills and
            // slides in the detail panel. The slide animation is not awaited. The tapped shop and
            // its code are kept for the directions and detail taps.
            tdMap.OnMarkerPinClick = shopInfo =>
            {
                if (shopInfo == null) { return; }
                // Store coordinates are stored as text with '.' decimals; parsing with en-US makes
                // "52.37" read correctly on devices whose culture uses ',' as the decimal
                // separator.
                var nfi = new CultureInfo("en-US");

                var MoveToCoordinate = new Position(double.Parse(shopInfo.storeLatitude, nfi), double.Parse(shopInfo.storeLongitude, nfi));
                tdMap.MoveToRegion(MapSpan.FromCenterAndRadius(MoveToCoordinate,tdMap.VisibleRegion.Radius));
                markerShopInfo = shopInfo;
                isStoreDetails = true;
                MainBottomMenu.IsVisible = false;
                actIndBackground.IsVisible = true;
                actIndBackground.TranslateTo(0, 0, 2000, Easing.CubicInOut);
                lblTDLinx.Text = "TDLinx: " + shopInfo.TDLInx;
                lblShopName.Text = shopInfo.storeName;
                lblDistance.Text = shopInfo.distance.ToString() + " " + AppResources.meters;
                currentShopTDLinx = shopInfo.TDLInx;
            };

            // A new recognizer is made on each bind, and the navigation button's recognizers are
            // cleared first, so only one directions handler exists.
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += async (s, e) =>
            {
                var originCoord = (Position)CentralDataManager.Instance.ShopsData.CurrentLocation;
                if (Device.RuntimePlatform == Device.Android)
                {
                   // The origin is formatted with the current culture and ',' is then replaced by
                   // '.', so 52,37 becomes 52.37 in the URL. The destination uses the stored store
                   // strings unchanged.
                   Device.OpenUri(new Uri(string.Format("http://maps.google.com/?saddr=" + originCoord.Latitude.ToString().Replace(",", ".") + "," + originCoord.Longitude.ToString().Replace(",", ".") + "&daddr=" + markerShopInfo.storeLatitude + "," + markerShopInfo.storeLongitude)));
                }
                if (Device.RuntimePlatform == Device.iOS)
                {
                    Device.OpenUri(new Uri(string.Format("http://maps.google.com/?saddr=" + originCoord.Latitude.ToString().Replace(",", ".") + "," + originCoord.Longitude.ToString().Replace(",", ".") + "&daddr=" + markerShopInfo.storeLatitude + "," + markerShopInfo.storeLongitude)));
                }
            };

            btnNavigation.GestureRecognizers.Clear();
            btnNavigation.GestureRecognizers.Add(tapGestureRecognizer);
        }

        /// <summary>
        /// Returns true on both paths, so the hardware back button never leaves this page; when the
        /// store panel is open, it closes the panel first.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (isStoreDetails)
            {
                actIndBackground.IsVisible = false;
                MainBottomMenu.IsVisible = true;
                isStoreDetails = false;
                tdMap.ClearMarkerHighlight();
                return true;
            }
            return true;
        }

        /// <summary>
        /// Runs on each appearance and when called directly by ClearMapIconsAndResultList. It
        /// reopens saved queries if that flag is set, applies the stored language and, when online,
        /// redraws according to the stored page name.
        /// </summary>
        protected override async void OnAppearing()
        {

            if (CentralDataManager.Instance.SettingsData.getSavedQueriesClicked())
            {
                await NavigationManager.Instance.PopAsync();
                OnSavedQueriesClick(null, null);
            }

            if (!tdMap.IsFocused)
            {
                tdMap.Focus();
            }

            // A stored short language code, such as "en", becomes the culture used by
            // AppResources.
            if (Application.Current.Properties.ContainsKey("CurrentLanguageShort"))
            {
                CurrentLanguageShort = Application.Current.Properties["CurrentLanguageShort"].ToString();
                Plugin.Multilingual.CrossMultilingual.Current.CurrentCultureInfo = new CultureInfo(CurrentLanguageShort);
                AppResources.Culture = Plugin.Multilingual.CrossMultilingual.Current.CurrentCultureInfo;
            }

            // Offline, nothing below runs, so the pins and lists keep their current state.
            if (!this.onLineStatus)
                return;

            if (CentralDataManager.Instance.ShopsData.CurrentLocation == null)
                FetchLocation();

            // Coming back from hierarchies, a stored view model with results is restored and
            // drawn. Both counts at -1 means the result was cleared, so the pins are emptied
            // instead.
            if (CentralDataManager.Instance.ShopsData.GetPageName()== "Hierarchies")
            {
                isCaltaviaSearchDone = false;

                if (CentralDataManager.Instance.ShopsData.ShopsByHierarchies != null)
                {             
                    // ShopsByHierarchies is cleared before PopulateShops runs; PopulateShops
                    // called without arguments reads the restored view model's lists, not the
                    // hierarchy collection.
                    viewModel = CentralDataManager.Instance.ShopsData.GetResultListViewModel();                    
                    CentralDataManager.Instance.ShopsData.ShopsByHierarchies = null;
                    PopulateShops();
                }
                else if(CentralDataManager.Instance.ShopsData.GetRecordNumber()==-1 && CentralDataManager.Instance.ShopsData.GetDisplayingCountNumber()==-1)
                {
                    resetShopsListContext();
                    PopulateShops(false, true);
                }
            }

            if (CentralDataManager.Instance.ShopsData.GetPageName() == "AdvancedSearch")
            {
                isCaltaviaSearchDone = false;

                if (CentralDataManager.Instance.ShopsData.GetRecordNumber() == -1 && CentralDataManager.Instance.ShopsData.GetDisplayingCountNumber() == -1)
                {
                    resetShopsListContext();
                    PopulateShops(false, true);
                }
            }
            else if (viewModel.SearchedShops != null)
                this.PopulateShops();
            base.OnBackButtonPressed();
        }

        /// <summary>
        /// Subscriptions are dropped only when the next page is the saved queries page.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (((App)Application.Current).NextPageName == TDPageNames.SavedQueries)
            {
                bindMessagingEvents(false);
            }           
        }

        /// <summary>
        /// Rebuilds the map pins from the current ones plus an optional new location pin or a new
        /// shop list, then zooms to the current location. Current pins are split three ways: shop
        /// pins (those with a TDLinx), custom location pins and device location pins. Any
        /// exception, including one from an empty pin list, is only logged.
        /// </summary>
        void ManagePins(bool removeCustom = false, bool removeLocation = false, BelteNexMapPin newPin = null, IList<BelteNexMapPin> newPins = null)
        {
            try
            {                
                var sPins = tdMap.ShopPins.Where(S => !string.IsNullOrEmpty(S.TDLinx)).ToList();                
                var cPins = tdMap.ShopPins.Where(S => string.IsNullOrEmpty(S.TDLinx)).ToList();
                // The exclusion keeps device pins out of the custom group, because LOCATION_LABEL
                // itself contains CUSTOM_LOCATION_LABEL.
                var cPinsCustom = cPins.Where(S => S.Label.Contains(CUSTOM_LOCATION_LABEL) && !S.Label.Contains(LOCATION_LABEL)).ToList();
                cPins = cPins.Where(S => S.Label.Contains(LOCATION_LABEL)).ToList();
                ReInitPinsFromSource(removeCustom, removeLocation, newPin, newPins, sPins, cPins, cPinsCustom);                
                var position = (Position)CentralDataManager.Instance.ShopsData.CurrentLocation;
                tdMap.VerticalOptions = LayoutOptions.FillAndExpand;
                // On iOS the map's own user marker is turned off.
                tdMap.IsShowingUser = Device.RuntimePlatform != Device.iOS;

                // The zoom uses the last pin added, which ReInitPinsFromSource makes the last shop
                // whenever shops exist. With no pins at all this index throws, and the catch skips
                // the zoom.
                var nPin = tdMap.Pins[tdMap.Pins.Count - 1] as BelteNexMapPin;
                double defaultDistanceInKilometers = 2;
                if (nPin.TDLinx != null)
                {
                    // For example, if the last shop is 1.5 km from the current location the radius
                    // is 1.5 km; if the last pin is a location pin (no TDLinx) the default 2 km is
                    // used.
                    defaultDistanceInKilometers = DistanceBetween2Locations(nPin.Position.Latitude, nPin.Position.Longitude, position.Latitude, position.Longitude);
                }
                
                tdMap.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(position.Latitude, position.Longitude), Distance.FromKilometers(defaultDistanceInKilometers)));
                DisplayLocationiOSButton(true);

                // After a store-code search the result's detail panel opens by itself. Every pass
                // uses the first pin that carries ShopInfo, so with the single record that search
                // asks for, the panel shows that store.
                if (isCaltaviaSearchDone)
                {
                    foreach (var item in tdMap.ShopPins)
                    {
                        if(item.ShopInfo != null)
                        {
                            var shopInfo = tdMap.ShopPins.FirstOrDefault(x => x.ShopInfo != null).ShopInfo;
                            tdMap.OnMarkerPinClick(shopInfo);
                        }
                    }                   
                }
                else
                {
                    actIndBackground.IsVisible = false;
                    MainBottomMenu.IsVisible = true;
                    isStoreDetails = false;
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        

        /// <summary>
        /// Clears both pin collections and adds back, in order, the custom pins, the device pins,
        /// the new location pin and the shops. Shops come last, so ManagePins reads a shop as the
        /// last pin. A non-null newPins, even an empty one, replaces the old shop pins; otherwise
        /// the old shop pins are kept.
        /// </summary>
        void ReInitPinsFromSource(bool removeCustom, bool removeLocation, BelteNexMapPin newPin, IList<BelteNexMapPin> newPins, List<BelteNexMapPin> shopPins, List<BelteNexMapPin> locPins, List<BelteNexMapPin> cusLocPins)
        {            
            tdMap.Pins.Clear();
            tdMap.ShopPins.Clear();
            // Custom pins survive in two cases. One is a shop redraw (neither remove flag) while a
            // custom location is active. The other is a new device fix (removeLocation) while no
            // custom location is active. For example, updateCurrentLocation after a device fix
            // calls ManagePins(false, true, pin): custom pins stay and the old device pin is
            // replaced. After a chosen place it calls ManagePins(true, false, pin): old custom
            // pins go and device pins stay.
            if ((!removeCustom && !removeLocation && isCustomLocation) || (!removeCustom && removeLocation && !isCustomLocation))
            {
                PopulatePins(cusLocPins);
            }
            if (!removeLocation && locPins.Count > 0)
            {
                PopulatePins(locPins);
            }

            if (newPin != null)
            {
                tdMap.Pins.Add(newPin);
                tdMap.ShopPins.Add(newPin);
            }

            if (newPins == null && shopPins != null && shopPins.Count > 0)
            {
                PopulatePins(shopPins);
            }
            else if (newPins != null)
            {
                PopulatePins(newPins.ToList());
            }
        }

        /// <summary>
        /// Adds each pin to both Pins and ShopPins so the two collections stay in step; ManagePins
        /// reads ShopPins while the map draws Pins.
        /// </summary>
        void PopulatePins(List<BelteNexMapPin> pins)
        {
            foreach (var pin in pins)
            {
                tdMap.Pins.Add(pin);
                tdMap.ShopPins.Add(pin);
            }
        }


        //function to calculate distance between 2 coordinates
        public static double DistanceBetween2Locations(double lat1, double long1, double lat2, double long2)
        {
            double rad = 40000; // earth circumference in kilometers
            double p1Radian = DegreesToRadians(lat1);
            double l1Radian = DegreesToRadians(long1);

            double p2Radian = DegreesToRadians(lat2);
            double l2Radian = DegreesToRadians(long2);


            // The longitude gap is folded to at most π, so 179° and -179° are treated as 2° apart
            // rather than 358°.
            double dl = Math.Abs(l1Radian - l2Radian);

            if (dl > Math.PI)
                dl = 2 * Math.PI - dl;

            double angle = Math.Acos(Math.Sin(p2Radian) * Math.Sin(p1Radian)
              + Math.Cos(p2Radian) * Math.Cos(p1Radian) * Math.Cos(dl));

            double dist = (rad) * angle / (2 * Math.PI);


            return dist;

        }

        private static double DegreesToRadians(double degrees)
        {
            return degrees * Math.PI / 180;
        }

        /// <summary>
        /// Resolves a picked prediction into coordinates with Places.GetPlace. A place with
        /// non-zero coordinates becomes the custom location: it is stored, geocoded and pinned, and
        /// a near-me search limited to 5 records runs around it. The panel then closes and the
        /// search text shows the chosen description.
        /// </summary>
        async void listviewSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
                return;

            var prediction = (AutoCompletePrediction)e.SelectedItem;

            // Clearing the selection raises ItemSelected again with null, which returns at the
            // top; it also allows the same row to be picked again.
            results_list.SelectedItem = null;

            var place = await Places.GetPlace(prediction.Place_ID, GooglePlacesApiKey);


            if (place != null)
            {
                _myPosition = new Position(place.Latitude, place.Longitude);

                // Both coordinates must be non-zero. A place on the equator or the prime meridian
                // only moves the map to a 100 m radius and stores the location, without running a
                // search.
                if (_myPosition.Longitude != 0 && _myPosition.Latitude != 0)
                {
                    isCustomLocation = true;
                    CentralDataManager.Instance.ShopsData.SaveCustomLocationStatus(isCustomLocation);
                    CentralDataManager.Instance.ShopsData.CurrentLocation = _myPosition;
                    await updateCurrentLocation();                    
                    recordCountFlag = true;
                    OnRefresh(sender, e);
                }
                else
                {
                    isCustomLocation = false;
                    tdMap.IsShowingUser = Device.RuntimePlatform != Device.iOS;
                    tdMap.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(_myPosition.Latitude, _myPosition.Longitude), Distance.FromMeters(100)));
                    CentralDataManager.Instance.ShopsData.CurrentLocation = _myPosition;
                }
                myStack1.IsVisible = false;

                TopBarInfo.IsVisible = true;
            }


            // e.SelectedItem is the object prediction was cast from, so this block runs for every
            // selection that reaches it.
            if (e.SelectedItem == prediction)
            {
                isCustomLocationSelected = true;
                // The text change this triggers sees isCustomLocationSelected and takes the branch
                // that hides the suggestions and resets the flag.
                search_bar.Text = prediction.Description;
                results_list.ItemsSource = null;
                // The overlay is taken out of the panel here; typing new text adds it back in
                // Search_Bar_TextChangedAsync.
                myStack1.Children.Remove(absol);
                DisplayLocationiOSButton(true);
            }
        }

        [Obsolete("Ignore this warning")]
        public async void FetchLocation()
        {

            var locator = CrossGeolocator.Current;
            try
            {
                isCustomLocation = false;
                if (locator.IsGeolocationEnabled)
                {
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        locator.DesiredAccuracy = 500;
                        var location = await locator.GetPositionAsync(timeout: TimeSpan.FromMilliseconds(20000));
                        _myPosition = new Position(location.Latitude, location.Longitude);

                    }
                    else
                    {
                        locator.DesiredAccuracy = 100;
                        var location = await locator.GetPositionAsync(timeout: TimeSpan.FromMilliseconds(10000));
                        _myPosition = new Position(location.Latitude, location.Longitude);
                    }
                }
                else
                {
                    DependencyService.Get<ILocationSettingsService>().OpenSettings();
                }

                CentralDataManager.Instance.ShopsData.CurrentLocation = _myPosition;

                await updateCurrentLocation();

                locationFound = true;
                // The global settings flag also counts as data loaded, so the loader can stop here
                // even if the LoadAppData callback has not fired yet.
                if (Services.APIServices.AppConstants.SettingsResponse)
                {
                    dataInitialised = true;
                }
                if (dataInitialised)
                {
                    await NavigationManager.Instance.StopLoader();
                }

                // Offline, no data load is pending, so the loader stops as soon as the fix is
                // handled.
                if (!onLineStatus)
                {
                    await NavigationManager.Instance.StopLoader();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                // A position request that failed or timed out still ends the wait, so the loader
                // can stop.
                locationFound = true;
                if (dataInitialised || !onLineStatus)
                {
                    await NavigationManager.Instance.StopLoader();
                }
            }

        }

        [Obsolete("Ignore this warning")]
        public async Task updateLocationOnMapTap(Position position)
        {
            await NavigationManager.Instance.ShowLoader();
            var locator = CrossGeolocator.Current;
            try
            {
                isCustomLocation = true;
                if (locator.IsGeolocationEnabled)
                {
                    _myPosition = new Position(position.Latitude, position.Longitude);
                }
                else
                {
                    DependencyService.Get<ILocationSettingsService>().OpenSettings();
                }

                CentralDataManager.Instance.ShopsData.CurrentLocation = _myPosition;

                await updateCurrentLocation();

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            
            locationFound = true;
            if (dataInitialised)
            {
                await NavigationManager.Instance.StopLoader();
            }

            if (!onLineStatus)
            {
                await NavigationManager.Instance.StopLoader();
            }
        }

        
        /// <summary>
        /// Reverse-geocodes the stored location for the top bar and replaces the location pin
        /// through ManagePins. An empty address list makes the [0] index throw; the catch logs it
        /// and no pin is changed.
        /// </summary>
        async System.Threading.Tasks.Task updateCurrentLocation()
        {
            try
            {
                var geocoder = new Geocoder();
                Position currentLocation = (Position)CentralDataManager.Instance.ShopsData.CurrentLocation;
                var addresses = (await geocoder.GetAddressesForPositionAsync(currentLocation)).ToList();
                var address = addresses[0]?.ToString();
                var address1 = addresses[0]?.ToString();
                var label = isCustomLocation ? CUSTOM_LOCATION_LABEL : LOCATION_LABEL;
                // On Android the pin label is a drawable resource path and the second address line
                // uses the last geocoder result instead of the first.
                if (Device.RuntimePlatform.Equals("Android"))
                {
                    label = "drawable/" + label;
                    address1 = addresses[addresses.Count - 1].ToString();
                }
                TopBarInfo.Address = address;
                TopBarInfo.Address1 = address1; 
                if(isLongPressForCustomLocation == true)
                {
                    TopBarInfo.IsVisible = true;
                    results_list.IsVisible = false;
                    absol.IsVisible = false;
                    if (!MainBottomMenu.IsVisible)
                    {
                        MainBottomMenu.IsVisible = true;
                    }
                }
                var currentLocationPin = new BelteNexMapPin()
                {
                    Position = currentLocation,
                    Type = PinType.Generic,
                    Label = label,
                    Address = address
                };
                // The flags drop the kind of location pin being replaced: a custom location
                // removes old custom pins, and a device fix removes old device pins.
                ManagePins(isCustomLocation, !isCustomLocation, currentLocationPin);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

        }
        
        [Obsolete("Ignore this warning")]
        async void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Success") && viewModel.Success)
            {
                await this.PopulateShops();
            }
            else if (e.PropertyName.Equals("Success") && !viewModel.Success && !viewModel.StatusFlg)
            {
                viewModel.StatusFlg = true;
                CentralDataManager.Instance.ShopsData.SaveDisplayingCountNumber(-1);
                resetShopsListContext();
                // An empty status falls back to a fixed retry text; a status with no entry in the
                // table below is shown as it came.
                var alertmsgForResult = string.IsNullOrEmpty(viewModel.ExceptionStatus)? "Unknowntechnical issues, please retry!" : viewModel.ExceptionStatus;

                var alertmsg = new Dictionary<string, string>();
                alertmsg.Add("No Shops Retrived!", AppResources.alert_nosearch_found);
                alertmsg.Add("No Shops Retrived And Caltavia Search Done", AppResources.lbl_access_restriction);
                alertmsg.Add("Server is taking more time, please retry!", AppResources.time_out_alert);
                alertmsg.Add("Invalid Shops Data!", AppResources.invalid_shop_alert);
                alertmsg.Add("Internal Server Error", AppResources.alert_nosearch_found);
                // For example, "No Shops Retrived!" after a store-code search shows the
                // access-restriction text and clears the store-code flag.
                if (alertmsgForResult == "No Shops Retrived!" && isCaltaviaSearchDone)
                {
                    alertmsgForResult = "No Shops Retrived And Caltavia Search Done";
                    isCaltaviaSearchDone = false;
                }
                string alertText;
                if (!alertmsg.TryGetValue(alertmsgForResult, out alertText))
                {
                    alertText = alertmsgForResult;
                }
                await DisplayAlert(AppResources.results, alertText, "Ok");
                await NavigationManager.Instance.StopLoader();
                // After the alert, the shop pins are emptied and the counter hidden.
                await PopulateShops(false, true);
            }

            // Search_Bar_PlacesRetrieved sets autoResultData to false for an empty place result,
            // which is the value this branch reacts to. iOS also shows a popup for one second
            // before the toast.
            if (e.PropertyName.Equals("autoResultData") && !viewModel.autoResultData)
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.PushAsync(new iOSAlertPopup(AppResources.NA));
                    await Task.Delay(1000);
                    await Rg.Plugins.Popup.Services.PopupNavigation.PopAsync();
                }
                DependencyService.Get<IToastMessage>().ShowShortAlert(AppResources.NA);
                absol.IsVisible = false;
                tdMap.ClearMarkerHighlight();
            }
        }

        [Obsolete("Ignore this message!")]
        async Task PopulateShops(bool forHierarchies = false, bool toClear = false)
        {
            ObservableCollection<ShopInfo> shops;

            if (!forHierarchies)
            {
                if (viewModel.IsSearchSelection)
                {
                    shops = viewModel.SearchedShops;
                }
                else
                {
                    shops = viewModel.Shops;
                }
            }
            else
            {
                shops = CentralDataManager.Instance.ShopsData.ShopsByHierarchies;
            }

            if (toClear)
            {
                ManagePins(false, false, null, new List<BelteNexMapPin>());
                viewMaxRecordCount.IsVisible = false;
                lblMaxRecordCount.IsVisible = false;
                return;
            }

            var pins = new List<BelteNexMapPin>();
            foreach (ShopInfo shop in shops)
            {
                PrepareShopPins(pins, shop);
            }

            ManagePins(false, false, null, pins);
            var displayingCount = CentralDataManager.Instance.ShopsData.GetDisplayingCountNumber();

            // A record number above -1 means a result total is known. Displaying 100 of 250 shows
            // "100/250". Displaying 100 when only 40 exist, or a displaying count of -1, shows
            // "40/40".
            if (CentralDataManager.Instance.ShopsData.GetRecordNumber() > -1)
            {
                viewMaxRecordCount.IsVisible = true;
                lblMaxRecordCount.IsVisible = true;

                if (CentralDataManager.Instance.ShopsData.GetDisplayingCountNumber() < CentralDataManager.Instance.ShopsData.GetRecordNumber() && displayingCount > -1)
                {
                    lblMaxRecordCount.Text = CentralDataManager.Instance.ShopsData.GetDisplayingCountNumber().ToString() + "/" + CentralDataManager.Instance.ShopsData.GetRecordNumber().ToString();
                    viewMaxRecordCount.HorizontalOptions = LayoutOptions.CenterAndExpand;
                    lblMaxRecordCount.Margin = new Thickness(100, 0,0,0);
                }
                else
                {
                    lblMaxRecordCount.Text = CentralDataManager.Instance.ShopsData.GetRecordNumber().ToString() + "/" + CentralDataManager.Instance.ShopsData.GetRecordNumber().ToString();
                    viewMaxRecordCount.HorizontalOptions = LayoutOptions.CenterAndExpand;
                    lblMaxRecordCount.Margin = new Thickness(100, 0,0,0);                    
                }
            }
            await NavigationManager.Instance.StopLoader();
        }

        /// <summary>
        /// Missing coordinates give a pin at (0,0). The label names a platform icon: for iconType
        /// 3, "Pin_3" on iOS and "drawable/pin_3" on Android. The address holds four lines: the
        /// code, name, postcode and street.
        /// </summary>
        private void PrepareShopPins(List<BelteNexMapPin> pins, ShopInfo shop)
        {
            if (string.IsNullOrEmpty(shop.storeLatitude) || string.IsNullOrEmpty(shop.storeLongitude))
                position = new Position(0.0, 0.0);
            else
            {
                var nfi = new CultureInfo("en-US");
                position = new Position(double.Parse(shop.storeLatitude, nfi), double.Parse(shop.storeLongitude, nfi));

            }
            pins.Add(new BelteNexMapPin
            {
                Position = position,
                Type = PinType.Generic,
                Address = string.Format("{0}\n{1}\n{2}\n{3}", "TDLinx:" + shop.TDLInx, shop.storeName, shop.postcode, shop.street),
                Label = (Device.RuntimePlatform == Device.iOS) ? "Pin_" + shop.iconType : "drawable/pin_" + shop.iconType,
                Url = shop.PhotoURL,
                Info = shop.TDLInx,
                ShopInfo = shop,
                TDLinx = shop.TDLInx
            });
        }

        /// <summary>
        /// Debounces place results. The previous delay is cancelled and a fresh one-second delay
        /// starts. OnlyOnRanToCompletion skips cancelled delays, so if three results arrive within
        /// a second only the third is shown. FromCurrentSynchronizationContext runs the update on
        /// the thread that raised the event, so the handler must be raised on the UI thread.
        /// </summary>
        void Search_Bar_PlacesRetrieved(object sender, AutoCompleteResult result)
        {
            Interlocked.Exchange(ref this.throttleCts, new CancellationTokenSource()).Cancel();
            Task.Delay(TimeSpan.FromMilliseconds(1000), this.throttleCts.Token)
                .ContinueWith(t =>
                {
                    if (result.AutoCompletePlaces != null && result.AutoCompletePlaces.Count <= 0)
                    {
                        search_bar.Unfocus();
                        valuesAreThere = true;
                        viewModel.autoResultData = false;
                    }
                    autoCompleteResults = result;
                    results_list.ItemsSource = result.AutoCompletePlaces;
                    spinner.IsRunning = false;
                    spinner.IsVisible = false;
                    if (result.AutoCompletePlaces != null && result.AutoCompletePlaces.Count > 0)
                    {
                        absol.IsVisible = true;
                        results_list.IsVisible = true;
                        // Each suggestion row is given 40 units; five places give a 200-unit list.
                        results_list.HeightRequest = 40 * result.AutoCompletePlaces.Count;

                        MainBottomMenu.IsVisible = true;
                        if (result.AutoCompletePlaces.Count < 1)
                        {
                            absol.IsVisible = false;
                        }
                    }

                }, CancellationToken.None,
                    TaskContinuationOptions.OnlyOnRanToCompletion,
                    TaskScheduler.FromCurrentSynchronizationContext());
        }

        [Obsolete("Ignore this message!")]
        async void Search_Bar_TextChangedAsync(object sender, TextChangedEventArgs e)
        {

            oldTextValue = e.OldTextValue;
            newTextValue = e.NewTextValue;
            MainBottomMenu.IsVisible = true;


            if (actIndBackground.IsVisible)
            {
                actIndBackground.IsVisible = false;
            }
            try
            {
                if (e.NewTextValue == null)
                {                
                    myStack1.IsVisible = false;
                    absol.IsVisible = false;
                    results_list.IsVisible = false;
                    TopBarInfo.IsVisible = true;
                    search_bar.Unfocus();
                    DisplayLocationiOSButton(true);
                }
                if (!string.IsNullOrEmpty(e.NewTextValue) && !isCustomLocationSelected)
                {
                    myStack1.Children.Add(absol);
                    absol.IsVisible = true;
                    results_list.IsVisible = false;
                    spinner.IsVisible = true;
                    spinner.IsRunning = true;
                    TopBarInfo.IsVisible = false;
                    DisplayLocationiOSButton(false);
                }
                else
                    if (e.NewTextValue == "")
                {
                    absol.IsVisible = false;
                    results_list.IsVisible = false;
                    spinner.IsRunning = false;
                    spinner.IsVisible = false;
                    isCustomLocationSelected = false;

                    search_bar.Unfocus();
                    DisplayLocationiOSButton(false);
                    tdMap.ClearMarkerHighlight();
                }
                else{
                    absol.IsVisible = false;
                    results_list.IsVisible = false;
                    spinner.IsRunning = false;
                    spinner.IsVisible = false;
                    isCustomLocationSelected = false;

                    search_bar.Unfocus();
                    DisplayLocationiOSButton(true);
                    MainBottomMenu.IsVisible = true;
                }

                // Before the first place result autoCompleteResults is null, so this access throws
                // and the catch only logs it. After an empty result, with valuesAreThere still
                // false, the page resets its results and shows a not-available notice.
                if (autoCompleteResults.AutoCompletePlaces != null && autoCompleteResults.AutoCompletePlaces.Count <= 0 && !valuesAreThere)
                {
                    search_bar.Unfocus();
                    absol.IsVisible = false;
                    search_bar.Keyboard = Keyboard.Text;
                    await NavigationManager.Instance.StopLoader();
                    this.popupLoadingView.IsVisible = false;
                    ClearPinsAndRecordNumberForCaltaviaSearch();
                    ClearMapIconsAndResultList(null);
                    DisplayLocationiOSButton(true);
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        await Rg.Plugins.Popup.Services.PopupNavigation.PushAsync(new iOSAlertPopup(AppResources.NA));
                        await Task.Delay(1000);
                        await Rg.Plugins.Popup.Services.PopupNavigation.PopAllAsync();
                        await Rg.Plugins.Popup.Services.PopupNavigation.RemovePageAsync(tDLoader);
                    }
                    DependencyService.Get<IToastMessage>().ShowShortAlert(AppResources.NA);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// Shows or hides the separate current-location button, which exists only on iOS; other
        /// platforms are unaffected.
        /// </summary>
        private void DisplayLocationiOSButton(bool isVisible)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                currentLocationiOS.IsVisible = isVisible;
            }
        }

        /// <summary>
        /// Builds the legend from the shops on the map: one row per (type, iconType) pair with its
        /// count. Type names are title-cased, for example "wine shop" with icon 2 becomes "Wine
        /// Shop" with "Pin_2.png". Rows with blank names are merged into "Others", and the rest are
        /// sorted by name. The legend opens only when viewModel.Shops is not empty, even when the
        /// searched list is the one shown.
        /// </summary>
        async void ShowLegend(object sender, EventArgs e)
        {
            try
            {
                iconGlobe.IsEnabled = false;
                string iconName = "Pin_{0}.png";
                
                if (viewModel != null && viewModel.Shops.Count > 0)
                {
                    List<LegendItem> groupTypeResult = new List<LegendItem>();

                    if (!viewModel.IsSearchSelection)
                    {
                        var shopTypes = viewModel.Shops.GroupBy(P => new { P.type, P.iconType }).Select(
                            L => new LegendItem
                            {
                                Value = UppercaseWords(L.Key.type.Trim()),
                                Icon = string.Format(iconName, L.Key.iconType),
                                ItemsCount = L.ToList().Count
                            });
                        groupTypeResult.InsertRange(0, shopTypes);
                    }


                    if (viewModel != null)
                    {
                        if ((viewModel.SearchedShops?.Count > 0) && viewModel.IsSearchSelection)
                        {
                            var shopTypesForSearch = viewModel.SearchedShops.GroupBy(P => new { P.type, P.iconType }).Select(
                            L => new LegendItem
                            {
                                Value = UppercaseWords(L.Key.type.Trim()),
                                Icon = string.Format(iconName, L.Key.iconType),
                                ItemsCount = L.ToList().Count
                            });
                            groupTypeResult.InsertRange(0, shopTypesForSearch);
                        }
                    }

                    // Both queries read groupTypeResult lazily; the blank sum and the blank item
                    // passed to AddBlankItemsToOthers are taken before RemoveAll deletes those
                    // rows.
                    var blankItem = groupTypeResult.Where(L => string.IsNullOrWhiteSpace(L.Value) || string.IsNullOrEmpty(L.Value));
                    var othersItem = groupTypeResult.FirstOrDefault(L => string.Equals("others", L.Value.ToLower()));

                    if (blankItem != null && blankItem.Any())
                    {
                        var blankSum = blankItem.Sum(L => L.ItemsCount);
                        AddBlankItemsToOthers(groupTypeResult, blankItem, othersItem, blankSum);
                        groupTypeResult.RemoveAll(L => string.IsNullOrWhiteSpace(L.Value) || string.IsNullOrEmpty(L.Value));
                    }

                    iconGlobe.IsEnabled = true;
                    groupTypeResult = groupTypeResult.OrderBy(s => s.Value).ToList();
                    await this.Navigation.PushPopupAsync(new LegendsOnMapPopup(groupTypeResult));
                }
                iconGlobe.IsEnabled = true;

            }
            catch (Exception)
            {
                iconGlobe.IsEnabled = true;
            }

        }

        /// <summary>
        /// Adds the blank rows' count to an existing "Others" row, for example 6 + 4 + 1 = 11.
        /// Without one, it adds a new "Others" row using the first blank row's icon.
        /// </summary>
        private static void AddBlankItemsToOthers(List<LegendItem> list, IEnumerable<LegendItem> blankItem, LegendItem othersItem, int blankSum)
        {
            if (othersItem != null)
            {
                othersItem.ItemsCount = othersItem.ItemsCount + blankSum;
                return;
            }

            var blankItemEnum = blankItem.GetEnumerator(); blankItemEnum.MoveNext();
            var others = new LegendItem { Icon = blankItemEnum.Current.Icon, ItemsCount = blankSum, Value = "Others" };
            list.Add(others);
        }

        async void ShowInformation(object sender, EventArgs e)
        {

            await DisplayAlert(AppResources.information_lbl, AppResources.alert4tappingStore, "Ok");

        }

        /// <summary>
        /// Runs only when the settings enable store-code search in the map. It switches between
        /// place search and store-code search by flipping the paired icons, entries and stacks,
        /// clears both inputs and the store panel, and removes the custom location pin when one is
        /// active.
        /// </summary>
        void ToggleSearchMode(object sender, EventArgs e)
        {
            try
            {
                RootSettings = CentralDataManager.Instance.SettingsData.GetSettings();
                if (RootSettings != null && RootSettings.searchByCaltaviaInMap)
                {                    
                    VibrationFeature.Vibrate();
                    iconNielson.IsVisible = !iconNielson.IsVisible;
                    iconGoogle.IsVisible = !iconGoogle.IsVisible;
                    search_bar.IsVisible = !iconGoogle.IsVisible;
                    iconClose.IsVisible = !iconGoogle.IsVisible;
                    // The two close icons always take opposite states, each following the
                    // place-search icon.
                    iconClose1.IsVisible = !iconClose.IsVisible;

                    entryCaltaviaSearch.IsVisible = !iconNielson.IsVisible;
                    entryCaltaviaSearch.Text = string.Empty;
                    iconDoneCaltaviaSearch.IsVisible = !iconNielson.IsVisible;

                    MainBottomMenu.IsVisible = true;
                    stackCaltavia.IsVisible = !stackCaltavia.IsVisible;
                    stackGoogle.IsVisible = !stackGoogle.IsVisible;
                    actIndBackground.IsVisible = false;
                    isCaltaviaSearchDone = false;
                    if (results_list.ItemsSource != null)
                    {
                        results_list.IsVisible = false;
                        absol.IsVisible = false;
                    }

                    if (!absol.IsVisible)
                    {
                        search_bar.Text = string.Empty;
                    }
                    this.popupLoadingView.IsVisible = false;
                    if (isCustomLocation)
                    {
                        ManagePins(true);
                    }
                    absol.IsVisible = false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Sets both counters to -1, hides the counter view and empties the shop pins; location
        /// pins are kept or dropped by ReInitPinsFromSource's rules.
        /// </summary>
        void ClearPinsAndRecordNumberForCaltaviaSearch()
        {
            CentralDataManager.Instance.ShopsData.SaveRecordNumber(-1);
            CentralDataManager.Instance.ShopsData.SaveDisplayingCountNumber(-1d);
            viewMaxRecordCount.IsVisible = false;
            ManagePins(false, false, null, new List<BelteNexMapPin>());
        }

        [Obsolete("Ignore this message!")]
        private async void CaltaviaSearchDoneTapped(object sender, EventArgs e)
        {
            actIndBackground.IsVisible = false;
            MainBottomMenu.IsVisible = true;
            if (string.IsNullOrEmpty(entryCaltaviaSearch.Text))
            {
                this.popupLoadingView.IsVisible = false;
                await DisplayAlert(AppResources.alert_msg, AppResources.Tdlinx_search_lbl, "Ok");
                return;
            }

            await NavigationManager.Instance.ShowLoader();            
            caltaviaSearchPicklistViewModel =  
                new CaltaviaSearchPicklistViewModel(RootSettings.countryVal, entryCaltaviaSearch.Text, "10");
            caltaviaSearchPicklistViewModel.PropertyChanged += CaltaviaSearchPicklistViewModel_PropertyChanged;
            caltaviaSearchPicklistViewModel.GetCaltaviaSearchPicklistCommand();
        }

        /// <summary>
        /// Any property change stops the loader. A finished successful lookup shows the picklist at
        /// 40 units per item, so six items give 240, as minimum height on iOS and as height on
        /// Android. A finished failed lookup clears results and shows a not-available alert.
        /// </summary>
        private async void CaltaviaSearchPicklistViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            await NavigationManager.Instance.StopLoader();
            if (e.PropertyName.Equals("Status") && this.caltaviaSearchPicklistViewModel.Status && !this.caltaviaSearchPicklistViewModel.IsBusy)
            {
                await NavigationManager.Instance.StopLoader();
                this.popupLoadingView.IsVisible = true;
                listviewCaltaviaSearch.IsVisible = true;
                MainBottomMenu.IsVisible = false;
                if (Device.RuntimePlatform == Device.iOS)
                {
                    this.popupLoadingView.MinimumHeightRequest = this.caltaviaSearchPicklistViewModel.CaltaviaSearchPicklist.Count * 40;
                }
                if (Device.RuntimePlatform == Device.Android)
                {
                    this.popupLoadingView.HeightRequest = this.caltaviaSearchPicklistViewModel.CaltaviaSearchPicklist.Count * 40;
                }
                listviewCaltaviaSearch.ItemsSource = caltaviaSearchPicklistViewModel.CaltaviaSearchPicklist;
                DisplayLocationiOSButton(false);
            }
            else if (e.PropertyName.Equals("Status") && !this.caltaviaSearchPicklistViewModel.Status && !this.caltaviaSearchPicklistViewModel.IsBusy)
            {
                await NavigationManager.Instance.StopLoader();
                this.popupLoadingView.IsVisible = false;
                MainBottomMenu.IsVisible = true;
                ClearPinsAndRecordNumberForCaltaviaSearch();
                ClearMapIconsAndResultList(null);
                DisplayLocationiOSButton(true);
                await DisplayAlert(AppResources.alert_msg, AppResources.NA, "Ok");
            }

        }

        /// <summary>
        /// Stores the picked code and sends "RefreshMainPageWithTDLinx" to this page; the
        /// subscription made in MessagingServiceForCaltaviaSearch then runs the search.
        /// </summary>
        async void ListviewCaltaviaSearch_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            await NavigationManager.Instance.ShowLoader();
            string selectedValue = ((CaltaviaSearchPicklist)e.SelectedItem).picklistId;
            caltaviaSearchPicklistViewModel.TdLinxVal = selectedValue;
            listviewCaltaviaSearch.IsVisible = false;
            this.popupLoadingView.IsVisible = false;
            isCaltaviaSearchResult = true;
            MessagingCenter.Send(this, "RefreshMainPageWithTDLinx");

        }

        [Obsolete("Ignore this message!")]
        async Task OnClickCurrentLocationButtoniOS()
        {
            isCaltaviaSearchDone = false;
            ClearPinsAndRecordNumberForCaltaviaSearch();
            ClearMapIconsAndResultList(null);
            await NavigationManager.Instance.ShowLoader();
            FetchLocation();
        }

        /// <summary>
        /// Lowercases the whole text, then capitalises the first character and every lowercase
        /// letter after a space. For example "NEW  york" gives "New  York", while "drive-in" gives
        /// "Drive-in" because only spaces start a word.
        /// </summary>
        private static string UppercaseWords(string value)
        {
            value = value.ToLower();
            char[] array = value.ToCharArray();
            // Handle the first letter in the string.
            if (array.Length >= 1)
            {
                if (char.IsLower(array[0]))
                {
                    array[0] = char.ToUpper(array[0]);
                }
            }
            // Scan through the letters, checking for spaces.
            // ... Uppercase the lowercase letters following spaces.
            for (int i = 1; i < array.Length; i++)
            {
                if (array[i - 1] == ' ')
                {
                    if (char.IsLower(array[i]))
                    {
                        array[i] = char.ToUpper(array[i]);
                    }
                }
            }
            return new string(array);
        }

        [Obsolete("Ignore this message!")]
        private async void TapGestureCaltaviaSearchlistItem(object sender, EventArgs e)
        {
            stackPopupCaltavia.IsEnabled = false;
            var entity = (StackLayout)sender;
            entity.BackgroundColor = Color.Gray;
            await Task.Delay(1000);
            string selectedValue = ((CaltaviaSearchPicklist)entity.BindingContext).picklistId;
            caltaviaSearchPicklistViewModel.TdLinxVal = selectedValue;
            listviewCaltaviaSearch.IsVisible = false;
            this.popupLoadingView.IsVisible = false;
            await NavigationManager.Instance.ShowLoader();
            MessagingCenter.Send(this, "RefreshMainPageWithTDLinx");
            stackPopupCaltavia.IsEnabled = true;
        }

        [Obsolete("Ignore this message!")]
        private async Task TDLinxCaltaviaSearch(string tdLinx)
        {
            try
            {
                SearchQueryData queryForResult = new SearchQueryData();
                var nilsenSearchPosition = (Position)CentralDataManager.Instance.ShopsData.CurrentLocation;
                var dataAreaList = CentralDataManager.Instance.SettingsData.GetDataAreasList();
                var storeDataArea = dataAreaList.Where(x => x.dataAreaId.Contains("1409")).ToList();

                // A (0,0) location stops the search with the enable-location alert, as in
                // OnRefresh.
                if (nilsenSearchPosition.Latitude == 0 && nilsenSearchPosition.Longitude == 0)
                {
                    await DisplayAlert(AppResources.location_enable, AppResources.location_alert_desc, "Ok");
                    return;
                }

                await NavigationManager.Instance.ShowLoader();
                queryForResult.dataAreaId = Convert.ToInt32(storeDataArea[0].dataAreaId);
                if (MySettings.DataAreaInfo != storeDataArea[0].dataAreaId)
                    UpdateDataArea();

                string tdLinxId = CentralDataManager.Instance.ShopsData.DefaultCriteria.Find(x => x.critName == "TDLinx").critId;
                RootSettings = CentralDataManager.Instance.SettingsData.GetSettings();
                var criteria = new List<Services.ModelClasses.Criterion>();
                criteria.Add(new Services.ModelClasses.Criterion { id = tdLinxId, Operator = "=", valFrom = tdLinx, valTo = "" });
                queryForResult.latitude = nilsenSearchPosition.Latitude;
                queryForResult.longitude = nilsenSearchPosition.Longitude;
                queryForResult.distance = 0;
                queryForResult.recordFrom = 1;
                queryForResult.recordNumber = 1;
                queryForResult.criteria = criteria;
                CentralDataManager.Instance.ShopsData.SaveDisplayingCountNumber(queryForResult.recordNumber);
                viewModel.IsSearchSelection = false;
                this.viewModel?.ResultListCommand(queryForResult);
                if (!this.viewModel.IsEventBound)
                {
                    this.viewModel.PropertyChanged += ViewModel_PropertyChanged;
                    this.viewModel.IsEventBound = true;
                }
            }
            catch (Exception ex)
            {
                await NavigationManager.Instance.StopLoader();
                Console.WriteLine(ex.Message);
            }
        }

        [Obsolete("Ignore this message!")]
        private void MessagingServiceForCaltaviaSearch()
        {
            MessagingCenter.Subscribe<MainPage>(this, "RefreshMainPageWithTDLinx", async sender =>
            {
                if (caltaviaSearchPicklistViewModel != null && !string.IsNullOrEmpty(caltaviaSearchPicklistViewModel.TdLinxVal))
                {
                    myStack1.IsVisible = false;
                    TopBarInfo.IsVisible = true;
                    isCaltaviaSearchDone = true;
                    await TDLinxCaltaviaSearch(caltaviaSearchPicklistViewModel.TdLinxVal);
                }
            });
        }

        /// <summary>
        /// Requests the URL once to check its status, then has ImageService fetch the image again.
        /// On success it saves "Logo.png". A non-success status removes the stored copy.
        /// Exceptions, such as having no network, are swallowed and leave any earlier copy in
        /// place.
        /// </summary>
        internal static async Task DownloadSignInLogo(string url)
        {
            try
            {
                var response = await _client.GetAsync(url);
                if (response.IsSuccessStatusCode)
                {
                    ImageService.SaveToDisk("Logo.png", await ImageService.DownloadImage(url));
                }
                else
                {
                    ImageService.ClearFromDisk("Logo.png");
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same check-then-save as DownloadSignInLogo, for "MainPageLogo.png", the file the
        /// constructor shows in the top bar when offline.
        /// </summary>
        internal static async Task DownloadMainPageLogo(string url)
        {
            try
            {
                var response = await _client.GetAsync(url);
                if (response.IsSuccessStatusCode)
                {
                    ImageService.SaveToDisk("MainPageLogo.png", await ImageService.DownloadImage(url));
                }
                else
                {
                    ImageService.ClearFromDisk("MainPageLogo.png");
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
