/*
 * Lets the user name and save a set of shop search results for offline use. The constructor keeps
 * the result rows and TDLinx identifiers and wires the Save and Cancel buttons. On Save, the popup
 * closes itself, shows a loader and asks the shop-details service to download details for those
 * identifiers. It then checks a global success flag. On success it attaches photo data to each row
 * and appends a named, timestamped entry to the stored offline list, then persists everything; on
 * failure it shows a retry message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Extensions;
using BelteNex.Offline;
using BelteNex.Services;
using BelteNex.Services.APIServices;
using BelteNex.Services.Data;
using BelteNex.Services.ModelClasses;
using BelteNex.Services.Models;
using BelteNex.Services.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelteNex.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SaveOfflineDataPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        private List<ShopInfo> ShopsData;
        private ObservableCollection<FullOfflineData> FullOfflineDataList;
        private ObservableCollection<ShopInfo> OfflineSaveResultList;
        private ObservableCollection<StoreDetailsViewModel> OfflineStoreDetailsList;
        private SettingsResponse ProjectDetails;
        private ResultListViewModel _ResultListViewModel;
        private IShopDetails ShopsDetailsService;
        private List<string> tdlinxValues;
        TDLoader loader;
        private bool isOnline;
        private StringBuilder _sb;

        /// <summary>
        /// OfflineResultList is kept by reference, so the isOffline flags and photo strings set
        /// during Save are written onto the caller's own rows; tdlinxList supplies the keys for the
        /// offline download.
        /// </summary>
        public SaveOfflineDataPopup(ObservableCollection<ShopInfo> OfflineResultList, List<string> tdlinxList)
        {
            InitializeComponent();
            tdlinxValues = tdlinxList;
            loader = new TDLoader();
            ShopsDetailsService = ServiceFactory.CreateShopDetailService((StoreDetailsViewModel)null);
            _ResultListViewModel = new ResultListViewModel();
            // Tapping the background does not dismiss the popup, so it closes only through the
            // Save or Cancel handlers.
            CloseWhenBackgroundIsClicked = false;
            FullOfflineDataList = new ObservableCollection<FullOfflineData>();
            OfflineSaveResultList = OfflineResultList;
            ShopsData = CentralDataManager.Instance.ShopsData.GetShopsResultData();
            btnSave.Clicked += BtnSave_Clicked;
            btnCancel.Clicked += BtnCancel_Clicked;
            isOnline = App.CheckIfInternet();
        }

        /// <summary>
        /// Returns the image as Base64 text. A failed download gives an empty string, because the
        /// builder is recreated on each call and nothing is appended. For example, 3 bytes become 4
        /// characters.
        /// </summary>
        public string ConvertImageURLToBase64(string url)
        {
            _sb = new StringBuilder();
            byte[] imageBytes = this.GetImage(url);
            if (imageBytes != null)
                _sb.Append(Convert.ToBase64String(imageBytes, 0, imageBytes.Length));
            return _sb.ToString();
        }

        /// <summary>
        /// Makes a blocking request and reads exactly ContentLength bytes. Any exception yields
        /// null. If the length is unknown (-1), ReadBytes rejects the negative count, and that
        /// exception is also caught, giving null.
        /// </summary>
        private byte[] GetImage(string url)
        {
            Stream stream = null;
            byte[] buf;
            try
            {
                HttpWebResponse response = (HttpWebResponse)(WebRequest.Create(url)).GetResponse();
                stream = response.GetResponseStream();
                using (BinaryReader br = new BinaryReader(stream))
                {
                    int len = (int)(response.ContentLength);
                    buf = br.ReadBytes(len);
                    br.Close();
                }
                stream.Close();
                response.Close();
            }
            catch (Exception)
            {
                buf = null;
            }
            return (buf);
        }

        /// <summary>
        /// Clears the query name typed so far.
        /// </summary>
        private async void CancelImageTapped(object sender, EventArgs e)
        {
            entrySavedQueryName.Text = "";
        }

        private async void BtnCancel_Clicked(object sender, EventArgs e)
        {
            // Sets CanExecute back to true before the popup is removed.
            _ResultListViewModel.CanExecute = true;
            await ClosePopup();
        }

        private async void BtnSave_Clicked(object sender, EventArgs e)
        {
            // Both an empty and a null name are rejected, but a name of only spaces passes.
            if (entrySavedQueryName.Text == "" || entrySavedQueryName.Text == null)
            {
                await DisplayAlert(AppResources.alert_msg, AppResources.query_name, "OK");
            }
            else
            {
                // The popup is removed before the download starts, so the loader and the later
                // messages appear over the underlying page.
                await ClosePopup();
                await NavigationManager.Instance.ShowLoader();
                AppConstants.Offline_DownloadSuccess = false;
                // The download is keyed by every TDLinx value passed to the constructor.
                await ShopsDetailsService.GetStoresDetailsForOffline(tdlinxValues.ToArray());

                // The download's outcome comes from this global flag, reset above and set by the
                // service, not from the awaited call's result.
                if (AppConstants.Offline_DownloadSuccess == true)
                {
                    //Get Full Offline Data
                    OfflineStoreDetailsList = CentralDataManager.Instance.ShopsData.GetStoreDetailsOffline();
                    foreach (var item in OfflineSaveResultList)
                    {
                        // Each result row is matched to its downloaded details by TDLinx and takes
                        // that entry's PhotoURL; a row without downloaded details gets none.
                        item.base64String = OfflineStoreDetailsList.FirstOrDefault(x => x.TDLinx == item.TDLInx)?.PhotoURL;
                        item.isOffline = true;
                    }

                    // The current settings are stored with the entry, as a snapshot taken when it
                    // is saved.
                    ProjectDetails = CentralDataManager.Instance.SettingsData.GetSettings();
                    //Save Offline Data
                    FullOfflineDataList = OfflineFunctions.GetFullOfflineData();
                    // The thread culture is switched to en-US before the timestamped entry is
                    // built. It is never restored, so it stays in effect on this thread
                    // afterwards.
                    CultureInfo UsCulture = new CultureInfo("en-US");
                    Thread.CurrentThread.CurrentCulture = UsCulture;
                    Thread.CurrentThread.CurrentUICulture = UsCulture;
                    //To Save Offline - 1 
                    FullOfflineDataList.Add(new FullOfflineData
                    {
                        OfflineSavedName = entrySavedQueryName.Text,
                        SavedDateTime = DateTime.Now,
                        TimeZone = TimeZone.CurrentTimeZone.StandardName,
                        OfflineResultList = OfflineSaveResultList,
                        OfflineStoreDetailsList = OfflineStoreDetailsList,
                        SettingsDetails = ProjectDetails
                    });
                    //SaveDate
                    OfflineFunctions.AddOfflineResultsList(OfflineSaveResultList);
                    // Saves in this order: the result rows, then the store details, then the full
                    // list that includes the new entry.
                    OfflineFunctions.AddOfflineStoreDetails(OfflineStoreDetailsList);
                    OfflineFunctions.AddFullOfflineData(FullOfflineDataList);
                    //SavingData
                    if (Device.RuntimePlatform == "iOS")
                    {
                        // On iOS an alert popup is shown for one second and then every open popup
                        // is popped. The toast that follows is shown on all platforms.
                        await Rg.Plugins.Popup.Services.PopupNavigation.PushAsync(new iOSAlertPopup(AppResources.success_save_msg));
                        await Task.Delay(1000);
                        await Rg.Plugins.Popup.Services.PopupNavigation.PopAllAsync();
                    }
                    DependencyService.Get<IToastMessage>().ShowLongAlert(AppResources.success_save_msg);
                }
                else
                {
                    if (Device.RuntimePlatform == "iOS")
                    {
                        await Rg.Plugins.Popup.Services.PopupNavigation.PushAsync(new iOSAlertPopup(AppResources.trylater_err_msg_));
                        await Task.Delay(1000);
                        await Rg.Plugins.Popup.Services.PopupNavigation.PopAllAsync();
                    }
                    DependencyService.Get<IToastMessage>().ShowLongAlert(AppResources.trylater_err_msg_);
                }
                // The loader is stopped after both the success branch and the failure branch.
                await NavigationManager.Instance.StopLoader();
            }
        }

        /// <summary>
        /// The popup is removed only on Android and iOS; on other platforms nothing happens. A
        /// failure is logged rather than rethrown, so the Save and Cancel handlers carry on after
        /// it.
        /// </summary>
        public async Task ClosePopup()//Closepopup
        {
            try
            {
                if (Device.RuntimePlatform == "Android")
                {
                    await Navigation.RemovePopupPageAsync(this);
                }
                if (Device.RuntimePlatform == "iOS")
                {
                    await Navigation.RemovePopupPageAsync(this);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(this.ToString(), String.Empty, ex.StackTrace, ex.Message, LogType.Error);
            }
        }
    }
}
