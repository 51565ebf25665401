/*
 * Lets the user pick a map pin icon for each picklist value of one criterion, then save or clear
 * those picks. The constructor starts loading the picklist and the saved icons, and
 * Model_PropertyChanged fills listValueMappings and hides the loaders as the view model reports
 * results. Tapping a row opens the MappingIconList popup and subscribes to its "PopUpData"
 * message, and each chosen icon is queued in sendMappingIconList, which OnSave sends. Search text
 * filters the loaded values locally, or runs a debounced server search when 30 or more values were
 * loaded, and scrolling near the end of search results asks for 50 more. Save and back remove the
 * popup and refresh subscriptions before leaving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BelteNex.Controls;
using BelteNex.Helpers;
using BelteNex.Popup;
using BelteNex.Services;
using BelteNex.Services.Data;
using BelteNex.Services.Models;
using BelteNex.Services.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelteNex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LegendSelection : ContentPage
    {
        /// <summary>
        /// Holds the loaded lists (LegendFieldsData, AutoCompletePickList, TempList) and
        /// sendMappingIconList, the pending icon picks that OnSave sends with criterId.
        /// </summary>
        private SettingsViewModel viewModel;
        private TDLoader tDLoader;
        private string cType;
        /// <summary>
        /// Replaced on every search keystroke, and the one it replaces is cancelled, so only the
        /// last text typed within one second reaches the search.
        /// </summary>
        private CancellationTokenSource throttleCts = new CancellationTokenSource();
        /// <summary>
        /// Criteria id passed to the set-icon and clear-icon commands.
        /// </summary>
        string criterId;
        /// <summary>
        /// Last connectivity result read in the RefreshPage handler.
        /// </summary>
        bool checkInternet;
        /// <summary>
        /// Picklist value of the row tapped last. It is static, so every instance of this page
        /// shares it. The popup handler compares against it, so only the row tapped last takes the
        /// icon.
        /// </summary>
        private static string rowValue = null;

        public LegendSelection(string criteriaId, string criteriaType)
        {
            InitializeComponent();
            tDLoader = new TDLoader();
            NavigationPage.SetHasNavigationBar(this, false);
            viewModel = new SettingsViewModel();
            mSearchBar.IsVisible = true;
            this.cType = criteriaType;
            // Takes the part after the first "->" in the settings value. For "Map->Status" the
            // title becomes "Status" followed by the icons label. A value with no "->" has no
            // second part and throws here.
            TopBarInfo.TitleText = CentralDataManager.Instance.SettingsData.GetSettings().mapLegend.Split(new string[] { "->" }, StringSplitOptions.RemoveEmptyEntries)[1] + " " + AppResources.icons_lbl;
            // Bindings in the page's markup resolve against the page itself, not against
            // viewModel.
            BindingContext = this;

            // Fresh lists are set before any command runs, so SetupMappingIcons and the popup
            // handler never meet null.
            viewModel.TempList = new System.Collections.ObjectModel.ObservableCollection<PickListOfRecord>();
            viewModel.sendMappingIconList = new List<SetIconModel>();
            // The loader always shows on iOS, but on Android only when the page was opened from
            // SettingsPage or LegendConfiguration. Model_PropertyChanged or ShowLegendFieldsData
            // stops it.
            if (Device.RuntimePlatform == "iOS")
            {
                NavigationManager.Instance.ShowLoader();
            }
            if (CentralDataManager.Instance.ShopsData.GetPageName() == "SettingsPage" || CentralDataManager.Instance.ShopsData.GetPageName() == "LegendConfiguration")
            {
                if (Device.RuntimePlatform == "Android")
                {
                    NavigationManager.Instance.ShowLoader();
                }
            }
            viewModel.GetPickListCommand.Invoke();
            viewModel.GetMappingIconCommand.Invoke();
            // The handler is attached after both commands have started, so it sees only the
            // changes raised after this point.
            viewModel.PropertyChanged += Model_PropertyChanged;
            criterId = criteriaId;

            listValueMappings.ItemTapped += async (sender, e) =>

            {
                // Clearing the selection lets the same row be tapped again and leaves no highlight
                // behind.
                listValueMappings.SelectedItem = null;
                // The list stays disabled while the popup is pushed, so a quick second tap cannot
                // open another popup. It is enabled again once the push returns.
                listValueMappings.IsEnabled = false;
                var dataItem = e.Item as PickListOfRecord;
                mSearchBar.Unfocus();
                rowValue = dataItem.picklistValue;
                await Rg.Plugins.Popup.Services.PopupNavigation.PushAsync(new BelteNex.MappingIconList(), true);
                listValueMappings.IsEnabled = true;
                // Each tap adds another subscription for the same page and message. Older ones
                // stay attached and are filtered out by the rowValue check.
                InitPopupMessagingHandler(dataItem);
            };

            InitMessageHandlers();
        }

        /// <summary>
        /// Carries the icon file name chosen in the popup. It arrives with the "PopUpData" message.
        /// </summary>
        public class MyMessage
        {

            public string Myvalue { get; set; }

        }

        /// <summary>
        /// Runs for each "PopUpData" message. It writes the icon onto the tapped row and replaces
        /// that row's entry in sendMappingIconList.
        /// </summary>
        private void InitPopupMessagingHandler(PickListOfRecord dataItem)
        {
            MessagingCenter.Subscribe<MyMessage>(this, "PopUpData", value =>
            {
                // Drops messages for rows other than the one tapped last.
                if (rowValue == dataItem.picklistValue)
                {
                    try
                    {
                        // The row object keeps the full file name, while the queued model gets
                        // only the two-character part.
                        dataItem.MappingIcon = value.Myvalue;
                        // "Yes" is sent as criterion value "1" and "No" as "0". Any other value is
                        // sent as its own text, so "Closed" is queued as ("Closed", "07") for the
                        // icon "Pin_07.png".
                        if (dataItem.picklistValue == "Yes")
                        {
                            // Substring(4, 2) reads the two characters after the four-character
                            // prefix that SetupMappingIcons writes. For example "Pin_07.png" or
                            // "pin_07b.png" both give "07". A name shorter than six characters
                            // throws, and the catch below logs it.
                            // An earlier pick for the same row is dropped, so one icon is sent.
                            viewModel.sendMappingIconList.Remove(viewModel.sendMappingIconList.FirstOrDefault(F => F.CritValue.Equals("1")));
                            SetIconModel iconModel = new SetIconModel("1", dataItem.MappingIcon.Substring(4, 2));
                            viewModel.sendMappingIconList.Add(iconModel);
                        }
                        else if (dataItem.picklistValue == "No")
                        {
                            viewModel.sendMappingIconList.Remove(viewModel.sendMappingIconList.FirstOrDefault(F => F.CritValue.Equals("0")));
                            SetIconModel iconModel = new SetIconModel("0", dataItem.MappingIcon.Substring(4, 2));
                            viewModel.sendMappingIconList.Add(iconModel);
                        }
                        else
                        {
                            // FirstOrDefault gives null when no entry matches, and
                            // List.Remove(null) then removes nothing. So the first pick for a
                            // value is just added.
                            if (viewModel.sendMappingIconList.Count >= 1)
                            {
                                var model = viewModel.sendMappingIconList.FirstOrDefault(F => F.CritValue.Equals(dataItem.picklistValue));
                                viewModel.sendMappingIconList.Remove(model);
                            }
                            SetIconModel iconModel = new SetIconModel(dataItem.picklistValue, dataItem.MappingIcon.Substring(4, 2));
                            viewModel.sendMappingIconList.Add(iconModel);
                        }

                        new Action(async () =>
                        {
                            // The list is emptied here, and the RefreshMainPage handler later
                            // refills it with the updated icons.
                            listValueMappings.ItemsSource = null;
                        }).Invoke();
                    }
                    catch (Exception e)
                    {
                        // An icon name shorter than six characters lands here, and the queue stays
                        // as it was before this message.
                        Logger.Log(this.ToString(), string.Empty, e.StackTrace, e.Message, LogType.Error);
                    }
                }
            });
        }

        private void InitMessageHandlers()
        {

            // Refill after the popup closes. The loaded values are preferred and search results
            // are used only when none are loaded.
            MessagingCenter.Subscribe<MappingIconList>(this, "RefreshMainPage", async (MappingIconList sender) =>
            {
                if (viewModel.LegendFieldsData.Count != 0)
                {
                    // Descending string order puts null last, so rows that already have an icon
                    // are listed before rows without one.
                    listValueMappings.ItemsSource = viewModel.LegendFieldsData.OrderByDescending(x => x.MappingIcon);

                }
                else if (viewModel.AutoCompletePickList.Count != 0)
                {
                    listValueMappings.ItemsSource = viewModel.AutoCompletePickList;
                }
            });

            MessagingCenter.Subscribe<App>(this, "RefreshPage", async (App sender) =>
            {
                // Green toolbar with list and search enabled when online, and red with both
                // disabled when offline.
                checkInternet = App.CheckIfInternet();
                if (checkInternet)
                {
                    stackToolbarColor.BackgroundColor = Color.FromHex("#00F000");
                    listValueMappings.IsEnabled = true;
                    mSearchBar.IsEnabled = true;
                }
                else
                {
                    listValueMappings.IsEnabled = false;
                    mSearchBar.IsEnabled = false;
                    stackToolbarColor.BackgroundColor = Color.Red;
                }

            });
        }

        /// <summary>
        /// Handles load and search results from the view model. Branches are tested in order and
        /// only the first match runs, so a StatusVal change never reaches the ServerError check.
        /// </summary>
        private async void Model_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Initial load succeeded. ShowLegendFieldsData fills the list and sets CountOfRecords.
            if (e.PropertyName.Equals("StatusVal") && viewModel.StatusVal)
            {
                await ShowLegendFieldsData();
                await NavigationManager.Instance.StopLoader();
                mSearchBar.IsEnabled = true;
            }
            else if (e.PropertyName.Equals("GetmoreStatus") && viewModel.GetmoreStatus)
            {
                listValueMappings.ItemsSource = viewModel.AutoCompletePickList;
                activityIndicator.IsVisible = false;
                activityIndicator.IsRunning = false;
                activityIndicator_down.IsVisible = false;
                activityIndicator_down.IsRunning = false;
                mSearchBar.IsVisible = true;
                mSearchBar.IsEnabled = true;
                await NavigationManager.Instance.StopLoader();
            }
             else if (e.PropertyName.Equals("StatusVal") && !viewModel.StatusVal)
             {
                 activityIndicator.IsVisible = false;
                 activityIndicator.IsRunning = false;
                 activityIndicator_down.IsVisible = false;
                 activityIndicator_down.IsRunning = false;
                 mSearchBar.IsVisible = true;
                 mSearchBar.IsEnabled = true;
                 await NavigationManager.Instance.StopLoader();
                 await ShowMessage(AppResources.NA);
             }
             else if (e.PropertyName.Equals("ServerError") && !viewModel.StatusVal)
             {
                 activityIndicator.IsVisible = false;
                 activityIndicator.IsRunning = false;
                 activityIndicator_down.IsVisible = false;
                 activityIndicator_down.IsRunning = false;
                 mSearchBar.IsEnabled = true;
                 mSearchBar.IsVisible = true;
                 await NavigationManager.Instance.StopLoader();
                 await ShowMessage(AppResources.trylater_err_msg_);
             }
             else if (e.PropertyName.Equals("EmptyData") && viewModel.EmptyData && !viewModel.ToastmsgFlg)
             {
                 viewModel.ToastmsgFlg = true;
                 activityIndicator.IsVisible = false;
                 activityIndicator.IsRunning = false;
                 activityIndicator_down.IsVisible = false;
                 activityIndicator_down.IsRunning = false;
                 mSearchBar.IsVisible = true;
                 mSearchBar.IsEnabled = true;
                 await NavigationManager.Instance.StopLoader();
                 await ShowMessage(AppResources.field_data_empty);
             }
             else if (e.PropertyName.Equals("NomoreData") && viewModel.NomoreData && !viewModel.ToastmsgFlg)
             {
                 viewModel.ToastmsgFlg = true;
                 activityIndicator.IsVisible = false;
                 activityIndicator.IsRunning = false;
                 activityIndicator_down.IsVisible = false;
                 activityIndicator_down.IsRunning = false;
                 mSearchBar.IsVisible = true;
                 mSearchBar.IsEnabled = true;
                 await NavigationManager.Instance.StopLoader();
                 await ShowMessage(AppResources.NA);
             }

             else if (e.PropertyName.Equals("GetmoreStatus") && !viewModel.GetmoreStatus && !viewModel.ToastmsgFlg)
             {
                 viewModel.ToastmsgFlg = true;
                 mSearchBar.IsVisible = true;
                 mSearchBar.IsEnabled = true;
                 activityIndicator.IsVisible = false;
                 activityIndicator.IsRunning = false;
                 activityIndicator_down.IsVisible = false;
                 activityIndicator_down.IsRunning = false;
                 await NavigationManager.Instance.StopLoader();
                 await ShowMessage(AppResources.no_search_field_alert);
             }
        }

        /// <summary>
        /// Shows the loaded values, with icons first, and decides how search works. With 30 or more
        /// values CountOfRecords is true and searches go to the server. With 29 or fewer the text
        /// is filtered locally. An empty result leaves the list and CountOfRecords unchanged.
        /// </summary>
        private async Task ShowLegendFieldsData()
        {
            await NavigationManager.Instance.StopLoader();
            if (viewModel.LegendFieldsData.Count != 0)
            {
                listValueMappings.ItemsSource = viewModel.LegendFieldsData.OrderByDescending(x => x.MappingIcon);
                activityIndicator_down.IsVisible = false;
                activityIndicator_down.IsRunning = false;
                activityIndicator.IsVisible = false;
                activityIndicator.IsRunning = false;
                mSearchBar.IsVisible = true;
                if (viewModel.LegendFieldsData.Count >= 30)
                {
                    viewModel.CountOfRecords = true;
                }
                else
                {
                    viewModel.CountOfRecords = false;
                }
            }
        }

        /// <summary>
        /// On iOS a popup shows for one second and every popup is then closed. The toast then shows
        /// on both platforms, and the loader is stopped in all cases.
        /// </summary>
        private async static Task ShowMessage(string message)
        {
            if (Device.RuntimePlatform == "iOS")
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.PushAsync(new BelteNex.Popup.iOSAlertPopup(message), true);
                await Task.Delay(1000);
                await Rg.Plugins.Popup.Services.PopupNavigation.PopAllAsync(true);
            }
            DependencyService.Get<IToastMessage>().ShowLongAlert(message);
            await NavigationManager.Instance.StopLoader();
        }



        /// <summary>
        /// Asks before clearing the criterion's icons. On iOS DisplayAlert returns true for yes. On
        /// Android the action sheet returns the text of the tapped button, and only the yes text
        /// starts the clear. Any other answer leaves without clearing.
        /// </summary>
        protected async void OnClear(object sender, BelteNex.Controls.TopMenuBar.TopbarEventArgs e)
        {
            try
            {
                if (Device.RuntimePlatform == "iOS")
                {
                    bool answer = await DisplayAlert(AppResources.alert_msg, AppResources.alert_lbl4clear, AppResources.yes, AppResources.no);
                    if (answer)
                    {
                        await NavigationManager.Instance.ShowLoader();
                        // The clear starts before its result handler is attached.
                        viewModel.ClearLegendFieldOfIconCommand.Invoke(criterId);
                        // This handler watches for ClearIconApiStatus. On success it shows the
                        // cleared message and leaves the page. Removing it first keeps one
                        // attached when a clear is tried again.
                        viewModel.PropertyChanged -= ClearAPI_PropertyChanged;
                        viewModel.PropertyChanged += ClearAPI_PropertyChanged;
                    }
                    else
                    {
                        return;
                    }
                }
                if (Device.RuntimePlatform == "Android")
                {
                    // Yes is passed as the cancel button and no as the destruction button, and the
                    // clear label is the only other button.
                    string answer = await DisplayActionSheet(AppResources.alert_msg, AppResources.yes, AppResources.no, AppResources.alert_lbl4clear);

                    if (answer == AppResources.yes)
                    {
                        await NavigationManager.Instance.ShowLoader();
                        viewModel.ClearLegendFieldOfIconCommand.Invoke(criterId);
                        viewModel.PropertyChanged -= ClearAPI_PropertyChanged;
                        viewModel.PropertyChanged += ClearAPI_PropertyChanged;
                    }
                    else if (answer == AppResources.no)
                    {
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(this.ToString(), string.Empty, ex.StackTrace, ex.Message, LogType.Error);
            }

        }

        /// <summary>
        /// On success it shows the cleared message and leaves the page. On failure it stays on the
        /// page with the loader stopped, so the user can try again.
        /// </summary>
        private async void ClearAPI_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("ClearIconApiStatus") && viewModel.ClearIconApiStatus)
            {
                if (Device.RuntimePlatform == "iOS")
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.PushAsync(new BelteNex.Popup.iOSAlertPopup(AppResources.alert4clear), true);
                    await Task.Delay(1000);
                    await Rg.Plugins.Popup.Services.PopupNavigation.PopAllAsync(true);
                }
                DependencyService.Get<IToastMessage>().ShowLongAlert(AppResources.alert4clear);
                await NavigationManager.Instance.StopLoader();
                // Not awaited, so the handler returns before the page is gone.
                NavigationManager.Instance.PopAsync();
            }
            else if (e.PropertyName.Equals("ClearIconApiStatus"))
            {
                if (Device.RuntimePlatform == "iOS")
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.PushAsync(new BelteNex.Popup.iOSAlertPopup("Configured icons are cleared fail"), true);
                    await Task.Delay(1000);
                    await Rg.Plugins.Popup.Services.PopupNavigation.PopAllAsync(true);
                }
                DependencyService.Get<IToastMessage>().ShowLongAlert("Configured icons are cleared fail");
                await NavigationManager.Instance.StopLoader();
            }
        }

        /// <summary>
        /// The loader shows first. With no icons picked, ShowMessage stops it and nothing is sent.
        /// </summary>
        protected async void OnSave(object sender, BelteNex.Controls.TopMenuBar.TopbarEventArgs e)
        {
            await NavigationManager.Instance.ShowLoader();
            try
            {

                if (viewModel.sendMappingIconList.Count.Equals(0))
                {
                    await ShowMessage(AppResources.please_select);
                    return;
                }
                await SaveIconsAndLeave();
            }
            catch (Exception ex)
            {
                await NavigationManager.Instance.StopLoader();
                Logger.Log(this.ToString(), string.Empty, ex.StackTrace, ex.Message, LogType.Error);
            }
        }

        /// <summary>
        /// Besides dropping the popup and refresh subscriptions, this sends the icon list and
        /// leaves the page. Where it goes next depends on which page opened it: LegendConfiguration
        /// has its own branch, any other page (SettingsPage) the first. Only the first branch
        /// listens for the save status.
        /// </summary>
        private async Task SaveIconsAndLeave()
        {
            if (CentralDataManager.Instance.ShopsData.GetPageName() != "LegendConfiguration")
            {
                // The status handler is attached after the command starts.
                viewModel.SetMappingIconCommand.Invoke(criterId);
                viewModel.PropertyChanged -= SetMappingModel_PropertyChanged;
                viewModel.PropertyChanged += SetMappingModel_PropertyChanged;
                MessagingCenter.Unsubscribe<MyMessage>(this, "PopUpData");
                MessagingCenter.Unsubscribe<MappingIconList>(this, "RefreshMainPage");
                // Not awaited, so the page begins leaving at once, and the save status toast may
                // appear after the page has gone.
                NavigationManager.Instance.PopAsync();
                await NavigationManager.Instance.StopLoader();
            }
            else if (CentralDataManager.Instance.ShopsData.GetPageName() == "LegendConfiguration")
            {
                // No status handler is attached on this branch, so no success or failure message
                // appears here.
                viewModel.SetMappingIconCommand.Invoke(criterId);
                MessagingCenter.Unsubscribe<MyMessage>(this, "PopUpData");
                MessagingCenter.Unsubscribe<MappingIconList>(this, "RefreshMainPage");
                NavigationManager.Instance.RemovePage(this);
                await NavigationManager.Instance.PopAsync();
                await NavigationManager.Instance.StopLoader();
            }
        }
        /// <summary>
        /// Status true means the icon list was saved and Status false that it was not. Other
        /// property changes on the view model are not about the save.
        /// </summary>
        private async void SetMappingModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The success branch stops the loader before the one-second popup. The failure branch
            // leaves the loader as it is.
            if (e.PropertyName.Equals("Status") && viewModel.Status)
            {
                await NavigationManager.Instance.StopLoader();
                if (Device.RuntimePlatform == "iOS")
                {
                    try
                    {
                        await Rg.Plugins.Popup.Services.PopupNavigation.PushAsync(new BelteNex.Popup.iOSAlertPopup(AppResources.success_save_msg), true);
                        await Task.Delay(1000);
                        // PopAsync closes only the top popup, unlike PopAllAsync in ShowMessage.
                        await Rg.Plugins.Popup.Services.PopupNavigation.PopAsync(true);
                    }
                    catch (Exception ex)
                    {
                        // A popup failure is logged, and the toast below still shows.
                        Console.WriteLine(ex.Message);
                        Logger.Log("LegendSelection", "EditIconPage", ex.StackTrace, "popup Issue", LogType.Error);

                    }

                }

                DependencyService.Get<IToastMessage>().ShowLongAlert(AppResources.success_save_msg);

            }
            else if (e.PropertyName.Equals("Status"))
            {
                if (Device.RuntimePlatform == "iOS")
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.PushAsync(new BelteNex.Popup.iOSAlertPopup(AppResources.saved_failed), true);
                    await Task.Delay(1000);
                    await Rg.Plugins.Popup.Services.PopupNavigation.PopAsync(true);
                }
                DependencyService.Get<IToastMessage>().ShowLongAlert(AppResources.saved_failed);
            }
        }

        /// <summary>
        /// Stops the popup and refresh messages before leaving, so stale handlers on this page
        /// receive nothing. PopAsync is not awaited, so the top bar is enabled again right after
        /// the call returns.
        /// </summary>
        protected void OnBackButton(object sender, BelteNex.Controls.TopMenuBar.TopbarEventArgs e)
        {
            TopBarInfo.IsEnabled = false;
            MessagingCenter.Unsubscribe<MyMessage>(this, "PopUpData");
            MessagingCenter.Unsubscribe<MappingIconList>(this, "RefreshMainPage");
            NavigationManager.Instance.PopAsync();
            TopBarInfo.IsEnabled = true;
        }

        /// <summary>
        /// Empty text restores the loaded values and may rebuild them through SetupMappingIcons.
        /// Any other text goes through the one-second debounce.
        /// </summary>
        private async void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(e.NewTextValue))
                {
                    listValueMappings.ItemsSource = viewModel.LegendFieldsData;
                    SetupMappingIcons(e);
                }
                else
                {
                    await RecordCountBasedOnSearchText(e);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(this.ToString(), string.Empty, ex.StackTrace, ex.Message, LogType.Error);
            }
        }

        /// <summary>
        /// Returns at once, and the delayed work is not awaited.
        /// </summary>
        private async Task RecordCountBasedOnSearchText(TextChangedEventArgs e)
        {
            // Exchange installs a new source and cancels the old one in a single step. Typing "a",
            // "ab" and "abc" within one second cancels the first two delays, and
            // OnlyOnRanToCompletion skips their continuations, so only "abc" is handled.
            Interlocked.Exchange(ref throttleCts, new CancellationTokenSource()).Cancel();

            // The continuation runs on the captured context, the UI thread when called from the
            // search bar, so it can touch controls.
            Task.Delay(TimeSpan.FromMilliseconds(1000), throttleCts.Token)
                .ContinueWith(delegate
                {
                    // A server search runs only when 30 or more values were loaded and the text has
                    // more than two characters: "ab" does nothing, "abc" queries. Fewer values are
                    // filtered here on every text.
                    if (!viewModel.CountOfRecords || e.NewTextValue.Length > 2)
                    {
                        if (viewModel.CountOfRecords)
                        {

                            if (e.NewTextValue.Length > 2)
                            {
                                mSearchBar.Unfocus();
                                mSearchBar.IsVisible = false;
                                viewModel.MoreLoader = true;
                                // A new server search starts again at 50 rows. LegendItemAppearing
                                // raises the limit in steps of 50.
                                viewModel.Limit = 50;
                                activityIndicator.IsVisible = true;
                                activityIndicator.IsRunning = true;
                                viewModel.Searchstr = e.NewTextValue;
                                listValueMappings.ItemsSource = viewModel.AutoCompletePickList;
                                // The old lists are cleared before the search command runs, so its
                                // results are not mixed with earlier rows.
                                viewModel.GetMappingIconList.Clear();
                                viewModel.LegendFieldsData.Clear();
                                viewModel.AutoCompletePickList.Clear();
                                viewModel.LoadMoreItemsCommand.Invoke();
                                // The constructor attached it already; removing first keeps one.
                                viewModel.PropertyChanged -= Model_PropertyChanged;
                                viewModel.PropertyChanged += Model_PropertyChanged;

                            }
                            if (viewModel.LegendFieldsData.Count != 0)
                            {
                                // ToLower on both sides makes the match case-insensitive. "AB"
                                // finds "Cab" because "cab" contains "ab".
                                listValueMappings.ItemsSource = viewModel.LegendFieldsData.Where(x => x.picklistValue.ToLower().Contains(e.NewTextValue.ToLower())).ToList();
                            }
                            else if (viewModel.AutoCompletePickList.Count != 0)
                            {
                                listValueMappings.ItemsSource = viewModel.AutoCompletePickList.Where(x => x.picklistValue.ToLower().Contains(e.NewTextValue.ToLower())).ToList();
                            }
                        }
                        else
                        {
                            if (viewModel.LegendFieldsData.Count != 0)
                            {
                                listValueMappings.ItemsSource = viewModel.LegendFieldsData.Where(x => x.picklistValue.ToLower().Contains(e.NewTextValue.ToLower())).ToList();
                            }
                            else if (viewModel.AutoCompletePickList.Count != 0)
                            {
                                listValueMappings.ItemsSource = viewModel.AutoCompletePickList.Where(x => x.picklistValue.ToLower().Contains(e.NewTextValue.ToLower())).ToList();

                                // When no value matches, the keyboard is closed and a no-match
                                // alert is shown. ShowMessage is not awaited.
                                if (viewModel.AutoCompletePickList.Where(x => x.picklistValue.ToLower().Contains(e.NewTextValue.ToLower())).ToList().Count == 0)
                                {
                                    mSearchBar.Unfocus();
                                    ShowMessage(AppResources.no_search_field_alert);
                                }
                            }
                        }
                    }
                }, CancellationToken.None, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Only acts when LegendFieldsData is empty, as after a server search cleared it. Text
        /// shorter than two characters is always true here, since the only caller passes empty
        /// text.
        /// </summary>
        private void SetupMappingIcons(TextChangedEventArgs e)
        {
            if (e.NewTextValue.Length < 2 && viewModel.LegendFieldsData.Count == 0)
            {
                mSearchBar.IsVisible = false;
                activityIndicator.IsVisible = true;
                activityIndicator.IsRunning = true;
                viewModel.TempList.Clear();
                // Each pending pick becomes a row with the platform's file name. An Image of "07"
                // gives "Pin_07.png" on iOS and "pin_07b.png" on Android, the forms the popup
                // handler reads back.
                foreach (var item in viewModel.sendMappingIconList)
                {
                    if (Device.RuntimePlatform == "iOS")
                    {
                        viewModel.TempList.Add(new PickListOfRecord
                        {
                            picklistValue = item.CritValue,
                            MappingIcon = "Pin_" + item.Image + ".png"
                        });
                    }
                    else if (Device.RuntimePlatform == "Android")
                    {
                        viewModel.TempList.Add(new PickListOfRecord
                        {
                            picklistValue = item.CritValue,
                            MappingIcon = "pin_" + item.Image + "b.png"
                        });
                    }
                }
                viewModel.AutoCompletePickList.Clear();
                // Search results are dropped and the saved icons are requested again.
                // Model_PropertyChanged then handles the outcome.
                viewModel.GetMappingIconCommand.Invoke();
            }
        }

        /// <summary>
        /// Loads more search results as the user nears the end of the list. With 50 results, row
        /// index 48 appearing meets 48 &gt;= 50 - 2, and Limit rises from 50 to 100.
        /// </summary>
        private async void LegendItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            try
            {
                PickListOfRecord picklist = e.Item as PickListOfRecord;
                // IndexOf gives -1 for a row that is not in AutoCompletePickList. Since the count
                // must be at least 30, -1 never meets the end test.
                int currRowPosition = viewModel.AutoCompletePickList.IndexOf(picklist);
                if (viewModel.AutoCompletePickList.Count != 0 && viewModel.AutoCompletePickList.Count - 2 <= currRowPosition && viewModel.MoreLoader && viewModel.AutoCompletePickList.Count >= 30)
                {
                    // MoreLoader is cleared so further rows appearing do not start another load.
                    // It is set again when a new server search begins.
                    viewModel.MoreLoader = false;
                    viewModel.Limit += 50;
                    activityIndicator_down.IsVisible = true;
                    activityIndicator_down.IsRunning = true;
                    mSearchBar.IsEnabled = false;
                    // The search bar stays disabled until Model_PropertyChanged reports the
                    // outcome.
                    await NavigationManager.Instance.ShowLoader();
                    viewModel.LoadMoreItemsCommand.Invoke();
                    viewModel.PropertyChanged -= Model_PropertyChanged;
                    viewModel.PropertyChanged += Model_PropertyChanged;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(this.ToString(), string.Empty, ex.StackTrace, ex.Message, LogType.Error);
            }
        }

    }
}
