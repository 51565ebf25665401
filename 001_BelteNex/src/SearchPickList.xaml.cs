/*
 * Shows a popup list of picklist values for one search criterion held by a CriteriaViewModel and
 * writes the values the user picks back into that criterion. The constructor subscribes to the
 * view model's PropertyChanged and starts the first load, after which PickIsBusy, PickMoreDone and
 * NoDataLoadMore changes drive the search bar's visibility, the list source, the alerts and the
 * bottom activity indicator. Typing is throttled through a shared CancellationTokenSource: ajax
 * criteria send three or more characters to a server search, and scrolling near the end pages
 * further results by advancing Start by Limit. Done copies the selection into Value/PicklistID or
 * ToValue/ToPicklistID, depending on IsFromActive, and then calls ClosePopup, which unsubscribes
 * and empties the view model's lists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using BelteNex.ModelClasses;
using BelteNex.Popup;
using BelteNex.Services;
using BelteNex.Services.Models;
using BelteNex.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelteNex
{
    /// <summary>
    /// it is for displaying picklist popup
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchPickList : PopupPage

    {
        /// <summary>
        /// Holds the view model's SearchPickList as it stands when Done is tapped.
        /// </summary>
        ObservableCollection<SearchFieldPicklist> searchPickerList;
        /// <summary>
        /// create  a  variable for timeDelay
        /// </summary>
        int timeDelay = 1000;
        /// <summary>
        /// create  a  variable for viewmodel
        /// </summary>
        CriteriaViewModel _viewModel;
        /// <summary>
        /// create a variable for load more flag
        /// </summary>
        bool loadMoreFlag;

        ViewCell lastCell;

        /// <summary>
        /// create a variable for cancellation token
        /// </summary>
        CancellationTokenSource throttleCts = new CancellationTokenSource();
        /// <summary>
        /// create a variable for task
        /// </summary>
        private Task task;
        /// <summary>
        /// create a contructor with parameter to this page
        /// requires criteria viewmodel as parameter
        ///there are many ui controls or native elemnes are referred
        ///when there is exeption handles
        /// </summary>
        [Obsolete("Ignore this message!", false)]
        public SearchPickList(CriteriaViewModel criteriaViewModel)
        {

            // Any exception during setup, including one raised by the initial load command, is
            // only written to the console, so the popup can still open with an empty list.
            try
            {
                // This must run before mSearchBar and listView are touched, because those controls
                // are created by the XAML.
                InitializeComponent();
                NavigationPage.SetHasNavigationBar(this, false);
                mSearchBar.Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence | KeyboardFlags.Spellcheck);
                if (Device.RuntimePlatform == Device.Android)
                {
                    // Only Android gets a fixed height of 40; other platforms keep the height set
                    // in the XAML.
                    mSearchBar.HeightRequest = 40;
                }
                // With a null argument nothing is bound, subscribed or loaded, and _viewModel
                // keeps its default.
                if (criteriaViewModel != null)
                {
                    _viewModel = criteriaViewModel;
                    // The handler is attached before loading starts so that the PickIsBusy changes
                    // raised by the load reach CriteriaViewModel_PropertyChanged; ClosePopup
                    // detaches it again.
                    _viewModel.PropertyChanged += CriteriaViewModel_PropertyChanged;
                    BindingContext = criteriaViewModel;
                    // A fresh collection is put in place before the load command fills it, so no
                    // values from an earlier opening appear.
                    _viewModel.SearchPickList = new ObservableCollection<SearchFieldPicklist>();
                    criteriaViewModel.LoadSearchPickListCommand.Invoke();
                    // The list shows the same collection the load fills, so values added to it
                    // appear without the source being reassigned.
                    listView.ItemsSource = _viewModel.SearchPickList;
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// method invokes after clicking on the done button
        /// populates data to the corresponding picklist of multiselect box
        /// </summary>
        private async void LblDone_Clicked(object sender, EventArgs e)
        {
            var vm = BindingContext as CriteriaViewModel;
            searchPickerList = vm.SearchPickList;
            // Only SearchFieldPicklist entries are taken from the list's selection, in the order
            // the control reports them.
            var selectedItems = listView.SelectedItems.OfType<SearchFieldPicklist>().ToList();
            var activeSelectedSearchItems = new ObservableCollection<SearchFieldPicklist>();
            // Writes each item into the criterion's single-value or date field first;
            // ApplySelectedItems then builds the joined strings from the same collection.
            SelectedItemsAdding(vm, selectedItems, activeSelectedSearchItems);
            // An empty selection only shows an alert and leaves the popup open, so the criterion
            // keeps its previous values.
            if (activeSelectedSearchItems.Count > 0)
            {
                ApplySelectedItems(vm, activeSelectedSearchItems);
            }
            else
            {
                await DisplayAlert(AppResources.alert_msg, AppResources.err_msg_select, "Ok");
            }
        }
        /// <summary>
        /// applies the selected search items to the picklist criterion of the view model and closes the popup
        /// </summary>
        private async void ApplySelectedItems(CriteriaViewModel vm,
            ObservableCollection<SearchFieldPicklist> activeSelectedSearchItems)
        {
            var criteriaItem = vm.PickListCriteriaItem;
            if (criteriaItem != null)
            {
                // IsFromActive chooses the side of the range that receives the selection: true
                // fills Value and PicklistID, false fills ToValue and ToPicklistID.
                if (vm.PickListCriteriaItem.Data.IsFromActive)
                {
                    PickListItemIsActive(vm, activeSelectedSearchItems, criteriaItem);
                }
                else
                {
                    PickListItemIsNotActive(vm, activeSelectedSearchItems, criteriaItem);
                }
            }

            // Both view model properties are set after the criterion strings are built and before
            // the popup closes.
            vm.SelectedSearchFieldsPickers = activeSelectedSearchItems;
            vm.SelectedSearchItem = true;
            // ClosePopup replaces the view model's SearchPickList, which leaves
            // activeSelectedSearchItems untouched because it is a separate collection.
            await ClosePopup();
        }

        /// <summary>
        /// selected items based on view viewmodel ,picklist and view model as parameters
        /// </summary>
        private static void SelectedItemsAdding(CriteriaViewModel vm, List<SearchFieldPicklist> selectedItems,
            ObservableCollection<SearchFieldPicklist> activeSelectedSearchItems)
        {
            // Each item is written alone into Value/ToValue, or into FromDate/ToDate for datetime
            // criteria. With several items the last one wins, and for the text fields that value
            // is then overwritten by the joined string from ApplySelectedItems.
            foreach (var v in selectedItems)
            {
                activeSelectedSearchItems.Add(v);
                if (vm.PickListCriteriaItem.Data.IsFromActive)
                {
                    IsFromActiveIsTrue(vm, v);
                }
                else
                {
                    IsFromActiveIsFalse(vm, v);
                }
            }
        }

        /// <summary>
        /// picklist items on viewmodel
        /// based on view model and active search items as parameters
        /// </summary>
        private static void PickListItemIsNotActive(CriteriaViewModel vm,
            ObservableCollection<SearchFieldPicklist> activeSelectedSearchItems,
            SelectableItemWrapper<Services.ModelClasses.CriteriaTree> criteriaItem)
        {
            criteriaItem.Data.ToValue = "";
            criteriaItem.Data.ToValue = Convert.ToString(activeSelectedSearchItems.ToArray());
            var valueString = new StringBuilder();
            var picklistIDString = new StringBuilder();
            // The count test uses the whole collection, so every item gets the same treatment: one
            // item is written bare, and several items each get a trailing ';'.
            foreach (var V in activeSelectedSearchItems.ToArray())
                if (activeSelectedSearchItems.Count <= 1)
                {
                    valueString.Append(V.picklistValue.ToString());
                    picklistIDString.Append(V.picklistId.ToString());
                }
                else
                {
                    valueString = valueString.Append(V.picklistValue.ToString() + ";");
                    picklistIDString = picklistIDString.Append(V.picklistId.ToString() + ";");
                }

            // With values "A","B" and ids 3,7 this gives ToValue "A;B;" and ToPicklistID "3;7;"; a
            // single item with value "A" and id 3 gives "A" and "3".
            criteriaItem.Data.ToValue = valueString.ToString();
            // This writes through vm.PickListCriteriaItem, which is the object ApplySelectedItems
            // passed in as criteriaItem.
            vm.PickListCriteriaItem.Data.ToPicklistID = picklistIDString.ToString();
        }

        /// <summary>
        /// builds the value and picklist id of the criterion from the selected items
        /// based on view model and active search item as parameters
        /// </summary>
        private static void PickListItemIsActive(CriteriaViewModel vm,
            ObservableCollection<SearchFieldPicklist> activeSelectedSearchItems,
            SelectableItemWrapper<Services.ModelClasses.CriteriaTree> criteriaItem)
        {
            criteriaItem.Data.Value = "";
            criteriaItem.Data.Value = Convert.ToString(activeSelectedSearchItems.ToArray());
            var valueString = new StringBuilder();
            var picklistIDString = new StringBuilder();
            // The joined strings are built the same way as in PickListItemIsNotActive, through
            // AppendSelectedItem, but land in Value and PicklistID.
            foreach (var V in activeSelectedSearchItems.ToArray())
                AppendSelectedItem(activeSelectedSearchItems, ref valueString, ref picklistIDString, V);
            criteriaItem.Data.Value = valueString.ToString();
            vm.PickListCriteriaItem.Data.PicklistID = picklistIDString.ToString();
        }

        /// <summary>
        /// Appends one item's value and id; the separator choice depends on the collection's total
        /// count and not on the item's position. Append returns the same builder, so assigning its
        /// result back to the ref parameter keeps the same instance.
        /// </summary>
        private static void AppendSelectedItem(ObservableCollection<SearchFieldPicklist> activeSelectedSearchItems,
            ref StringBuilder valueString, ref StringBuilder picklistIDString, SearchFieldPicklist V)
        {
            if (activeSelectedSearchItems.Count <= 1)
            {
                valueString.Append(V.picklistValue.ToString());
                picklistIDString.Append(V.picklistId.ToString());
            }
            else
            {
                valueString = valueString.Append(V.picklistValue.ToString() + ";");
                picklistIDString = picklistIDString.Append(V.picklistId.ToString() + ";");
            }
        }

        /// <summary>
        /// Fills the upper end of the range: datetime criteria get ToDate, and all others get
        /// ToValue.
        /// </summary>
        private static void IsFromActiveIsFalse(CriteriaViewModel vm, SearchFieldPicklist v)
        {
            // critType is compared exactly with "datetime", so case matters here, whereas
            // OnAppearing lowercases critType before comparing it with "boolean".
            if (vm.PickListCriteriaItem.Data.critType == "datetime")
            {
                // "dd.MM.yyyy HH:mm:ss" comes first, for example "05.03.2021 14:30:00"; a value in
                // another form, such as "2007-12-27", is read as the invariant culture reads it.
                // A value neither reads leaves the date as it was.
                if (DateTime.TryParseExact(v.picklistValue, "dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var dateTime) || DateTime.TryParse(v.picklistValue, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime))
                    vm.PickListCriteriaItem.Data.ToDate = dateTime;
            }
            else
            {
                vm.PickListCriteriaItem.Data.ToValue = v.picklistValue;
            }
        }

        /// <summary>
        /// Fills the lower end of the range, FromDate or Value, and parses dates in the same order
        /// as IsFromActiveIsFalse.
        /// </summary>
        private static void IsFromActiveIsTrue(CriteriaViewModel vm, SearchFieldPicklist v)
        {
            if (vm.PickListCriteriaItem.Data.critType == "datetime")
            {
                // When neither parse succeeds, FromDate keeps its previous value.
                if (DateTime.TryParseExact(v.picklistValue, "dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var dateTime) || DateTime.TryParse(v.picklistValue, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime))
                    vm.PickListCriteriaItem.Data.FromDate = dateTime;
            }
            else
            {
                vm.PickListCriteriaItem.Data.Value = v.picklistValue;
            }
        }

        /// <summary>
        /// method for searching a picklist data in searchbar
        /// </summary>
        [Obsolete]
        private async void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                var vm = _viewModel;
                // AutoCompletePickList is replaced on every text change, before any throttling
                // happens.
                vm.AutoCompletePickList = new ObservableCollection<SearchFieldPicklist>();
                // Clearing the text restores the full loaded list, unless a load-more page is
                // still running, as shown by activityIndicator_down.
                if (string.IsNullOrEmpty(e.NewTextValue))
                {
                    if (activityIndicator_down.IsRunning)
                        return;

                    listView.ItemsSource = vm.SearchPickList;
                }
                else
                {
                    // Swaps in a new token source and cancels the old one in a single atomic
                    // exchange, so only the delay started by the latest keystroke completes.
                    // Typing "a", "ab" and "abc" within one second runs only the "abc"
                    // continuation.
                    Interlocked.Exchange(ref throttleCts, new CancellationTokenSource())
                        .Cancel();
                    // throttleCts is read after the exchange, so the delay uses the new token. The
                    // continuation runs on the captured UI synchronization context, so it can set
                    // listView.ItemsSource, and OnlyOnRanToCompletion skips it when the delay was
                    // cancelled.
                    Task.Delay(TimeSpan.FromMilliseconds(timeDelay), throttleCts.Token)

                        .ContinueWith(_ =>
                        {
                            // For ajax criteria, three or more characters start a server search
                            // from the first record, and one or two characters filter the already
                            // loaded values locally.
                            if (vm.PickListCriteriaItem.Data.isAjax)
                            {
                                if (e.NewTextValue.Length > 2)
                                {
                                    // loadMoreFlag marks the shown results as server search
                                    // results. It lets SuccessMethod show AutoCompletePickList,
                                    // lets the "No values" alert fire, and enables paging in
                                    // listView_Scrolled.
                                    loadMoreFlag = true;
                                    this._viewModel.NoDataLoadMore = false;
                                    vm.PickMoreDone = false;
                                    vm.PickIsBusy = true;
                                    this._viewModel.Searchstr = e.NewTextValue;
                                    // Paging restarts at 1; listView_Scrolled advances Start by
                                    // Limit for each further page.
                                    this._viewModel.Start = 1;
                                    this._viewModel.LoadMoreItemsCommand.Invoke();
                                }
                                else if (e.NewTextValue.Length >= 1)
                                {
                                    // The match is a case-insensitive substring test, so "ab"
                                    // matches "Cable". ToList takes a snapshot, so later changes
                                    // to SearchPickList appear only once the source is set again.
                                    listView.ItemsSource = vm.SearchPickList.Where
                                        (x => x.picklistValue.ToLower().Contains(e.NewTextValue.ToLower())).ToList();
                                    this._viewModel.Start = 1;
                                    this._viewModel.LastMorePickListCount = this._viewModel.Limit;
                                }
                                else
                                {
                                    listView.ItemsSource = vm.SearchPickList;
                                }
                            }
                            else
                            {
                                // Non-ajax criteria always filter the loaded list locally,
                                // whatever the text length.
                                if (vm.SearchPickList != null)
                                {
                                    listView.ItemsSource = vm.SearchPickList.Where(
                                        x => x.picklistValue.ToLower().Contains(e.NewTextValue.ToLower())).ToList();
                                }
                            }
                        },
                        CancellationToken.None,
                        TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.FromCurrentSynchronizationContext()
                        );
                }
            }
            catch (Exception ex)
            {
                // Only exceptions raised while scheduling the delay are caught here; the
                // continuation runs later, outside this try.
                Logger.Log(ToString(), string.Empty, ex.StackTrace, ex.Message, LogType.ERROR);
            }
        }
        /// <summary>
        ///The purpose of this method is to pop the all popup and  remove the current page and go back to previous screen
        ///go back to previous screen popopage
        /// </summary>
        public async Task ClosePopup()
        {
            // A failure while unsubscribing, resetting or navigating is only written to the
            // console.
            try
            {
                // The view model outlives the popup, so its handler is removed and counts and
                // lists are reset here to make the next opening start empty.
                _viewModel.PropertyChanged -= CriteriaViewModel_PropertyChanged;
                _viewModel.LastMorePickListCount = 0;
                _viewModel.AutoCompletePickList = new ObservableCollection<SearchFieldPicklist>();
                _viewModel.SearchPickList = new ObservableCollection<SearchFieldPicklist>();
                _viewModel.AutoCompletePickList.Clear();
                _viewModel.SearchPickList.Clear();
                // Pops every open popup and then removes this page.
                await Navigation.PopAllPopupAsync();
                await this.Navigation.RemovePopupPageAsync(this);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        ///The method is invoked when a property of the criteria view model changes
        ///updates the search bar, the picklist items and the loading indicators accordingly
        /// </summary>
        [Obsolete("Ignore this message!", false)]
        async void CriteriaViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // The search bar is hidden while a load runs, so no new search can start until
                // PickIsBusy turns false.
                if (e.PropertyName.Equals("PickIsBusy") && _viewModel.PickIsBusy)
                {
                    mSearchBar.IsVisible = false;
                    return;
                }

                if (e.PropertyName.Equals("PickIsBusy") && !_viewModel.PickIsBusy)
                {
                    mSearchBar.IsVisible = true;

                    // A dynamic picklist that reports no values, or no message at all, and whose
                    // SearchPickList is null shows an alert. It then returns without re-enabling
                    // the Back button or hiding the bottom indicator.
                    if (_viewModel.IsDynamicPicklist)
                    {
                        var checkStatus = _viewModel.StatusMessage == "Dynamic picklist don't have values" ||
                                          _viewModel.StatusMessage == null;
                        if (checkStatus)
                        {
                            if (_viewModel.SearchPickList == null)
                            {
                                await NoDynamicPicklistValuesAlert();
                                return;
                            }
                        }
                    }

                    // A server search (loadMoreFlag) that ends with "No values", an empty
                    // AutoCompletePickList and NoDataLoadMore shows the empty result list with an
                    // alert. The message is then cleared so the alert is not repeated.
                    if (_viewModel.StatusMessage == "No values" && _viewModel.AutoCompletePickList.Count == 0 &&
                        loadMoreFlag && _viewModel.NoDataLoadMore)
                    {
                        listView.ItemsSource = _viewModel.AutoCompletePickList;
                        await ShowAlert(AppResources.NA);
                        mSearchBar.IsVisible = true;
                        _viewModel.StatusMessage = string.Empty;
                        return;
                    }

                    // Otherwise Back is re-enabled. SuccessMethod runs first because it may clear
                    // StatusMessage and choose the list source, and then NoDataAvailable checks
                    // the counts.
                    btnBack.IsEnabled = true;
                    SuccessMethod();
                    await NoDataAvailable();
                    activityIndicator_down.IsVisible = false;
                    activityIndicator_down.IsRunning = false;
                }

                if (e.PropertyName.Equals("PickMoreDone") && _viewModel.PickMoreDone && _viewModel.SearchPickList.Count < 0
                )
                {
                    _viewModel.IsBusy = false;
                    _viewModel.PickIsBusy = false;
                    DependencyService.Get<IToastMessage>().ShowShortAlert(AppResources.no_data_available_alert);
                }

                // NoDataLoadMore also stops listView_Scrolled from requesting further pages while
                // it is true.
                if (e.PropertyName.Equals("NoDataLoadMore") && _viewModel.NoDataLoadMore)
                {
                    activityIndicator_down.IsVisible = false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        [Obsolete("Ignore this message!", false)]
        async Task ShowAlert(string msg)
        {
            // On iOS a popup alert shows for one second and is then popped, and the toast that
            // follows runs on every platform, iOS included.
            if (Device.RuntimePlatform == Device.iOS)
            {
                await PopupNavigation.PushAsync(new iOSAlertPopup(msg));
                await Task.Delay(1000);
                await PopupNavigation.PopAsync();
            }

            DependencyService.Get<IToastMessage>()
                .ShowShortAlert(msg);
            _viewModel.StatusMessage = string.Empty;
        }

        [Obsolete("Ignore this message!", false)]
        async Task NoDataAvailable()
        {
            // Dynamic picklists never alert here. The alert fires with no autocomplete values when
            // either exactly one loaded value exists and ToastmsgFlg is set, or no loaded values
            // exist and ToastmsgFlg is clear, because && binds tighter than ||. For example,
            // counts 0 and 0 with the flag false give the alert, and the alert then sets the flag.
            if (!_viewModel.IsDynamicPicklist)
                if (_viewModel.SearchPickList.Count == 1 && _viewModel.AutoCompletePickList.Count == 0 &&
                    _viewModel.ToastmsgFlg ||
                    _viewModel.SearchPickList.Count <= 0 && _viewModel.AutoCompletePickList.Count == 0 &&
                    !_viewModel.ToastmsgFlg)
                    await NoDataAvailableAlert();
        }
        [Obsolete]
        private void SuccessMethod()
        {
            // Any non-empty message other than "Success!" counts as a failure and is cleared, but
            // only the dynamic-picklist message raises an alert. On success a server search shows
            // AutoCompletePickList.
            var checkCondition = !string.IsNullOrEmpty(_viewModel.StatusMessage) &&
                                 _viewModel.StatusMessage != "Success!";
            if (checkCondition)
            {

                if (_viewModel.StatusMessage == "Dynamic picklist don't have values")
                {
                    // ShowAlert is not awaited here, so on iOS SuccessMethod returns while the
                    // alert popup is still showing.
                    ShowAlert(AppResources.NA_DynamicPicklist);
                }

                _viewModel.StatusMessage = string.Empty;
            }
            else if (loadMoreFlag)
            {
                listView.ItemsSource = _viewModel.AutoCompletePickList;
            }
        }

        [Obsolete("Ignore this message!", false)]
        async Task NoDynamicPicklistValuesAlert()
        {
            // The search bar is hidden so that an empty dynamic picklist cannot be searched.
            mSearchBar.IsVisible = false;
            await ShowAlert(AppResources.NA_DynamicPicklist);
            _viewModel.StatusMessage = string.Empty;
        }

        [Obsolete("Ignore this message!", false)]
        async Task NoDataAvailableAlert()
        {
            // Unfocus dismisses the keyboard before the bar is hidden. ToastmsgFlg records that
            // the alert was shown, which changes NoDataAvailable's condition on the next load.
            mSearchBar.Unfocus();
            mSearchBar.IsVisible = false;
            _viewModel.ToastmsgFlg = true;
            await ShowAlert(AppResources.NA);
        }

        /// <summary>
        /// The event which defines back button to pop the current page and go back to previous screen
        /// </summary>
        private async void BackButtonTapped(object sender, EventArgs e)
        {
            // MoreButtonClicked is reset on the view model before the shared close-and-reset path
            // runs.
            _viewModel.MoreButtonClicked = false;
            await ClosePopup();
        }

        /// <summary>
        ///there is check on the criterion type
        ///if it is boolean, the picklist uses single selection mode
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Boolean criteria allow only one value, and the comparison ignores case; other types
            // keep the selection mode set in the XAML.
            if (_viewModel.PickListCriteriaItem.Data.critType.ToLower().Equals("boolean"))
                listView.SelectionMode = SelectionMode.Single;
        }
        /// <summary>
        /// override the backbutton functionality  in pop up page
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back button, so the popup closes only through
            // Back or Done, both of which reset the view model.
            return true;
        }
        /// <summary>
        /// method for clicking on an item in a list 
        /// </summary>
        private void listView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            listView.SelectedItem = null;
        }
        /// <summary>
        /// the purpose of the method is to load more picklist items
        /// when user scrolls near the end of the listview of picklist items
        /// </summary>
        private void listView_Scrolled(object sender, ItemsViewScrolledEventArgs e)
        {
            try
            {
                // The next server page is requested when the last visible index reaches
                // ThresholdValue - 1, a server search is active, no load is running, more data is
                // expected and more than 40 results are shown. With ThresholdValue 50 and Limit
                // 50, index 49 triggers it and Start moves from 1 to 51.
                var lastIndex = e.LastVisibleItemIndex;
                var thresholdValue = _viewModel.ThresholdValue;
                if (loadMoreFlag && lastIndex >= thresholdValue - 1 && !_viewModel.IsBusy &&
                    !_viewModel.NoDataLoadMore &&
                    _viewModel.AutoCompletePickList.Count > 40)
                {
                    activityIndicator_down.IsVisible = true;
                    activityIndicator_down.IsRunning = true;
                    // IsBusy is set before the command runs, so further scroll events do not
                    // request the same page again.
                    _viewModel.IsBusy = true;
                    this._viewModel.Start = this._viewModel.Start + this._viewModel.Limit;
                    this._viewModel.LoadMoreItemsCommand.Invoke();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
    }
}
