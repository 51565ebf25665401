/*
 * Shows the check-in history for the store identified by the tDLinx string passed in. The
 * constructor creates the view model, asks it to load the history and binds the page to it.
 * Changes to the model's Status property then decide what appears: the list when it has rows, a
 * no-check-in label when it is empty, or an error toast when loading failed. A "RefreshPage"
 * message from App rechecks connectivity and updates the list and the toolbar colour. The hardware
 * back button is ignored, so the page is left only through its back handlers.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BelteNex.Services.ViewModels;
using System.Threading.Tasks;
using System.ComponentModel;
using Rg.Plugins.Popup.Services;
using BelteNex.Popup;

namespace BelteNex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CheckInHistoryStory : ContentPage
    {
        CheckInHistoryStoreViewModel model;
        String _tdLinx;
        bool isOnline;

        public CheckInHistoryStory(String tDLinx)
        {
            InitializeComponent();
            TopBarInfo.NoMenuTitleText = AppResources.checkin_history;
            Init();
            _tdLinx = tDLinx;
            model = new CheckInHistoryStoreViewModel(tDLinx);
            // Results reach the page through the Status property change handled in
            // Model_PropertyChanged.
            model.GetCheckInStoreHistoryCommand(null);
            BindingContext = model;
            NavigationPage.SetHasNavigationBar(this, false);
            model.PropertyChanged += Model_PropertyChanged;
            // Each "RefreshPage" message from App rechecks the connection; when offline, taps on
            // the list are disabled and the toolbar turns red.
            MessagingCenter.Subscribe<App>(this, "RefreshPage", (sender) =>
            {
                isOnline = App.CheckIfInternet();

                if (isOnline)
                {
                    listViewCheckInHistory.IsEnabled = true;
                    stackToolbarColor.BackgroundColor = Color.FromHex("#00F000");
                }
                else
                {
                    listViewCheckInHistory.IsEnabled = false;
                    stackToolbarColor.BackgroundColor = Color.Red;
                }
            });
            listViewCheckInHistory.ItemTapped += CheckInUserSelection;
        }

        private void CheckInUserSelection(object sender, ItemTappedEventArgs e)
        {
            // Clearing the selection right after a tap stops the row from staying highlighted, so
            // the same row can be tapped again.
            listViewCheckInHistory.SelectedItem = null;
        }

        private void Init()
        {
            App.StartCheckifOnline(stackToolbarColor, this);
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true cancels the hardware back press.
            return true;
        }

        async void OnBackClicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        private async void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // When Status is true, a non-empty list is shown and an empty one shows the
            // no-check-in label instead.
            if(e.PropertyName.Equals("Status") && model.Status)
            {
                if(model.CheckInList.Count > 0)
                {
                    listViewCheckInHistory.IsVisible = true;
                    listViewCheckInHistory.ItemsSource = model.CheckInList;
                }
                else
                {
                    lb_nocheckin.IsVisible = true;
                }
            }else if(e.PropertyName.Equals("Status") && !model.Status)
            {
                // On iOS the error also appears in a popup for one second before the toast.
                if(Device.RuntimePlatform == "iOS")
                {
                    await PopupNavigation.PushAsync(new iOSAlertPopup(AppResources.trylater_err_msg_), true);
                    await Task.Delay(1000);
                    await PopupNavigation.PopAllAsync(true);
                }
                DependencyService.Get<IToastMessage>().ShowLongAlert(AppResources.trylater_err_msg_);
            }
         }

        protected async void OnBackButton(Object sender, Controls.TopMenuBar.TopbarEventArgs e)
        {
            // Disabling the top bar while the pop runs stops a second tap from popping twice.
            TopBarInfo.IsEnabled = false;
            await NavigationManager.Instance.PopAsync();
            TopBarInfo.IsEnabled = true;
        }
    }
}
