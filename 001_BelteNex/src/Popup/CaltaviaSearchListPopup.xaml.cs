/*
 * Shows the view model's picklist in a popup list; tapping an item writes its picklistId into the
 * view model's TdLinxVal, sends a "RefreshMainPageWithTDLinx" message, then closes the popup.
 */
using Rg.Plugins.Popup.Extensions;
using System;
using System.Threading.Tasks;
using BelteNex.Services.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelteNex.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CaltaviaSearchListPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        CaltaviaSearchPicklistViewModel caltaviaSearchPicklistViewModel;
        public CaltaviaSearchListPopup(CaltaviaSearchPicklistViewModel caltaviaSearchPicklistViewModel)
        {
            InitializeComponent();
            this.caltaviaSearchPicklistViewModel = caltaviaSearchPicklistViewModel;
            listviewCaltaviaSearch.ItemsSource = this.caltaviaSearchPicklistViewModel.CaltaviaSearchPicklist;
            listviewCaltaviaSearch.ItemTapped += ListviewCaltaviaSearch_ItemSelected;

            var CloseGesture = new TapGestureRecognizer();
            CloseGesture.Tapped += async (s, e) =>
            {
                ClosePopup();
            };
        }

        async void ListviewCaltaviaSearch_ItemSelected(object sender, ItemTappedEventArgs e)
        {
            // Every item in the list must be a CaltaviaSearchPicklist; any other type throws here.
            var picklistId = ((Services.Models.CaltaviaSearchPicklist)e.Item).picklistId;
            // The value is written before the message is sent, so subscribers holding this view
            // model can read the new value.
            caltaviaSearchPicklistViewModel.TdLinxVal = picklistId;

            // Only subscribers registered for sender type CaltaviaSearchListPopup and this exact
            // message name receive it.
            MessagingCenter.Send<CaltaviaSearchListPopup>(this, "RefreshMainPageWithTDLinx");
            await ClosePopup();
        }


        public async Task ClosePopup()
        {
            // Pops the top popup with animation, then removes this page from the popup stack.
            await Navigation.PopPopupAsync(true);
            await Navigation.RemovePopupPageAsync(this);
        }
    }
}
