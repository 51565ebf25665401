/*
 * Shows store pictures in a rotator inside a popup that closes only through its close icon,
 * because background taps are turned off and the back button is swallowed.
 */
using System;
using System.Collections.Generic;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Extensions;
using BelteNex.Services.Models;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelteNex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MultipleStoreImages : PopupPage
    {
        string image;
        List<OthersPictureStoreDetails> _images;

        public MultipleStoreImages(string photoURL, List<OthersPictureStoreDetails> images)
        {
            InitializeComponent();
            image = photoURL;
            _images = new List<OthersPictureStoreDetails>();
            _images = images;
            // The rotator is bound to the list passed in by the caller.
            rotator.ItemsSource = _images;

            var closeTap = new TapGestureRecognizer();
            closeTap.Tapped += async (s, e) => {
                ClosePopup();
            };
            iconClose.GestureRecognizers.Add(closeTap);

            CloseWhenBackgroundIsClicked = false;
        }

        public async Task ClosePopup()
        {
            try
            {
                 // Any failure to remove the popup is written to the console, not thrown to the
                 // tap handler.
                 await Navigation.RemovePopupPageAsync(this);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so it neither closes the popup nor
            // navigates back.
            return true;
        }
    }
}
