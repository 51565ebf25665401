/*
 * Shows one user's notification history in a list, filtered by a status picker. The constructor
 * creates the view model, starts loading the history and subscribes to refresh messages. When the
 * model raises a "Status" change, Model_PropertyChanged either shows the list or the empty label,
 * and then calls PickerData to apply the current filter. Tapping a row opens an edit page for
 * "open" items and a read-only page for all other items. Messages from NewCustomerNotification and
 * EditNotificationLatestPage reset the page to its loading state, set the picker to "open" and
 * reload.
 */
using System;
using System.ComponentModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BelteNex.Controls;
using BelteNex.Services.ViewModels;
using BelteNex.Helpers;
using BelteNex.Services.Data;
using BelteNex.Services.Models;
using BelteNex.Services;
using System.Linq;
using Rg.Plugins.Popup.Services;
using BelteNex.Popup;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.PlatformConfiguration;
using System.Threading.Tasks;

namespace BelteNex {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationHistoryByUser : ContentPage {

        string userName;

        NotificationHistoryByUserVM model;
        
        NotificationHistoryByUserModel notificationHistoryByUserModel;

        CustomerNotificationViewModel customerNotificationVM;

        TDLoader tDLoader;

        /// <summary>
        /// Set by the "RefreshPage" message from the result of App.CheckIfInternet.
        /// </summary>
        bool isOnline = false;

        /// <summary>
        /// Holds the status string for the last non-"all" picker choice. PickerData compares item
        /// Status against it.
        /// </summary>
        string statusVerification = null;

        /// <summary>
        /// The order matters because PickerData reads the selected index: 0 is all, 1 is open, 2 is
        /// not accepted and 3 is accepted.
        /// </summary>
        string[] _pickerFields = { AppResources.status_all, AppResources.status_open, AppResources.status_not_accepted, AppResources.status_accepted };

        public NotificationHistoryByUser(string _userName) {
            InitializeComponent();
            tDLoader = new TDLoader();
            notificationHistoryByUserModel = new NotificationHistoryByUserModel();
            customerNotificationVM = new CustomerNotificationViewModel(null);
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);

            TopBarInfo.IsEnabled = false;

            userName = _userName;
            model = new NotificationHistoryByUserVM(userName);
            model.AddressLabel = AppResources.Street;
            model.CityLabel = AppResources.City;
            model.TypeLabel = AppResources.Type;

            // The result comes back through the model's "Status" property change, which
            // Model_PropertyChanged handles.
            model.GetNotificationHistoryCommand.Invoke(null);
            customerNotificationVM.GetNotificationFieldCommand.Invoke();

            TopBarInfo.NotificationTitle = AppResources.notification_history_title;

            model.PropertyChanged += Model_PropertyChanged;
            listViewnotifybyuser.ItemTapped += NotificationListByUser;

            StatusPickerID.ItemsSource = _pickerFields;
            // The index is set before the handler is attached, so PickerData does not run here.
            // The "open" filter is first applied once the load reports Status.
            StatusPickerID.SelectedIndex = 1;
            StatusPickerID.SelectedIndexChanged += StatusPicker_SelectedIndexChanged;
            // On iOS the picker commits only when the user finishes choosing, so
            // SelectedIndexChanged fires once instead of on every scroll step.
            StatusPickerID.On<iOS>().SetUpdateMode(UpdateMode.WhenFinished);

            // Reflects connectivity: a green toolbar and an enabled list when online, a red
            // toolbar and a disabled list when offline.
            MessagingCenter.Subscribe<App>(this, "RefreshPage", async (sender) => {
                isOnline = App.CheckIfInternet();
                if (isOnline)
                {
                    stackToolbarColor.BackgroundColor = Color.FromHex("#00F000");
                    listViewnotifybyuser.IsEnabled = true;
                }
                else
                {
                    stackToolbarColor.BackgroundColor = Color.Red;
                    listViewnotifybyuser.IsEnabled = false;
                }
            });

            // Puts the page back into its loading state and reloads after a new notification is
            // created. If the picker was not already on "open", setting index 1 also runs
            // PickerData on the current data.
            MessagingCenter.Subscribe<NewCustomerNotification>(this, "RefreshNotificationPage", async (sender) =>
            {
                listViewnotifybyuser.IsVisible = false;
                StatusPickerID.SelectedIndex = 1;
                StackPickerID.IsVisible = false;
                activityIndicator.IsRunning = true;
                activityIndicator.IsVisible = true;
                TopBarInfo.IsEnabled = true;
                lb_noNotification.IsVisible = false;

                model.GetNotificationHistoryCommand.Invoke(null);

                // Removing before adding leaves exactly one subscription. Removing a handler that
                // is not attached does nothing, so repeated messages cannot stack up handlers.
                model.PropertyChanged -= Model_PropertyChanged;
                model.PropertyChanged += Model_PropertyChanged;
            });

            // Same reset and reload as the new-notification message, triggered after an edit.
            MessagingCenter.Subscribe<EditNotificationLatestPage>(this, "RefreshEditNotificationPage", async (sender) =>
            {
                listViewnotifybyuser.IsVisible = false;
                StatusPickerID.SelectedIndex = 1;
                StackPickerID.IsVisible = false;
                activityIndicator.IsRunning = true;
                activityIndicator.IsVisible = true;
                TopBarInfo.IsEnabled = true;
                lb_noNotification.IsVisible = false;

                model.GetNotificationHistoryCommand.Invoke(null);

                model.PropertyChanged -= Model_PropertyChanged;
                model.PropertyChanged += Model_PropertyChanged;
            });

        }

