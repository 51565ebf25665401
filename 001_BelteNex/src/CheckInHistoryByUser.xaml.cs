/*
 * Shows one user's check-in history and lets the user open a store's details from it. The
 * constructor builds a view model for the given user id and starts its load. It then reacts to the
 * view model's Status changes: on success it fills the list or shows a no-check-ins label, and on
 * failure it shows a try-later message. A "RefreshPage" message from App toggles the list and the
 * toolbar colour according to connectivity. That subscription is removed when the page disappears.
 */
using System;
using System.Threading.Tasks;
using BelteNex.Controls;
using BelteNex.Helpers;
using BelteNex.Services;
using BelteNex.Services.Models;
using BelteNex.Services.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelteNex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CheckInHistoryByUser : ContentPage
    {
        CheckInHistoryByUserSelectionVM model;        
        private string _userID;
        private bool isOnline;

        public CheckInHistoryByUser (string usrid)
		{
			InitializeComponent ();
            TopBarInfo.NoMenuTitleText = AppResources.checkin_history;
            Init();
            _userID = usrid;    
            NavigationPage.SetHasNavigationBar(this, false);
            model = new CheckInHistoryByUserSelectionVM(_userID);
            model.GetCheckInHistorySelectionCommand(null);
            model.PropertyChanged += Model_PropertyChanged;
            listViewCheckByUser.ItemTapped += CheckInUserSelection;

            this.BindingContext = model;

            // Runs on each "RefreshPage" message sent by App and rechecks connectivity. When
            // offline it disables the list so taps cannot start navigation, and it colours the
            // toolbar to match.
            MessagingCenter.Subscribe<App>(this, "RefreshPage", (sender) => {
                isOnline = App.CheckIfInternet();
                if (isOnline)
                {
                    listViewCheckByUser.IsEnabled = true;                                    

                    stackToolbarColor.BackgroundColor = Color.FromHex("#00F000");
                }
                else
                {
                    listViewCheckByUser.IsEnabled = false;                    

                    stackToolbarColor.BackgroundColor = Color.Red;
                }

            });
        }

        private void Init()
        {
            App.StartCheckifOnline(stackToolbarColor, this);
        }

        /// <summary>
        /// Returning true consumes the hardware back press, so the page can only be left through
        /// OnBackButton or OnBackClicked.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        private async void CheckInUserSelection(object sender, ItemTappedEventArgs e)
        {
            // Clearing the selection lets the same row be tapped again without a lingering
            // highlight.
            listViewCheckByUser.SelectedItem = null;

            try
            {
                var itemTapped = e.Item as CheckInHistoryUserModel;
                await NavigationManager.Instance.ShowLoader();
                await NavigationManager.Instance.PushAsync(new StoreDetailInfo(itemTapped.TDLinx, false));
            }
            catch (Exception ex)
            {
                // Failures from the cast, the loader or the push are only logged, and the page
                // stays where it is.
                Logger.Log($"{this.ToString()}", string.Empty, ex.StackTrace, ex.Message, Services.LogType.ERROR);
            }
        }

        private async void Model_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only Status changes are handled. When Status is true, the list is filled, or the
            // no-check-in label is shown if the list is empty.
            if (e.PropertyName.Equals("Status") && model.Status)
            {
                if (model.CheckInListByUser.Count > 0)
                {
                    listViewCheckByUser.IsVisible = true;
                    listViewCheckByUser.ItemsSource = model.CheckInListByUser;
                }
                else
                {
                    lb_nocheckin.IsVisible = true;
                }
            }
            else if (e.PropertyName.Equals("Status") && !model.Status)
            {
                // On iOS the message also appears in a popup for one second before every popup is
                // closed. A toast follows on all platforms.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation
                        .PushAsync(new Popup.iOSAlertPopup(AppResources.trylater_err_msg_));

                    await Task.Delay(1000);

                    await Rg.Plugins.Popup.Services.PopupNavigation.PopAllAsync();
                }

                DependencyService.Get<IToastMessage>().ShowLongAlert(AppResources.trylater_err_msg_);
            }
        }

        protected void OnBackButton(object sender, TopMenuBar.TopbarEventArgs e)
        {
            TopBarInfo.IsEnabled = false;
            Navigation.PopAsync();
            TopBarInfo.IsEnabled = true;
        }

        private async void OnBackClicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<App>(this, "RefreshPage");
        }
    }
}
