/*
 * A popup page that shows the given alert text in lblAlert. The text can only be set after
 * InitializeComponent has created that label.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using BelteNex.Services.Data;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelteNex.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class iOSAlertPopup : PopupPage
    {
		public iOSAlertPopup(string alert)
        {
            InitializeComponent();
			lblAlert.Text = alert;


        }


    }
}
