/*
 * Shows the notification history for one store, identified by the string passed to the
 * constructor. The constructor builds the view model, starts the fetch and listens for
 * PropertyChanged. When Status changes, the handler swaps the loading indicator for the list, an
 * empty-state label or an error message. Tapping a row opens an edit page when the current user
 * raised an open notification, otherwise a read-only page. Two MessagingCenter subscriptions
 * recolour the toolbar by connectivity and, after an edit, clear the list and fetch it again.
 */
using System;
using System.Threading.Tasks;
using BelteNex.Controls;
using BelteNex.Helpers;
using BelteNex.Popup;
using BelteNex.Services;
using BelteNex.Services.Data;
using BelteNex.Services.Models;
using BelteNex.Services.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using System.ComponentModel;


namespace BelteNex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StoreNotificationHistory : ContentPage
    {
        string tdLinx;
        StoreNotificationHistoryVM model;
        TDLoader tDLoader;
        /// <summary>
        /// Updated only when the RefreshPage message arrives.
        /// </summary>
        bool isOnline;
        EditNotificationViewModel editviewModel;

        public StoreNotificationHistory(string _tdLinx)
        {
            InitializeComponent();
            tDLoader = new TDLoader();
            NavigationPage.SetHasNavigationBar(this, false);
            tdLinx = _tdLinx;
            model = new StoreNotificationHistoryVM(tdLinx);
            editviewModel = new EditNotificationViewModel(null);
            editviewModel.TDLlinx = _tdLinx;
            // Starts loading the history; the outcome arrives later through the view model's
            // Status property, handled in Model_PropertyChanged.
            model.GetStoreNotificationHistoryCommand(null);
            TopBarInfo.NoMenuTitleText = AppResources.notification_history;

            model.PropertyChanged += Model_PropertyChanged;


            listViewnotifybystore.ItemTapped += NotificationListByStore;


            MessagingCenter.Subscribe<App>(this, "RefreshPage", (sender) => {

                isOnline = App.CheckIfInternet();
                if (isOnline)
                {
                    stackToolbarColor.BackgroundColor = Color.FromHex("#00F000");
                }
                else
                {
                    stackToolbarColor.BackgroundColor = Color.Red;
                }
            });

            // Sent by the edit page: the list is emptied and hidden and the spinner shown, so the
            // refetched data replaces the stale rows.
            MessagingCenter.Subscribe<EditNotificationLatestPage>(this, "RefreshEditNotificationPage", async(sender) => {

                model.NotificationListByStore = new System.Collections.ObjectModel.ObservableCollection<NotificationHistoryByUserModel>();
                listViewnotifybystore.IsVisible = false;
                activityIndicator.IsRunning = true;
                activityIndicator.IsVisible = true;
                lb_noNotification.IsVisible = false;

                model.GetStoreNotificationHistoryCommand(null);
                // Removing before adding keeps a single subscription, so repeated refresh messages
                // never make the handler run twice per Status change.
                model.PropertyChanged -= Model_PropertyChanged;
                model.PropertyChanged += Model_PropertyChanged;
            }

            );

          
        }

        private async void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Status changes matter; true means the fetch finished, and the item count then
            // chooses between the list and the no-notification label.
            if (e.PropertyName.Equals("Status") && model.Status)
            {
                if (model.NotificationListByStore.Count > 0)
                {
                    listViewnotifybystore.IsVisible = true;
                    activityIndicator.IsRunning = false;
                    activityIndicator.IsVisible = false;
                    listViewnotifybystore.ItemsSource = model.NotificationListByStore;
                    await NavigationManager.Instance.StopLoader();
                }
                else
                {
                    activityIndicator.IsRunning = false;
                    activityIndicator.IsVisible = false;
                    lb_noNotification.IsVisible = true;
                    await NavigationManager.Instance.StopLoader();
                }
            }
            else if (e.PropertyName.Equals("Status") && !model.Status)
            {
                // On iOS a popup is shown for one second and all popups are closed, then the toast
                // appears on every platform.
                if (Device.RuntimePlatform == "iOS")
                {
                    await PopupNavigation.PushAsync(new iOSAlertPopup(AppResources.trylater_err_msg_), true);
                    await Task.Delay(1000);
                    await PopupNavigation.PopAllAsync(true);
                }
                DependencyService.Get<IToastMessage>().ShowLongAlert(AppResources.trylater_err_msg_);
                activityIndicator.IsRunning = false;
                activityIndicator.IsVisible = false;
                await NavigationManager.Instance.StopLoader();
            }
        }

        async void NotificationListByStore(object sender, ItemTappedEventArgs e)
        {
            // Clearing the selection removes the row highlight; disabling the list blocks further
            // taps until the awaited push completes.
            listViewnotifybystore.SelectedItem = null;
            listViewnotifybystore.IsEnabled = false;
            var itemTapped = e.Item as NotificationHistoryByUserModel;
            // Editing needs both conditions: NotifiedByID "42" with UserID 42 and Status exactly
            // "open" opens the edit page, while "Open" or another user's ID falls to the read-only
            // page.
            if (itemTapped.NotifiedByID == MySettings.UserID.ToString() && itemTapped.Status == "open")
            {
                await NavigationManager.Instance.ShowLoader();
                CentralDataManager.Instance.ShopsData.savePageName("StoreNotificationHistory");
                await Navigation.PushAsync(new EditNotificationLatestPage(itemTapped, null, false, true));
            }
            else
            {
                await NavigationManager.Instance.ShowLoader();
                await Navigation.PushAsync(new ReadableNotificationByUser(itemTapped));
            }
            listViewnotifybystore.IsEnabled = true;
        }

        async void ShowComments(object sender, EventArgs e)
        {
            // The tapped view's BindingContext is the row item; the cast throws if it is not a
            // NotificationHistoryByUserModel.
            await PopupNavigation.PushAsync(new NotificationHistoryPopup((NotificationHistoryByUserModel)((BindableObject)sender).BindingContext));
        }

        protected void OnBackButton(object sender, TopMenuBar.TopbarEventArgs e)
        {
            // The top bar is disabled while the pop is requested through NavigationManager.
            TopBarInfo.IsEnabled = false;
            NavigationManager.Instance.PopAsync();
            TopBarInfo.IsEnabled = true;
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the hardware back button as handled, so it does not leave the
            // page; the top bar's back button is the way out.
            return true;
        }
    }
}