        public void PickerData()
        {
            // Example: index 2 sets "not accepted", and only items whose Status equals that string
            // exactly are kept.
            int statusID = StatusPickerID.SelectedIndex;

            if (statusID == 1) //OPEN
            {
                statusVerification = "open";
            }
            else if (statusID == 2) //NOT ACCEPTED
            {
                statusVerification = "not accepted";
            }
            else if (statusID == 3) //ACCEPTED
            {
                statusVerification = "accepted";
            }

            // "All" shows the page's own model list unfiltered. The other choices filter the view
            // model held by CentralDataManager's shop data.
            if (statusID == 0)
            {
                listViewnotifybyuser.IsVisible = true;
                lb_noNotification.IsVisible = false;
                listViewnotifybyuser.ItemsSource = model.NotificationListByUser;
                return;
            }

            if (statusID != 0) 
            {
                CentralDataManager centralDataManager = BelteNex.Services.Data.CentralDataManager.Instance;
                NotificationHistoryByUserVM notificationHistorybyuser = centralDataManager.ShopsData.GetNotificationViewModel();
                var filteredNotifications = notificationHistorybyuser.NotificationListByUser.Where(x => x.Status == statusVerification.ToString()).ToList();


                // An empty result hides the list and shows the no-notification label. The picker
                // row stays visible so the user can pick another status.
                if (filteredNotifications.Count > 0)
                {
                    listViewnotifybyuser.IsVisible = true;
                    StackPickerID.IsVisible = true;
                    listViewnotifybyuser.ItemsSource = filteredNotifications;
                    lb_noNotification.IsVisible = false;
                }
                else
                {
                    listViewnotifybyuser.IsVisible = false;
                    lb_noNotification.IsVisible = true;
                }
            }
        }

        private void StatusPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            PickerData();
        }

        private async void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            // Only "Status" changes are handled; all other property names are ignored. True leads
            // to showing the list or the empty label, while false leads to the error message.
            if (e.PropertyName.Equals("Status") && model.Status == true)
            {
                if (model.NotificationListByUser.Count > 0)
                {
                    listViewnotifybyuser.IsVisible = true;
                    StackPickerID.IsVisible = true;
                    // Applies the currently selected filter to the freshly loaded data.
                    PickerData();
                    await NavigationManager.Instance.StopLoader();
                    activityIndicator.IsRunning = false;
                    activityIndicator.IsVisible = false;
                    TopBarInfo.IsEnabled = true;
                }
                else
                {
                    lb_noNotification.IsVisible = true;
                    await NavigationManager.Instance.StopLoader();
                    activityIndicator.IsRunning = false;
                    activityIndicator.IsVisible = false;
                    TopBarInfo.IsEnabled = true;
                }
            }
            else if (e.PropertyName.Equals("Status") && model.Status == false)
            {
                // On iOS an alert popup is shown for one second and then closed. The toast below
                // is shown on every platform.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    await PopupNavigation.PushAsync(new iOSAlertPopup(AppResources.trylater_err_msg_), true);
                    await Task.Delay(1000);
                    await PopupNavigation.PopAllAsync(true);
                }
                DependencyService.Get<IToastMessage>().ShowLongAlert(AppResources.trylater_err_msg_);
                await NavigationManager.Instance.StopLoader();
                activityIndicator.IsRunning = false;
                activityIndicator.IsVisible = false;
                TopBarInfo.IsEnabled = true;
            }
        }

        private async void NotificationListByUser(object sender, ItemTappedEventArgs e)
        {
            // Clearing the selection lets the same row be tapped again. Disabling the list blocks
            // a second tap while navigation is in progress.
            listViewnotifybyuser.SelectedItem = null;
            listViewnotifybyuser.IsEnabled = false;
            try
            {
                NotificationHistoryByUserModel itemTapped = e.Item as NotificationHistoryByUserModel;

                // If the tapped item is not a NotificationHistoryByUserModel, itemTapped is null
                // and the catch block handles the exception.
                if (itemTapped.Status == "open")
                {
                    await NavigationManager.Instance.ShowLoader();
                    await NavigationManager.Instance.PushAsync(new EditNotificationLatestPage(itemTapped,null, false, true));
                }
                else
                {
                    await NavigationManager.Instance.ShowLoader();
                    // Read-only items are pushed through this page's own Navigation, not through
                    // NavigationManager.
                    await Navigation.PushAsync(new ReadableNotificationByUser(itemTapped));
                }

                listViewnotifybyuser.IsEnabled = true;
            }
            catch (Exception ex)
            {
                // Stops the loader started above so it does not stay on screen when navigation
                // fails.
                await NavigationManager.Instance.StopLoader();
                listViewnotifybyuser.IsEnabled = true;
                Console.WriteLine(ex.Message);
            }
        }

        async void ShowComments(object sender, EventArgs e)
        {
            // The button's BindingContext is the row's item, which is passed to the comments
            // popup.
            await PopupNavigation.PushAsync(new NotificationHistoryPopup((NotificationHistoryByUserModel)((BindableObject)sender).BindingContext));
        }

        protected async void MissingBtn(object sender, TopMenuBar.TopbarEventArgs e)
        {
            await NavigationManager.Instance.ShowLoader();
            // The new-notification page can later send "RefreshNotificationPage", which reloads
            // this list.
            await NavigationManager.Instance.PushAsync(new NewCustomerNotification());
        }


        protected void OnBackButton(object sender, TopMenuBar.TopbarEventArgs e)
        {

            // The top bar is disabled around the pop to reduce repeated back taps.
            TopBarInfo.IsEnabled = false;
            NavigationManager.Instance.PopAsync();
            TopBarInfo.IsEnabled = true;
        }


        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back button, so leaving the page goes through
            // the top bar's back action.
            return true;
        }
    }
}
