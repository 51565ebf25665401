/*
 * A popup menu showing the user's name, with entries that open the offline data, store list,
 * hierarchies, notifications, settings, about and sign-out pages. The constructor reads the user
 * name and ID and checks connectivity once. It then enables, shows or greys out entries from that
 * check and from the stored settings. Each tap handler disables its entry, awaits ClosePopup,
 * pushes its page through NavigationManager, then re-enables the entry.
 */
using System;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Rg.Plugins.Popup.Pages;
using BelteNex.Services;
using BelteNex.Services.Data;
using BelteNex.Helpers;
using System.Threading.Tasks;
using System.Diagnostics;

namespace BelteNex
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class ShortMenuPage : PopupPage
    {
        /// <summary>
        /// Set once in the constructor, so the menu's state does not follow connectivity changes
        /// while the popup is open.
        /// </summary>
        bool isOnline;
        string _userID;
        string _userName;
        public ShortMenuPage()
        {
            InitializeComponent();
            CloseWhenBackgroundIsClicked = true;
            // If the "TDUserName" property is absent, the exception is logged and _userName stays
            // null, leaving the label blank.
            try { _userName = Application.Current.Properties["TDUserName"].ToString(); }
            catch (Exception e) { Logger.Log(this.ToString(), String.Empty, e.StackTrace, e.Message, LogType.Error); }

            lblUserName.Text = _userName;
            _userID = MySettings.UserID.ToString(); ;
            isOnline = App.CheckIfInternet();

            // Any "RefreshPage" message sent by App dismisses this menu.
            MessagingCenter.Subscribe<App>(this, "RefreshPage", async (sender) =>
            {
                await ClosePopup();

            });

            if (isOnline)
            {               
                stackAbout.IsEnabled = true;
                stackOffline.IsEnabled = true;
                stackStoreList.IsEnabled = true;               
                settingsID.IsEnabled = true;
                notificationsID.IsEnabled = true;

                hierrarchiesID.IsEnabled = true;

                bool hasHierarchies = CentralDataManager.Instance.SettingsData.GetSettings().hasHierarchies;
                bool hasCustNotifications = CentralDataManager.Instance.SettingsData.GetSettings().hasCustNotifications;     
                

                // This overrides the enable made just above, so notifications are usable only when
                // dataAreaVal equals "1409". For example, with hasCustNotifications true and
                // another dataAreaVal, the entry is visible but disabled.
                if(CentralDataManager.Instance.SettingsData.GetSettings().dataAreaVal == "1409")
                {
                    notificationsID.IsEnabled = true;
                }
                else
                {
                    notificationsID.IsEnabled = false;
                }
                
                
                // Visibility is only ever switched on here. When a flag is false, the entry keeps
                // whatever visibility the markup gives it.
                if (hasHierarchies)
                {
                    hierrarchiesID.IsVisible = true;
                }
                if (hasCustNotifications)
                {
                    notificationsID.IsVisible = true;
                }
            }
            else
            {
                // Offline, only the notifications and hierarchies entries are disabled here. The
                // store list and settings entries get grey text, but their enabled state is not
                // changed by this branch.
                notificationsID.IsEnabled = false;
                hierrarchiesID.IsEnabled = false;
                stackAbout.IsEnabled = true;
                stackOffline.IsEnabled = true;
                storeListMenu.TextColor = Color.FromHex("#b2b2b2");
                notificationsMenu.TextColor = Color.FromHex("#b2b2b2");
                settingsMenu.TextColor = Color.FromHex("#b2b2b2");
                hierarchiesMenu.TextColor = Color.FromHex("#b2b2b2");
            }

            offlineMenu.Text = AppResources.menuofflinedata;
            storeListMenu.Text = AppResources.menu_storelist;
            hierarchiesMenu.Text = AppResources.menuhierarchies;
            notificationsMenu.Text = AppResources.menu_notification;
            settingsMenu.Text = AppResources.menusettings;
            aboutMenu.Text = AppResources.menuabout;
            logoutMenu.Text = AppResources.menulogout;


          

            // Tapping the spacer view also closes the menu, in addition to
            // CloseWhenBackgroundIsClicked.
            var tap = new TapGestureRecognizer();
            tap.Tapped += async (s, e) => await ClosePopup();
            myEmptySpace.GestureRecognizers.Add(tap);
        }


        /// <summary>
        /// Disabling the row while the awaits run stops a second tap from pushing the page twice.
        /// The loader covers the page construction and push.
        /// </summary>
        private async void OnOfflineTapped(object sender, EventArgs e)
        {
            stackOffline.IsEnabled = false;
            await ClosePopup();
            await NavigationManager.Instance.ShowLoader();
            await NavigationManager.Instance.PushAsync(new OfflineDataPage());
            await NavigationManager.Instance.StopLoader();
            stackOffline.IsEnabled = true;
        }

        /// <summary>
        /// Same guard pattern as OnOfflineTapped, but without the loader.
        /// </summary>
        private async void OnStoreListTapped(object sender, EventArgs e)
        {
           
            stackStoreList.IsEnabled = false;
            await ClosePopup();
            await NavigationManager.Instance.PushAsync(new ShopsNearMeListPage(false));
            stackStoreList.IsEnabled = true;
        }

        private async void OnHierarchiesTapped(object sender, EventArgs e)
        {

            hierrarchiesID.IsEnabled = false;
            await ClosePopup();
            await NavigationManager.Instance.PushAsync(new Hierarchies());
            hierrarchiesID.IsEnabled = true;
        }

        private async void OnNotificationsTapped(object sender, EventArgs e)
        {

            notificationsID.IsEnabled = false;
            await ClosePopup();
            // _userID was read from MySettings when the menu was built, not at tap time.
            await NavigationManager.Instance.PushAsync(new NotificationHistoryByUser(_userID));
            notificationsID.IsEnabled = true;
        }

        private async void OnSettingsTapped(object sender, EventArgs e)
        {
            settingsID.IsEnabled = false;
            await ClosePopup();
            await NavigationManager.Instance.PushAsync(new SettingsPage());
            settingsID.IsEnabled = true;
        }

        private async void OnAboutTapped(object sender, EventArgs e)
        {
            stackAbout.IsEnabled = false;
            await ClosePopup();
            await NavigationManager.Instance.ShowLoader();
            await NavigationManager.Instance.PushAsync(new AboutPage());
            await NavigationManager.Instance.StopLoader();
            stackAbout.IsEnabled = true;
        }


        /// <summary>
        /// The menu is removed first, then the Signout popup is pushed on the popup stack. This
        /// entry has no disable guard.
        /// </summary>
        private async void OnLogoutTapped(object sender, EventArgs e)
        {
            await ClosePopup();
            await Rg.Plugins.Popup.Services.PopupNavigation.PushAsync(new Signout(), true);
        }

        /// <summary>
        /// Removal happens only on Android or iOS, and both branches make the same call. Failures
        /// are logged and not rethrown, so callers still go on to navigate.
        /// </summary>
        public async Task ClosePopup()
        {
            try
            {

                if (Device.RuntimePlatform == Device.Android)
                {
                    await Navigation.RemovePopupPageAsync(this, true);
                }

                if (Device.RuntimePlatform == Device.iOS)
                {
                    await Navigation.RemovePopupPageAsync(this, true);
                }


            }
            catch (Exception e)
            {
                Logger.Log(this.ToString(), String.Empty, e.StackTrace, e.Message, LogType.Error);
            }

        }

    }
}
