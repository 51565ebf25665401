using System;
using BelteNex.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BelteNex.Controls;

namespace BelteNex
{
    /// <summary>
    /// Initializes a new instance of the PrivacyImpressumManual class,
    /// PrivacyImpressumManual loads views as per the condition(privacy,impressum,manual),Initialization of PrivacyImpressumManualServices 
    /// and StopLoader wiill initialize instance of NavigationManager with StopLoader and which will stop loader present on the screen.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrivacyImpressumManual : ContentPage
    {
        private PrivacyImpressumManualViewModel privacyImpressumManualViewModel;
        /// <summary>
        /// Initializes a new instance of the PrivacyImpressumManual class.
        /// </summary>
        public PrivacyImpressumManual(string objPrivacyImprManual)
        {
            InitializeComponent();
            // The TopMenuBar takes the place of the platform navigation bar.
            NavigationPage.SetHasNavigationBar(this, false);
            Init();
            this.privacyImpressumManualViewModel = new PrivacyImpressumManualViewModel(null);

            this.TopBarInfo.NoMenuTitleText = objPrivacyImprManual;

            // The page title also selects the content and must match exactly; any other title
            // requests nothing.
            if (objPrivacyImprManual == "Privacy Note")
            {
                this.privacyImpressumManualViewModel.GetPrivacyNotes();
            }
            if (objPrivacyImprManual == "Impressum")
            {
                this.privacyImpressumManualViewModel.GetImpressum();
            }
            if (objPrivacyImprManual == "User Manual")
            {
                this.privacyImpressumManualViewModel.GetUserManual();
            }

            this.privacyImpressumManualViewModel.PropertyChanged += this.PrivacyImpressumManualViewModel_PropertyChanged;
        }

        /// <summary>
        /// Mail links and redirect links open outside the app; every other link loads inside the
        /// web view.
        /// </summary>
        private void WebViewContent_Navigating(object sender, WebNavigatingEventArgs e)
        {
            if (e.Url.StartsWith("mailto"))
            {
                Device.OpenUri(new Uri(e.Url));

                // Cancelled so the web view does not also try to load the link.
                e.Cancel = true;
            }
            else if (e.Url.Contains("?q="))
            {
                string[] arr = e.Url.Split(new string[] { "?q=" }, StringSplitOptions.None);
                if (arr.Length >= 2)
                    Device.OpenUri(new Uri(arr[1]));
                else
                    Device.OpenUri(new Uri(e.Url));
                e.Cancel = true;
            }
        }

        private async void PrivacyImpressumManualViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only Status becoming true loads content; false is ignored.
            if (e.PropertyName.Equals("Status") && this.privacyImpressumManualViewModel.Status == true)
            {
                await NavigationManager.Instance.StopLoader();

                HtmlWebViewSource view = new HtmlWebViewSource();
                // A null HTML string shows an empty page.
                view.Html = this.privacyImpressumManualViewModel.HtmlString ?? "";
                webViewContent.Source = view;
                // Link handling begins only once the HTML is set.
                webViewContent.Navigating += WebViewContent_Navigating;
            }
        }

        /// <summary>
        /// CheckOnlineOfflineStatus
        /// </summary>
        private void Init()
        {
            App.StartCheckifOnline(this.stackToolbarColor, this);
        }

        /// <summary>
        /// Added OnBackButtonPressed to avoid back navigation
        /// </summary>
        /// <returns></returns>
        protected override Boolean OnBackButtonPressed()
        {
            // Consuming the hardware back button leaves the top bar's back button as the only way
            // off this page.
            return true;
        }

        /// <summary>
        /// Custom event for OnBackButton click.
        /// </summary>
        /// <param name="sender">as object</param>
        /// <param name="e">as TopbarEventArgs</param>
        protected async void OnBackButton(object sender, TopMenuBar.TopbarEventArgs e)
        {
            // Disabled while popping so a second tap cannot pop twice.
            TopBarInfo.IsEnabled = false;
            await NavigationManager.Instance.PopAsync();
            TopBarInfo.IsEnabled = true;
        }
    }
}
