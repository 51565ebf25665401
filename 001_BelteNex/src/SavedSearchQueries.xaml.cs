/*
 * A popup page lists saved search queries and lets the user switch the active data area, filter
 * the list by name, open a query or delete a mobile query. The constructor builds the view model,
 * fills the picker and starts loading the list. SavedQueriesVM_PropertyChanged then shows the rows
 * when IsBusy drops, and on Success it opens the advanced search and closes the popup. Changing
 * the picker asks for confirmation and then drives DataAreaViewModel. When its Status turns true,
 * the new area is stored in settings and the list is reloaded. Every picker revert detaches
 * SelectedIndexChanged first, so putting the old value back does not reopen the confirmation
 * dialog.
 */
using Plugin.Multilingual;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using BelteNex.Helpers;
using BelteNex.Popup;
using BelteNex.Services;
using BelteNex.Services.Data;
using static BelteNex.Services.Models.SavedQueries;
using BelteNex.Services.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;
using BelteNex.Services.ModelClasses;
using BelteNex.ViewModels;

namespace BelteNex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SavedSearchQueries : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Copied from the tapped row and passed to AdvancedSearchLatest once the view model
        /// reports Success.
        /// </summary>
        bool isMobileItem;
        /// <summary>
        /// Reassigned to the view model's SavedQueriesList before each delete or filter, so
        /// removing from it changes that same collection.
        /// </summary>
        ObservableCollection<SavedItems> savedList;
        private SavedQueriesViewModel savedQueriesVM;
        private ISavedQueryService _service;
        List<DataAreas> dataAreaList;
        /// <summary>
        /// The cell currently highlighted by ViewCell_Tapped, or null before the first tap.
        /// </summary>
        private Xamarin.Forms.ViewCell lastCell;
        private DataAreaViewModel dataAreaViewModel;

        public SavedSearchQueries()
        {
            InitializeComponent();

            try
            {
                savedQueriesVM = new SavedQueriesViewModel();
                this.BindingContext = savedQueriesVM;

                this.Title = AppResources.saved_search_queries;
                dataAreaViewModel = new DataAreaViewModel(null);

                listView.ItemTapped += ListView_ItemTapped;

                // The picker is filled and its initial item selected before SelectedIndexChanged
                // is subscribed, so that first selection does not trigger the data-area
                // confirmation.
                UpdateDataAreaChanges();
                pickerDataAreasList.SelectedIndexChanged += PickerDataAreasList_SelectedIndexChanged;
                savedList = new ObservableCollection<SavedItems>();
                _service = ServiceFactory.CreateSavedQueryService(savedQueriesVM, null);

                // The list appears only through the IsBusy change handled in
                // SavedQueriesVM_PropertyChanged, which is subscribed on the next line.
                savedQueriesVM.SavedQueriesListCommand();
                savedQueriesVM.PropertyChanged += SavedQueriesVM_PropertyChanged;
                // On iOS the picker commits its value only when the user finishes choosing, so
                // each choice raises one SelectedIndexChanged instead of one per scroll step.
                Xamarin.Forms.PlatformConfiguration.iOSSpecific.Picker.SetUpdateMode(this.pickerDataAreasList.On<iOS>(), Xamarin.Forms.PlatformConfiguration.iOSSpecific.UpdateMode.WhenFinished);
                // A background tap does not dismiss the page; OnButtonClicked is the way out.
                this.CloseWhenBackgroundIsClicked = false;
            }
            catch (Exception ex)
            {
                // Setup errors are only logged, so the page can still open with some parts left
                // unset.
                Logger.Log(this.ToString(), string.Empty, ex.StackTrace, ex.Message, LogType.ERROR);
            }

        }

        /// <summary>
        /// Adds each data area name to the picker in list order, then selects the name whose id
        /// equals the stored MySettings.DataAreaInfo; the current area is expected to be in the
        /// list.
        /// </summary>
        private void UpdateDataAreaChanges()
        {
            dataAreaList = CentralDataManager.Instance.SettingsData.GetDataAreasList();
            foreach (var dataArea in dataAreaList)
            {
                pickerDataAreasList.Items.Add(dataArea.dataAreaName);
            }
            pickerDataAreasList.SelectedItem = dataAreaList.FirstOrDefault(S => S.dataAreaId == MySettings.DataAreaInfo).dataAreaName;
        }

        /// <summary>
        /// Runs on every user change of the picker and asks before switching; "no" or an unknown id
        /// restores the current area.
        /// </summary>
        private async void PickerDataAreasList_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            try
            {

                if (await DisplayAlert(AppResources.alert4DataArea, AppResources.alert4dataArealbl, AppResources.yes, AppResources.no))
                {
                    await NavigationManager.Instance.ShowLoader();
                    // Maps the chosen name back to its id; if two areas share a name, the first
                    // one wins.
                    var selDataAreaId = dataAreaList.FirstOrDefault(D => D.dataAreaName == pickerDataAreasList.SelectedItem.ToString()).dataAreaId;
                    if (selDataAreaId == null)
                    {
                        pickerDataAreasList.SelectedIndexChanged -= PickerDataAreasList_SelectedIndexChanged;
                        pickerDataAreasList.SelectedItem = dataAreaList.FirstOrDefault(S => S.dataAreaId == MySettings.DataAreaInfo).dataAreaName;
                        pickerDataAreasList.SelectedIndexChanged += PickerDataAreasList_SelectedIndexChanged;
                        return;
                    }

                    // Notifies anything subscribed to "RefreshPageFromSavedQueries", with this
                    // page as sender, before the switch starts.
                    MessagingCenter.Send<SavedSearchQueries>(this, "RefreshPageFromSavedQueries");
                    UpdateDefaultListAndCriteriaTree(selDataAreaId);
                }
                else
                {
                    pickerDataAreasList.SelectedIndexChanged -= PickerDataAreasList_SelectedIndexChanged;
                    pickerDataAreasList.SelectedItem = dataAreaList.FirstOrDefault(S => S.dataAreaId == MySettings.DataAreaInfo).dataAreaName;
                    pickerDataAreasList.SelectedIndexChanged += PickerDataAreasList_SelectedIndexChanged;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(this.ToString(), string.Empty, ex.StackTrace, ex.Message, LogType.ERROR);
            }
        }
        /// <summary>
        /// Clears the saved search context, then asks DataAreaViewModel to switch; the result
        /// arrives later through its Status property.
        /// </summary>
        public void UpdateDefaultListAndCriteriaTree(string dataAreaID)
        {
            CentralDataManager.Instance.ShopsData.SaveCurrentSearchContext(null);

            try
            {
                dataAreaViewModel.DataAreaID = dataAreaID;
                dataAreaViewModel.UpdateDataAreaCommand?.Invoke();
                // Removing before adding keeps exactly one subscription, however many times the
                // user switches areas.
                dataAreaViewModel.PropertyChanged -= DataAreaViewModel_PropertyChanged;
                dataAreaViewModel.PropertyChanged += DataAreaViewModel_PropertyChanged;
            }
            catch (Exception ex)
            {
                Logger.Log(this.ToString(), string.Empty, ex.StackTrace, ex.Message, LogType.ERROR);
            }
        }

        private void DataAreaViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // A true Status means the switch was accepted: the id is kept in settings, the
                // default criteria and saved queries are reloaded for the new area, and the list
                // handler is again attached once.
                if (e.PropertyName.Equals("Status") && dataAreaViewModel.Status)
                {


                    MySettings.DataAreaInfo = dataAreaViewModel.DataAreaID;
                    dataAreaViewModel.GetDefaultCriteriaListCommand();

                    savedQueriesVM.SavedQueriesListCommand();
                    savedQueriesVM.PropertyChanged -= SavedQueriesVM_PropertyChanged;
                    savedQueriesVM.PropertyChanged += SavedQueriesVM_PropertyChanged;
                }
                else if (e.PropertyName.Equals("Status"))
                {
                    // The backend refused the new data area: the loader stops and the picker goes
                    // back to the current one without asking again.
                    NavigationManager.Instance.StopLoader();
                    pickerDataAreasList.SelectedIndexChanged -= PickerDataAreasList_SelectedIndexChanged;
                    pickerDataAreasList.SelectedItem = dataAreaList.FirstOrDefault(S => S.dataAreaId == MySettings.DataAreaInfo).dataAreaName;
                    pickerDataAreasList.SelectedIndexChanged += PickerDataAreasList_SelectedIndexChanged;
                }

            }
            catch (Exception ex)
            {
                Logger.Log(this.ToString(), string.Empty, ex.StackTrace, ex.Message, LogType.ERROR);
            }
        }

        /// <summary>
        /// Reacts to two view model properties: IsBusy going false means the list load finished,
        /// and Success reports the result of loading a tapped query's criteria.
        /// </summary>
        private async void SavedQueriesVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("IsBusy"))
            {
                if (!savedQueriesVM.IsBusy)
                {
                    // A non-empty list is bound and the "no saved query" label hidden; otherwise
                    // the label shows and the list is cleared. The loader stops in both branches.
                    if (savedQueriesVM.SavedQueriesList.Count > 0)
                    {
                        activityIndicator.IsVisible = false;
                        activityIndicator.IsRunning = false;
                        listView.ItemsSource = savedQueriesVM.SavedQueriesList;
                        this.lb_noSavedQuery.IsVisible = false;
                        await NavigationManager.Instance.StopLoader();
                    }

                    else if (savedQueriesVM.SavedQueriesList.Count <= 0)
                    {
                        activityIndicator.IsVisible = false;
                        activityIndicator.IsRunning = false;
                        this.lb_noSavedQuery.IsVisible = true;
                        listView.ItemsSource = null;
                        await NavigationManager.Instance.StopLoader();
                    }
                }
            }
            else if (e.PropertyName.Equals("Success"))
            {
                // On success the loader is shown again, the advanced search is pushed with the
                // remembered mobile flag, and this popup is removed.
                if (savedQueriesVM.Success)
                {
                    await NavigationManager.Instance.ShowLoader();
                    await NavigationManager.Instance.PushAsync(new AdvancedSearchLatest(false, isMobileItem, true, null, null));
                    await Navigation.RemovePopupPageAsync(this, true);
                }
                else
                {
                    // iOS first shows a popup alert for one second and then pops all popups; the
                    // toast below appears on every platform.
                    if (Device.RuntimePlatform == "iOS")
                    {
                        await Rg.Plugins.Popup.Services.PopupNavigation.PushAsync(new iOSAlertPopup(AppResources.failed_get_query));
                        await Task.Delay(1000);
                        await Rg.Plugins.Popup.Services.PopupNavigation.PopAllAsync();
                    }

                    DependencyService.Get<IToastMessage>().ShowLongAlert(AppResources.failed_get_query);
                }
                await NavigationManager.Instance.StopLoader();
            }
        }

        /// <summary>
        /// Clears the list's own selection, since row highlighting is done by ViewCell_Tapped; the
        /// loader call is not awaited.
        /// </summary>
        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {

            listView.SelectedItem = null;
            NavigationManager.Instance.ShowLoader();

            try
            {

                // Setting IsBusy here means the IsBusy handler runs again once the criteria load
                // ends.
                savedQueriesVM.IsBusy = true;
                var item = (SavedItems)e.Item;
                // This is the same object as savedQueriesVM, set as BindingContext in the
                // constructor.
                var vm = (SavedQueriesViewModel)BindingContext;
                isMobileItem = item.IsMobile;
                vm.QueryID = item.Id.ToString();
                vm.IsMobile = item.IsMobile;
                vm.SavedQueryCriteriaCommand(item.Id.ToString());

                // Keeps the tapped row's details in the shared shops data.
                CentralDataManager.Instance.ShopsData.SaveQueryDetails(item);

            }
            catch (Exception ex)
            {
                Logger.Log(this.ToString(), string.Empty, ex.StackTrace, ex.Message, LogType.ERROR);
            }
        }
        /// <summary>
        /// Turns the previously tapped cell transparent and colours the new one green; a cell
        /// without a View is not highlighted and does not replace lastCell.
        /// </summary>
        private void ViewCell_Tapped(object sender, System.EventArgs e)
        {
            if (lastCell is object)
            {
                lastCell.View.BackgroundColor = Color.Transparent;
            }
            var cell = (Xamarin.Forms.ViewCell)sender;
            if (cell.View is object)
            {
                cell.View.BackgroundColor = Color.FromHex("#a6fd87");
                lastCell = cell;
            }
        }
        /// <summary>
        /// Asks for confirmation by query name; only rows marked IsMobile are deleted, matched on
        /// both Id and IsMobile.
        /// </summary>
        private async void DeleteTapped(object sender, System.EventArgs e)
        {
            var imageTapped = (Image)sender;
            var selectedRow = (SavedItems)imageTapped.BindingContext;
            var vm = (SavedQueriesViewModel)BindingContext;
            savedList = vm.SavedQueriesList;
            if (await DisplayAlert(AppResources.delete_query_header_msg, AppResources.delete_query_msg + ": " + selectedRow.Name, AppResources.yes, AppResources.no))
            {
                if (selectedRow.IsMobile)
                {
                    var item = savedList.Where(itm => itm.Id == selectedRow.Id && itm.IsMobile == selectedRow.IsMobile).FirstOrDefault();
                    _service.DeleteQuery(selectedRow.Id.ToString());
                    savedList.Remove(item);
                    // Rebinding shows the full collection again, so any text filter stops applying
                    // to the list.
                    listView.ItemsSource = savedList;
                }
            }
        }
        public async Task ClosePopup()
        {
            await Navigation.RemovePopupPageAsync(this, true);
        }

        /// <summary>
        /// Filters case-insensitively by substring of Name, so "shop" matches "My Shops"; empty
        /// text restores the full collection. The filtered result is a new List and does not follow
        /// later changes to the collection.
        /// </summary>
        void SearchBar_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            var vm = (SavedQueriesViewModel)BindingContext;
            savedList = vm.SavedQueriesList;
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                listView.ItemsSource = savedList;
            }
            else
            {

                listView.ItemsSource = savedList.Where(x => (x.Name.ToLower()).Contains(e.NewTextValue.ToLower())).ToList();
            }
        }
        /// <summary>
        /// Starts closing the popup without awaiting it.
        /// </summary>
        void OnButtonClicked(object sender, System.EventArgs args)
        {
            ClosePopup();
        }
    }

}
