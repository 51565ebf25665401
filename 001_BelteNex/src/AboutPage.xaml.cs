using System;
using Plugin.DeviceInfo;
using BelteNex.Controls;
using BelteNex.Services.Data;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelteNex
{
    /// <summary>
    /// About page: app name, version, data area, the meaning of the icons, and links to the
    /// privacy note, the user manual and the impressum.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage : ContentPage
    {
        public AboutPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            App.StartCheckifOnline(this.stackToolbarColor, this);
            MessagingCenter.Subscribe<App>(this, "RefreshPage", sender => stackToolbarColor.BackgroundColor = App.CheckIfInternet() ? Color.FromHex("#00F000") : Color.Red);
            stackToolbarColor.BackgroundColor = App.CheckIfInternet() ? Color.FromHex("#00F000") : Color.Red;
            TopBarInfo.NoMenuTitleText = AppResources.menuabout;

            lblTitle.Text = "BelteNex";
            lblVersion.Text = "Version: ";
            versionID.Text = CrossDeviceInfo.Current.AppVersion;
            lblcopyright.Text = "© " + DateTime.Now.Year;
            lblStatusofData.Text = "Status of data: ";
            dataID.Text = CentralDataManager.Instance.SettingsData.GetSettings()?.dataStatus;

            lbllocation.Text = AppResources.lbl_near_me;
            lblRefresh.Text = AppResources.reset;
            lblLegend.Text = AppResources.Legend;
            lblmap.Text = AppResources.lbl_stores;
            lblarchive.Text = AppResources.downloadSearchResults;
            lblsavedQueries.Text = AppResources.saved_search_queries;
            lblMissingStores.Text = AppResources.add_notification;
            lblCompanyAccount.Text = AppResources.hierarchy;
            lblContinueWith.Text = AppResources.continue_with;
            lblSave.Text = AppResources.save;
            lblHierrachies.Text = AppResources.hierarchies_title;
            lblMenu.Text = "Menu";
            lblDone.Text = AppResources.apply_search_criteria;
            lblInfo.Text = AppResources.information_lbl;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // ShortMenuPage shows the loader before pushing this page.
            NavigationManager.Instance.StopLoader();
        }

        protected override bool OnBackButtonPressed()
        {
            // As on the other pages, the top bar's back button is the way off this page.
            return true;
        }

        protected async void OnBackButton(object sender, TopMenuBar.TopbarEventArgs e)
        {
            TopBarInfo.IsEnabled = false;
            await NavigationManager.Instance.PopAsync();
            TopBarInfo.IsEnabled = true;
        }

        async void OnPrivacyTapped(object sender, EventArgs e)
        {
            await OpenDocument("Privacy Note");
        }

        async void OnUserManualTapped(object sender, EventArgs e)
        {
            await OpenDocument("User Manual");
        }

        async void OnImpressumTapped(object sender, EventArgs e)
        {
            await OpenDocument("Impressum");
        }

        /// <summary>
        /// The title must be one PrivacyImpressumManual checks, as it also picks the document.
        /// PrivacyImpressumManual stops the loader once the document arrives.
        /// </summary>
        async System.Threading.Tasks.Task OpenDocument(string title)
        {
            await NavigationManager.Instance.ShowLoader();
            await NavigationManager.Instance.PushAsync(new PrivacyImpressumManual(title));
        }
    }
}
