/*
 * Shows a popup menu of actions for one store, which is identified by the TDLinx code and address
 * passed in. The constructor decides which menu rows are shown or enabled from the connection
 * state, the app settings, the offline data snapshot and the store's details model. Each tap
 * handler disables its row, opens a page for the store through NavigationManager, closes the popup
 * and then re-enables the row. Adding a notification takes two steps: the tap starts a
 * notification-history fetch, and Model_PropertyChanged picks the page to open once the view
 * model's Status changes. The popup also closes on a tap on myEmptySpace or when App sends
 * "RefreshPage".
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Plugin.DeviceInfo.Abstractions;

using Rg.Plugins.Popup.Extensions;
using BelteNex.Helpers;
using BelteNex.Popup;
using BelteNex.Services;
using BelteNex.Services.Data;
using BelteNex.Services.Models;
using BelteNex.Services.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelteNex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StoreMenuItemPopUp : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Store code handed to every page the handlers open, except the new-notification page,
        /// which takes detailsViewModel.TDLinx.
        /// </summary>
        private string _tdLinx;
        private string _address;
        private StoreDetailsViewModel detailsViewModel;
        /// <summary>
        /// Read once in the constructor; the tap handlers use this value rather than checking the
        /// connection again, so a change in connectivity after the popup opens is not seen.
        /// </summary>
        bool isOnline;
        NotificationHistoryByUserModel _notificationHistoryByUserModel;

        /// <summary>
        /// Created anew on each online Add Notification tap; a change to StoreVM's Status is what
        /// drives Model_PropertyChanged.
        /// </summary>
        StoreNotificationHistoryVM StoreVM;
        IStoreNotificationHistory StoreNotificationService;

        /// <summary>
        /// When true, which is the default, the check-in history row is shown online whatever
        /// model.HasCheckIns says.
        /// </summary>
        private bool sampleCheckins;
        public StoreMenuItemPopUp(string tDLinx, string formattedAddress, StoreDetailsViewModel model, NotificationHistoryByUserModel notificationHistoryByUserModel, bool checkinsDummy = true)
        {
            // Must run first so the controls named in XAML exist before their text and visibility
            // are set below.
            InitializeComponent();

            sampleCheckins = checkinsDummy;
            _tdLinx = tDLinx;
            _address = formattedAddress;
            detailsViewModel = model;
            isOnline = App.CheckIfInternet();

            lblEditOwnData.Text = AppResources.edit_own_data;
            Id_CheckIn.Text = AppResources.checkin;
            CheckInHistory.Text = AppResources.checkin_history;
            lblAddNotification.Text = AppResources.add_notification;
            lblStoreNotification.Text = AppResources.notification_history;
            _notificationHistoryByUserModel = notificationHistoryByUserModel;

            // Any "RefreshPage" message sent by App closes this popup.
            MessagingCenter.Subscribe<App>(this, "RefreshPage", (sender) =>
            {
                ClosePopup();
            });

            // Online, row visibility comes from the live settings and the store model.
            if (isOnline)
            {
                OwnDataBoolCheck();

                if (sampleCheckins)
                {
                    checkinHistoryID.IsVisible = true;
                }
                else
                {
                    CheckinBoolCheck(model);
                }

                // Runs after visibility is set and only changes IsEnabled, so the notification
                // rows can be visible but not respond to taps.
                DataAreaValCheck();



                HasNotificationsBoolCheck(model);

                // hasCustNotifications decides whether the Add Notification row appears at all;
                // DataAreaValCheck above separately decides whether it responds.
                bool enableNotificationAdd = CentralDataManager.Instance.SettingsData.GetSettings().hasCustNotifications;

                if (enableNotificationAdd == true)
                {
                    AddNotifications.IsVisible = true;
                }
                else
                {
                    AddNotifications.IsVisible = false;
                }
               
            }
            else
            {
                // Offline, the check-in history row is hidden and both notification labels are
                // greyed. With no offline snapshot, the own-data row follows the live settings;
                // otherwise it follows the snapshot's SettingsDetails. The greyed rows still take
                // taps, and their handlers answer with "Offline Now".
                if(CentralDataManager.Instance.OfflineData.CurrentOfflineData == null)
                {
                    checkinHistoryID.IsVisible = false;
                    OwnDataBoolCheck();
                    lblAddNotification.TextColor = Color.FromHex("#b2b2b2");
                    lblStoreNotification.TextColor = Color.FromHex("#b2b2b2");


                }
                else
                {
                    checkinHistoryID.IsVisible = false;
                    lblAddNotification.TextColor = Color.FromHex("#b2b2b2");
                    lblStoreNotification.TextColor = Color.FromHex("#b2b2b2");
                    if (CentralDataManager.Instance.OfflineData.CurrentOfflineData.SettingsDetails.isOwndataEditAllowed == true)
                    {
                        EditOwnData.IsVisible = true;
                    }
                    else
                    {
                        EditOwnData.IsVisible = false;
                    }
                }
            }

            // A tap on myEmptySpace dismisses the menu.
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) => {
                ClosePopup();
            };
            myEmptySpace.GestureRecognizers.Add(tapGestureRecognizer);

        }

        private void HasNotificationsBoolCheck(StoreDetailsViewModel model)
        {
            // The null-conditional with == true treats a null model as having no notifications,
            // which hides the row.
            if (model?.HasNotifications == true)
            {
                Notifications.IsVisible = true;
            }
            else
            {
                Notifications.IsVisible = false;
            }
        }

        private void DataAreaValCheck()
        {
            // Only an exact match on the string "1409" enables both notification rows; any other
            // value, null included, disables them.
            if (CentralDataManager.Instance.SettingsData.GetSettings().dataAreaVal == "1409")
            {
                AddNotifications.IsEnabled = true;
                Notifications.IsEnabled = true;
            }
            else
            {
                AddNotifications.IsEnabled = false;
                Notifications.IsEnabled = false;
            }
        }

        private void CheckinBoolCheck(StoreDetailsViewModel model)
        {
            // Used only when sampleCheckins is false.
            if (model.HasCheckIns)
            {
                checkinHistoryID.IsVisible = true;
            }
            else
            {
                checkinHistoryID.IsVisible = false;
            }
        }

        private void OwnDataBoolCheck()
        {
            // The row is shown only when the setting is true.
            if (CentralDataManager.Instance.SettingsData.GetSettings().isOwndataEditAllowed == true)
            {
                EditOwnData.IsVisible = true;
            }
            else
            {
                EditOwnData.IsVisible = false;
            }
        }

        async void OnNotificationHistoryTap(object sender, EventArgs e)
        {
            
            // Disabled so repeated taps can't start a second navigation while this one is awaited;
            // it is re-enabled after both branches.
            Notifications.IsEnabled = false;

            if (!isOnline)
            {
               
                // On iOS an alert popup is shown for one second, and then PopAllAsync clears every
                // popup on the stack, this menu included. The toast below is still shown on every
                // platform.
                if (Device.RuntimePlatform == "iOS")
                {
                    var popup = new iOSAlertPopup("Offline Now");

                    await Rg.Plugins.Popup.Services.PopupNavigation.PushAsync(popup, true);
                    await Task.Delay(1000);
                    await Rg.Plugins.Popup.Services.PopupNavigation.PopAllAsync(true);
                }
                DependencyService.Get<IToastMessage>().ShowLongAlert("Offline Now");
                ClosePopup();
            }
            else
            {
                
                // The history page is pushed first, and the popup is closed after the push
                // completes.
                await NavigationManager.Instance.PushAsync(new StoreNotificationHistory(_tdLinx));
                ClosePopup();

               
            }
               
            Notifications.IsEnabled = true;
               

        }

        /// <summary>
        /// Opens the user's open store notification, or a new one if there is none
        /// </summary>

        async void OnAddNotificationTap(object sender, EventArgs e)
        {
            AddNotifications.IsEnabled = false;


            if (!isOnline)
            {
                if (Device.RuntimePlatform == "iOS")
                {
                    var popup = new iOSAlertPopup("Offline Now");

                    await Rg.Plugins.Popup.Services.PopupNavigation.PushAsync(popup, true);
                    await Task.Delay(1000);
                    await Rg.Plugins.Popup.Services.PopupNavigation.PopAllAsync(true);
                }
                DependencyService.Get<IToastMessage>().ShowLongAlert("Offline Now");
                ClosePopup();
            }
            else
            {
                // Closes the menu and shows the loader before starting the fetch. The result
                // arrives through StoreVM's Status change rather than from this call.
                ClosePopup();
               
              
                    await NavigationManager.Instance.ShowLoader();
                    StoreVM = new StoreNotificationHistoryVM(_tdLinx);
                    StoreNotificationService = ServiceFactory.CreateStoreNotificationHistoryByUserService(StoreVM);
                    StoreNotificationService.GetStoreNotificationHistory();
                    StoreVM.PropertyChanged += Model_PropertyChanged;

                
               
               
            }
            // Re-enabled right away because the fetch above is not awaited.
            AddNotifications.IsEnabled = true;

          

        }

        private async void Model_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                // Only "Status" changes act here; a true Status means the history fetch succeeded.
                if (e.PropertyName.Equals("Status") && StoreVM.Status)
                {
                   
                    // The fetched list is read back from SettingsData rather than from StoreVM.
                    ObservableCollection<NotificationHistoryByUserModel> storeNotifications = CentralDataManager.Instance.SettingsData.GetStoreNotificationHistoryApiCall();
                   
                    if (storeNotifications.Count > 0)
                    {
                        // Looks for the first notification raised by the current user, comparing
                        // NotifiedByID with MySettings.UserID as a string, whose status is exactly
                        // "open". For example, a list holding the user's "closed" notification and
                        // another user's "open" one yields null, so a new notification page opens.
                        NotificationHistoryByUserModel openNotification = storeNotifications.FirstOrDefault<NotificationHistoryByUserModel>(N => N.NotifiedByID.Equals(MySettings.UserID.ToString()) && N.Status == "open");
                        if (openNotification != null)
                        {
                            // The user's open notification is edited rather than starting a second
                            // one.
                            await NavigationManager.Instance.PushAsync(new EditNotificationLatestPage(openNotification, null, false, true));

                        }
                        else
                        {
                            // No open notification from this user, so a new one is started for the
                            // store.
                            await NavigationManager.Instance.PushAsync(new NotificationDetailsPage(detailsViewModel.TDLinx));
                            ClosePopup();
                        }
                    }
                    else
                    {
                        // An empty history means a new notification is started.
                        await NavigationManager.Instance.PushAsync(new NotificationDetailsPage(detailsViewModel.TDLinx));
                        ClosePopup();
                    }
                            

                }
                else if (e.PropertyName.Equals("Status") && !StoreVM.Status)
                {
                    // A false Status is a failed fetch: iOS gets a one-second alert popup, and
                    // every platform gets the try-later toast.
                    if (Device.RuntimePlatform == "iOS")
                    {
                        var popup = new iOSAlertPopup(AppResources.trylater_err_msg_);

                        await Rg.Plugins.Popup.Services.PopupNavigation.PushAsync(popup, true);
                        await Task.Delay(1000);
                        await Rg.Plugins.Popup.Services.PopupNavigation.PopAllAsync(true);
                    }
                    DependencyService.Get<IToastMessage>().ShowLongAlert(AppResources.trylater_err_msg_);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the navigation above are only written to the console.
                Console.WriteLine(ex.Message);
            }
        }

        async void OnEditOwnDataTap(object sender, EventArgs e)
        {
            try
            {
                EditOwnData.IsEnabled = false;
                // Opens the own-data editor with the store code, address and details model.
                await NavigationManager.Instance.PushAsync(new EditOwnField(_tdLinx, _address, detailsViewModel));
                ClosePopup();
                EditOwnData.IsEnabled = true;
            }
            catch (Exception ex)
            {
                Logger.Log(this.ToString(), string.Empty, ex?.StackTrace, ex?.Message, LogType.Ios);
            }

        }

        async void OnStoreCheckITap(object sender, EventArgs e)
        {
            ID_StoreCheckIn.IsEnabled = false;
            // The loader is shown before the CheckIn page is pushed.
            await NavigationManager.Instance.ShowLoader();
            await NavigationManager.Instance.PushAsync(new CheckIn(_tdLinx));
            ClosePopup();
            ID_StoreCheckIn.IsEnabled = true;
        }

        async void OnHistoryTap(object sender, EventArgs e)
        {
            checkinHistoryID.IsEnabled = false;
            // Opens the check-in history for this store.
            await NavigationManager.Instance.PushAsync(new CheckInHistoryStory(_tdLinx));
            ClosePopup();
            checkinHistoryID.IsEnabled = true;
        }

        public void ClosePopup()
        {
            try
            {
                // Removes this particular popup page with animation; the call is not awaited, so
                // ClosePopup returns at once.
                NavigationExtension.RemovePopupPageAsync(NavigationManager.Instance, this, true);
            }
            catch (Exception ex)
            {
                Logger.Log(this.ToString(), string.Empty, ex.StackTrace, ex.Message, LogType.Ios);
                // Stops the loader so that one started by a tap handler does not stay on screen
                // when closing fails.
                NavigationManager.Instance.StopLoader();
            }
        }

    }
}
