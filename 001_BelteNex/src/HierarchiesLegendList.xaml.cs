/*
 * Shows a popup legend that pairs an icon with a name for each hierarchy level of an account type.
 * The constructor starts the view model's company-level load and shows a busy indicator. When the
 * model reports a Status change, success turns each company level into an icon and name row, fills
 * the list and hides the indicator, while failure shows a toast. Tapping a row only clears the
 * selection, and the button removes the popup.
 */
using RestSharp;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BelteNex.Services;
using BelteNex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelteNex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HierarchiesLegendList : PopupPage
    {
        private HierarchiesViewModel model;
        List<HierarchyIconItem> hierarchiesLegendIconList;

        public class HierarchyIconItem
        {
            public string HierarchyIcon { get; set; }
            public string HierarchyLevelName { get; set; }
        };

        public HierarchiesLegendList(int accountTypeID)
        {
            InitializeComponent();

            model = new HierarchiesViewModel(null);
            hierarchiesLegendIconList = new List<HierarchyIconItem>();

            activityIndicator.IsVisible = true;
            activityIndicator.IsRunning = true;
            model.HierarchiesCompanyLevelCommand(accountTypeID);
            // The list is filled only by Status changes raised after this subscription.
            model.PropertyChanged += Model_PropertyChanged;
            HierarchyList.ItemTapped += HierarchyList_ItemTapped;

        }

        private async void Model_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName.Equals("Status") && model.Status)
                {

                    foreach (var item in model.CompanyLevel)
                    {
                        // The icon file name comes from the level id, so LevelId 3 gives
                        // "h_3.png".
                        hierarchiesLegendIconList.Add(new HierarchyIconItem
                        {
                            HierarchyIcon = "h_" + item.LevelId + ".png",
                            HierarchyLevelName = item.LevelName
                        });
                    }

                    HierarchyList.ItemsSource = hierarchiesLegendIconList;
                    activityIndicator.IsVisible = false;
                    activityIndicator.IsRunning = false;

                }
                else if (e.PropertyName.Equals("Status") && !model.Status)
                {

                    DependencyService.Get<IToastMessage>().ShowLongAlert(AppResources.trylater_err_msg_);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged here because an async void handler has no caller to receive
                // them.
                Logger.Log(this.ToString(), string.Empty, ex.StackTrace, ex.Message, LogType.CatchError);
            }
        }

        void HierarchyList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Clearing SelectedItem stops a tapped row from staying highlighted, since the rows
            // are for display only.
            HierarchyList.SelectedItem = null;
        }

        public async Task closepopup()
        {

            await Navigation.RemovePopupPageAsync(this);

        }

        void OnButtonClicked(System.Object sender, System.EventArgs args)
        {
            // The call is not awaited, so the click handler returns before the popup has been
            // removed.
            closepopup();
        }
    }


}
