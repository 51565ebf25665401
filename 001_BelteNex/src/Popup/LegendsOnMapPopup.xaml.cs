/*
 * Shows a popup listing map legend items under a title taken from a stored legend string. The
 * constructor picks the title source from the saved page name: for four named pages it reads the
 * map legend setting, clears the page name and stores that string as the legend label; on any
 * other page it reuses the stored label. Taps on the empty-space area or the close button close
 * the popup.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Extensions;
using BelteNex.Services.Data;
using BelteNex.Services.Models;
using BelteNex.Services.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelteNex.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LegendsOnMapPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        public LegendsOnMapPopup(List<LegendItem> list)
        {
            InitializeComponent();

            string rawString = CentralDataManager.Instance.SettingsData.GetSettings().mapLegend;
            var pageTitle = CentralDataManager.Instance.ShopsData.GetPageName();
            // Clearing the page name here means a later open from elsewhere falls back to the
            // label saved on the next line.
            if (pageTitle == "ResultList" || pageTitle == "Hierarchies" || pageTitle == "StoreNotificationHistory" || pageTitle == "AddNewNotification")
            {
                this.Legend.Text = SetLegendLabelTitle(rawString);
                CentralDataManager.Instance.ShopsData.savePageName("");
                CentralDataManager.Instance.SettingsData.SaveLegendLabel(rawString);
            }
            else
            {
                this.Legend.Text = SetLegendLabelTitle(CentralDataManager.Instance.SettingsData.GetLegendLabel());
            }

            // Background clicks are ignored by the base page, so only the tap gesture below closes
            // it.
            this.CloseWhenBackgroundIsClicked = false;

            this.listviewShops.ItemsSource = list;
            listviewShops.ItemSelected += ListviewShops_ItemSelected;

            var tgr = new TapGestureRecognizer();
            tgr.Tapped += (s, e) =>
            {
                ClosePopup();
            };
            myEmptySpace.GestureRecognizers.Add(tgr);
        }

        /// <summary>
        /// Returns the second piece split on "-&gt;", so "Stores-&gt;Open" gives "Open"; a null
        /// value gives an empty title.
        /// </summary>
        public string SetLegendLabelTitle(string rawValue)
        {
            string title = string.Empty;
            if (rawValue != null)
            {
                var components = rawValue.Split(new[] { "->" }, StringSplitOptions.RemoveEmptyEntries);
                title = components[1];
            }
            return title;

        }
        private void ListviewShops_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null; // de-select the row
        }

        void closeButtonTapped(object sender, EventArgs e)
        {
            ClosePopup();
        }

        /// <summary>
        /// Pops the top popup, then also removes this page from the popup stack.
        /// </summary>
        public async Task ClosePopup()
        {
            await Navigation.PopPopupAsync();
            await Navigation.RemovePopupPageAsync(this);
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the popup stays open.
            return true;
        }

    }
}
