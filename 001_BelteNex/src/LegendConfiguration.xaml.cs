/*
 * Lets the user pick one search criterion from a grouped, searchable list and save it as the map
 * legend. The constructor starts the connectivity watcher and asks SettingsViewModel to load the
 * criteria. A LegendStatus change then fills the list, grouped by groupTitle, or shows an error.
 * Taps store the chosen criterion in cId, cName and cType, and OnSave hands these to the view
 * model and the settings, then posts them. Model_PropertyChanged reports the outcome of that post.
 */
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BelteNex.Controls;
using BelteNex.Popup;
using BelteNex.Services;
using BelteNex.Services.Data;
using BelteNex.Services.ModelClasses;
using BelteNex.Services.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelteNex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LegendConfiguration : ContentPage
    {
        /// <summary>
        /// cId, cName and cType hold the last selectable criterion that was tapped. cId stays null
        /// until an item with a non-empty parentCritId is tapped, and OnSave checks for that.
        /// </summary>
        string cId;
        string cName;
        string cType;
        SettingsViewModel viewModel;
        int val;
        TDLoader tDLoader;
        public class FieldsOfRecord
        {
            public int id { get; set; }
            public string critName { get; set; }
            public string groupTitle { get; set; }
        }
        /// <summary>
        /// Remembers the highlighted cell, so ViewCell_Tapped can clear it before highlighting
        /// another one.
        /// </summary>
        ViewCell lastCell;
        List<FieldsOfRecord> tempdata;
        bool checkInternet;
        public LegendConfiguration()
        {
            InitializeComponent();
            tDLoader = new TDLoader();
            NavigationPage.SetHasNavigationBar(this, false);
            TopBarInfo.SettingsLegendsTitle = AppResources.select_search_fields;
            Init();

            val = 0;
            viewModel = new SettingsViewModel();
            tempdata = new List<FieldsOfRecord>();

            // The returned task is not awaited, so the constructor carries on. The loader it shows
            // is stopped later in ViewModel_PropertyChanged's finally block or in ShowMessage.
            Calling_Api();

            if (Device.RuntimePlatform == "Android")
            {
                mSearchBar.HeightRequest = 40;
            }

            listLegend.ItemTapped += (sender, e) =>
            {
                try
                {
                    var item = e.Item as CriteriaTree;
                    // Entries with an empty parentCritId are not selectable, and the previous
                    // selection is kept. A tapped item that is not a CriteriaTree makes item null,
                    // and the exception is caught and logged.
                    if (item.parentCritId == "")
                    {
                        return;
                    }
                    cId = item.critId;
                    cName = item.critName;
                    cType = item.groupTitle;
                }
                catch (Exception ex)
                {
                    Logger.Log(this.ToString(), string.Empty, ex.StackTrace, ex.Message);
                }
            };

            // Each "RefreshPage" message checks connectivity again. Online turns the toolbar green
            // and enables the list and search bar. Offline disables both and turns the toolbar
            // red, so nothing can be picked or searched.
            MessagingCenter.Subscribe<App>(this, "RefreshPage", async (sender) =>
            {
                checkInternet = App.CheckIfInternet();
                if (checkInternet)
                {
                    stackToolbarColor.BackgroundColor = Color.FromHex("#00F000");
                    listLegend.IsEnabled = true;
                    mSearchBar.IsEnabled = true;
                }
                else
                {
                    listLegend.IsEnabled = false;
                    mSearchBar.IsEnabled = false;
                    stackToolbarColor.BackgroundColor = Color.Red;
                }
            });
        }

        async Task Calling_Api()
        {
            await NavigationManager.Instance.ShowLoader();
            viewModel.GetLegendFieldCommand.Invoke();
            viewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        /// <summary>
        /// Acts only when LegendStatus changes. When it is true, the criteria grouped by groupTitle
        /// become the list's ItemsSource. When it is false, the ExceptionStatus text is mapped to a
        /// localized message. The finally block stops the loader on every PropertyChanged
        /// notification, including unrelated properties.
        /// </summary>
        async void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName.Equals("LegendStatus") && viewModel.LegendStatus)
                {
                    listLegend.ItemsSource = viewModel.LegendcriteriaNames.GroupBy(x => x.groupTitle);
                }
                else if (e.PropertyName.Equals("LegendStatus") && !viewModel.LegendStatus)
                {
                    // An empty ExceptionStatus falls back to a generic text that matches neither
                    // check below, so trylater_err_msg_ is shown. For example, ExceptionStatus "No
                    // data!" shows AppResources.NA instead.
                    var statusMessage = string.IsNullOrEmpty(viewModel.ExceptionStatus) ? "Unknowntechnical issues, please retry!" : viewModel.ExceptionStatus;
                    if (statusMessage == "Server is taking more time, please retry!")
                    {
                        await ShowMessage(AppResources.time_out_alert);
                        return;
                    }
                    if (statusMessage == "No data!")
                    {
                        await ShowMessage(AppResources.NA);
                        return;
                    }
                    await ShowMessage(AppResources.trylater_err_msg_);
                }
            }
            catch (Exception ex)
            {
                await NavigationManager.Instance.StopLoader();
                Services.Logger.Log(this.ToString(), string.Empty, ex.StackTrace, ex.Message);
            }
            finally
            {
                await NavigationManager.Instance.StopLoader();
            }
        }

        /// <summary>
        /// When pop is true, the page is popped first. On iOS a popup stays for one second and then
        /// all popups are closed. The long toast below runs on every platform, so iOS shows both.
        /// The loader is always stopped at the end.
        /// </summary>
        private static async Task ShowMessage(string message, bool pop = false)
        {
            if (pop)
                await NavigationManager.Instance.PopAsync();
            if (Device.RuntimePlatform == "iOS")
            {
                await PopupNavigation.PushAsync(new iOSAlertPopup(message), true);
                await Task.Delay(1000);
                await PopupNavigation.PopAllAsync(true);
            }
            DependencyService.Get<IToastMessage>().ShowLongAlert(message);
            await NavigationManager.Instance.StopLoader();
        }

        /// <summary>
        /// Takes this page out of the navigation stack and then pops; the pop is not awaited.
        /// </summary>
        async void OnStoreListMapClick(object sender, EventArgs e)
        {
            NavigationManager.Instance.RemovePage(this);
            NavigationManager.Instance.PopAsync();
        }

        /// <summary>
        /// CriteriaId is assigned before the null check, so a missing selection passes null. In
        /// that case the user is prompted with please_select and the loader stops. Otherwise
        /// mapLegend is written as group, then "-&gt;", then name; for example, groupTitle "A" with
        /// critName "B" gives "A-&gt;B". The post is then started.
        /// </summary>
        protected async void OnSave(object sender, System.EventArgs e)
        {
            await NavigationManager.Instance.ShowLoader();
            viewModel.CriteriaId = cId;
            if (cId == null)
            {
                if (Device.RuntimePlatform == "iOS")
                {
                    await PopupNavigation.PushAsync(new iOSAlertPopup(AppResources.please_select), true);
                    await Task.Delay(1000);
                    await PopupNavigation.PopAllAsync(true);
                }
                DependencyService.Get<IToastMessage>().ShowLongAlert(AppResources.please_select);
                await NavigationManager.Instance.StopLoader();
            }
            else
            {
                CentralDataManager.Instance.SettingsData.GetSettings().mapLegend = cType + "->" + cName;
                viewModel.PostLegendFieldCommand.Invoke();
                // Removing the handler before adding it keeps it attached only once, so repeated
                // saves do not run Model_PropertyChanged several times.
                viewModel.PropertyChanged -= Model_PropertyChanged;
                viewModel.PropertyChanged += Model_PropertyChanged;
            }
        }
        /// <summary>
        /// Handles the save result. A true PostLegendStatus broadcasts "Refresh4SetLegend" and
        /// shows a success message while the page stays open. A false Status gets the same error
        /// mapping as loading.
        /// </summary>
        async void Model_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("PostLegendStatus") && viewModel.PostLegendStatus)
            {
                // Set back to false first, so a later save must raise it to true again. The
                // notification from this reset fails the true check and is ignored.
                viewModel.PostLegendStatus = false;
                try
                {
                    MessagingCenter.Send<LegendConfiguration>(this, "Refresh4SetLegend");
                    await ShowMessage(AppResources.success_save_msg, false);
                }
                catch (Exception ex)
                {
                    await NavigationManager.Instance.StopLoader();
                    Services.Logger.Log(this.ToString(), string.Empty, ex.StackTrace, ex.Message);
                }
            }
            else if (e.PropertyName.Equals("Status") && !viewModel.Status)
            {
                var statusMessage = string.IsNullOrEmpty(viewModel.ExceptionStatus) ? "Unknowntechnical issues, please retry!" : viewModel.ExceptionStatus;
                if (statusMessage == "Server is taking more time, please retry!")
                {
                    await ShowMessage(AppResources.time_out_alert);
                }
                else if (statusMessage == "No data!")
                {
                    await ShowMessage(AppResources.NA);
                }
                else
                {
                    await ShowMessage(AppResources.trylater_err_msg_);
                }
            }
        }
        /// <summary>
        /// Failures while popping are logged instead of thrown.
        /// </summary>
        protected async void OnBackButton(object sender, TopMenuBar.TopbarEventArgs e)
        {
            try
            {
                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                Logger.Log(this.ToString(), string.Empty, ex.StackTrace, ex.Message);
            }
        }

        /// <summary>
        /// Empty text restores the full grouped list. Otherwise items are kept when critName
        /// contains the text, compared in lower case, and the result is grouped by groupTitle. For
        /// example, "reg" keeps a critName "Region".
        /// </summary>
        private async void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                listLegend.ItemsSource = viewModel.LegendcriteriaNames.GroupBy(x => x.groupTitle);
            }
            else
            {
                listLegend.ItemsSource = viewModel.LegendcriteriaNames
                   .Where(x => x.critName.ToLower().Contains(e.NewTextValue.ToLower())).GroupBy(x => x.groupTitle).ToList();
                // The same filter is run again only to count matches. When there are none, the
                // keyboard is dismissed and NA is shown, on iOS as a one-second popup as well.
                if(viewModel.LegendcriteriaNames.Where(x => x.critName.ToLower().Contains(e.NewTextValue.ToLower())).ToList().Count == 0)
                {
                    mSearchBar.Unfocus(); 
                    if (Device.RuntimePlatform == "iOS")
                    {
                        await PopupNavigation.PushAsync(new iOSAlertPopup(AppResources.NA), true);
                        await Task.Delay(1000);
                        await PopupNavigation.PopAllAsync(true);
                    }
                    DependencyService.Get<IToastMessage>().ShowShortAlert(AppResources.NA);
                }
            }
        }

        /// <summary>
        /// Passes the toolbar and this page to App's online check, which runs before the list
        /// loads.
        /// </summary>
        void Init()
        {
            App.StartCheckifOnline(stackToolbarColor, this);
        }

        /// <summary>
        /// Highlighting is visual only; the selection itself is recorded in ItemTapped. The
        /// previous cell is cleared even when the tapped cell has no View, and in that case
        /// lastCell keeps its old value.
        /// </summary>
        private void ViewCell_Tapped(object sender, EventArgs e)
        {
            if (lastCell != null)
                lastCell.View.BackgroundColor = Color.Transparent;
            var viewCell = (ViewCell)sender;
            if (viewCell.View != null)
            {
                viewCell.View.BackgroundColor = Color.FromHex("#a6fd87");
                lastCell = viewCell;
            }
        }
    }
}
