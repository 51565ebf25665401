/*
 * Page whose button handler opens a StoreNotificationHistory page modally with a fixed string
 * argument.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelteNex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Search : ContentPage
    {
        public Search()
        {
            // Loads the compiled XAML layout; named elements are unset before this call.
            InitializeComponent();
        }
        async void NavigateButton(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new StoreNotificationHistory("01996592"));
        }
    }
}
