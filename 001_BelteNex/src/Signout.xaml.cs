/*
 * Confirmation popup for signing out. Tapping no only removes the popup. Tapping yes clears the
 * settings criteria and signed-in flag, closes the popup, signs out through a new auth model that
 * is marked offline when there is no internet, shows a success message (on iOS also a timed alert
 * popup) and hands off to the navigation manager. The toolbar colour shows connectivity and is set
 * again whenever App sends a RefreshPage message.
 */
using System;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using BelteNex.Popup;
using BelteNex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelteNex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Signout : Rg.Plugins.Popup.Pages.PopupPage
    {
        AuthViewModel authModel;
        Services.ViewModels.SettingsViewModel viewModel;
        private bool isOnline;

        public Signout()
        {
            InitializeComponent();
            Init();
            viewModel = new Services.ViewModels.SettingsViewModel();
            NavigationPage.SetHasNavigationBar(this, false);

            MessagingCenter.Subscribe<App>(this, "RefreshPage", async (sender) =>
            {
                Init();
            });
        }

        async void NoBtnClicked(object sender, EventArgs e)
        {
            await ClosePopup();
        }

        async void YesBtnClicked(object sender, EventArgs e)
        {
            viewModel.CriteriaId = null;
            Services.Data.CentralDataManager.Instance.SettingsData.HasSignedIn = false;
            // The popup is removed before sign-out starts, so the rest of this handler runs with
            // the page already off the popup stack.
            await ClosePopup();
            authModel = new AuthViewModel(null);
         
            authModel.IsOffline = !App.HasInternet;
            authModel.SignOut();

            if (Device.RuntimePlatform == "iOS"){
                await PopupNavigation.PushAsync(new iOSAlertPopup(AppResources.logout_success_msg));
                await System.Threading.Tasks.Task.Delay(1000);
                // Pops every open popup, which includes the alert pushed above once its one-second
                // delay ends.
                await PopupNavigation.PopAllAsync();
            }
            DependencyService.Get<IToastMessage>().ShowLongAlert(AppResources.logout_success_msg);
            await NavigationManager.Instance.SignOutApp(false);
        }

        public async System.Threading.Tasks.Task ClosePopup()
        {
            await Navigation.RemovePopupPageAsync(this);
        }

        private void Init()
        {
            isOnline = App.CheckIfInternet();
            if (isOnline)
            {
                stackToolbarColor.BackgroundColor = Color.FromHex("#85C63F");
            }
            else
            {
                stackToolbarColor.BackgroundColor = Color.Red;
            }
        }
    }
}
