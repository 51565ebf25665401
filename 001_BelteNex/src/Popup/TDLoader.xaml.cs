/*
 * A popup loader that reapplies the saved app language each time it appears, shows a localized
 * loading label and cannot be dismissed with the back button.
 */
using Plugin.Multilingual;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelteNex.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TDLoader : PopupPage
    {
        string CurrentLanguageShort;
        public TDLoader()
        {
            InitializeComponent();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Without a saved language code, the current culture is kept.
            if (Application.Current.Properties.ContainsKey("CurrentLanguageShort"))
            {
                CurrentLanguageShort = Application.Current.Properties["CurrentLanguageShort"].ToString();
                CrossMultilingual.Current.CurrentCultureInfo = new CultureInfo(CurrentLanguageShort);
                AppResources.Culture = CrossMultilingual.Current.CurrentCultureInfo;
            }
            lblLoading.Text = AppResources.LoadingLabel;
        }
        protected override bool OnBackButtonPressed()
        {
            // Returning true handles the back press, so the loader stays open until code closes
            // it.
            return true;
        }
    }
}
