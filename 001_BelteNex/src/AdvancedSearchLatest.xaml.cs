/*
 * Edits the criteria of an advanced search as a stack of CriteriaField views, each bound to a
 * SelectableItemWrapper<CriteriaTree> that is also kept in the rows list. New fields come from
 * AdvancedSearchSelection over a criteria tree that the picker service loads into the shared
 * CriteriaViewModel, and they return through the "RefreshMainPage" message; operators and picklist
 * values are edited in popups that receive the row itself. BuildCriteria turns the rows into
 * Criterion objects. Apply stores them as the current search context and fields, pops, then sends
 * "ApplyCriteria"; SaveQuery sends them to the saved-query service, whose Status change stops the
 * loader and shows a toast. Apply, back and the saved-queries icon each drop the "RefreshMainPage"
 * subscription before popping.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Rg.Plugins.Popup.Services;
using BelteNex.Controls;
using BelteNex.Helpers;
using BelteNex.ModelClasses;
using BelteNex.Models;
using BelteNex.Popup;
using BelteNex.Services;
using BelteNex.Services.Data;
using BelteNex.Services.ModelClasses;
using BelteNex.Services.Models;
using BelteNex.Services.ViewModels;
using BelteNex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelteNex
{
    /// <summary>
    /// The criteria editor of the advanced search: a row per criterion with its operator and
    /// values. Apply stores the search and sends "ApplyCriteria", on which MainPage runs it. Opened
    /// from a saved query it shows that query's criteria, read-only until edit.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdvancedSearchLatest : ContentPage
    {
        /// <summary>
        /// Operators that take no value.
        /// </summary>
        private static readonly string[] NoValueOperators = { "isempty", "isfilled", "isnull", "isnotnull", "=true", "=false" };

        /// <summary>
        /// Shared with the picker service, AdvancedSearchSelection and SearchPickList; its
        /// Criterias holds the fields still offered, and is null until the tree is loaded and again
        /// after a reset.
        /// </summary>
        private CriteriaViewModel criteriaViewModel;
        private ISearchFieldPickerService pickerService;
        /// <summary>
        /// Rows in page order, one per CriteriaField child of stackCriteria; AddRow and
        /// Field_RemoveTapped keep the two in step, and BuildCriteria reads only this list.
        /// </summary>
        private List<SelectableItemWrapper<CriteriaTree>> rows = new List<SelectableItemWrapper<CriteriaTree>>();
        /// <summary>
        /// Keyed by critId: the offered entry each field added from the selection came from, so
        /// removing that row can hand the entry back to Criterias.
        /// </summary>
        private Dictionary<string, SelectableItemWrapper<CriteriaTree>> chosenFields = new Dictionary<string, SelectableItemWrapper<CriteriaTree>>();
        /// <summary>
        /// Copy of Criterias taken as the selection opens; the RefreshMainPage handler finds chosen
        /// fields' originals here by critId.
        /// </summary>
        private List<SelectableItemWrapper<CriteriaTree>> offeredFields;
        private SavedQueriesViewModel savedQueriesViewModel;
        /// <summary>
        /// Set only by the saved-query constructor; with it, Apply also stores the saved-query data
        /// and Reset restores the saved criteria instead of the defaults.
        /// </summary>
        private bool fromSavedQuery;
        private bool isMobileQuery;
        /// <summary>
        /// False means an unchanged saved query, which OnApply runs by its QueryId rather than by
        /// the rows.
        /// </summary>
        private bool edited;
        private SavedQueries.SavedQueryDetails savedQuery;
        private SavedQueries.SavedItems savedQueryItem;

        /// <summary>
        /// A new search: the last search's criteria if there is one, else the default criteria.
        /// </summary>
        public AdvancedSearchLatest()
        {
            Init();
            TopBarInfo.MenuType = TopMenuBarItems.SearchMenu;
            // These are the rows OnApply stored with SaveCurrentSearchFields; after OnReset stores
            // null, the page opens with the default rows instead.
            var lastFields = CentralDataManager.Instance.ShopsData.GetCurrentSearchFields();
            if (lastFields != null)
            {
                foreach (var row in lastFields)
                {
                    AddRow(row);
                }
            }
            else
            {
                AddDefaultRows();
            }
        }

        /// <summary>
        /// A saved query, as SavedSearchQueries stored it (details and list item) unless given.
        /// With editMode false its rows are read-only until the edit icon is tapped; only queries
        /// saved on the phone (isMobile) are saved back under their id.
        /// </summary>
        public AdvancedSearchLatest(bool editMode, bool isMobile, bool isSavedQuery, SavedQueries.SavedQueryDetails queryDetails, SavedQueries.SavedItems queryItem)
        {
            Init();
            fromSavedQuery = isSavedQuery;
            isMobileQuery = isMobile;
            edited = editMode;
            // Values passed in win; a null argument falls back to the details or list item stored
            // for editing, and a null savedQuery leaves the page empty.
            savedQuery = queryDetails ?? CentralDataManager.Instance.ShopsData.GetSaveSavedQueryDetailsForEdit();
            savedQueryItem = queryItem ?? CentralDataManager.Instance.ShopsData.GetQueryDetails();
            TopBarInfo.MenuType = TopMenuBarItems.EditSavedQueries;
            if (savedQuery?.Criterias != null)
            {
                foreach (var criteria in savedQuery.Criterias)
                {
                    AddRow(new SelectableItemWrapper<CriteriaTree> { Data = criteria, ShowDelete = true });
                }
            }
            // Disabling the stack disables every CriteriaField in it, so a query opened with
            // editMode false stays read-only until OnEditSavedQuery enables both.
            stackCriteria.IsEnabled = editMode;
            btnAddField.IsEnabled = editMode;
        }

        /// <summary>
        /// Runs first in both constructors, since it builds the XAML views and the view model that
        /// AddRow and every handler use.
        /// </summary>
        private void Init()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            App.StartCheckifOnline(stackToolbarColor, this);
            MessagingCenter.Subscribe<App>(this, "RefreshPage", sender => stackToolbarColor.BackgroundColor = App.CheckIfInternet() ? Color.FromHex("#00F000") : Color.Red);
            stackToolbarColor.BackgroundColor = App.CheckIfInternet() ? Color.FromHex("#00F000") : Color.Red;
            criteriaViewModel = new CriteriaViewModel(null, MySettings.DataAreaInfo);
            criteriaViewModel.DataAreaId = MySettings.DataAreaInfo;

            // AdvancedSearchSelection sends this with the chosen fields in SelectedCriterias.
            MessagingCenter.Subscribe<AdvancedSearchSelection>(this, "RefreshMainPage", (sender) =>
            {
                // Each chosen field is recorded against its offered original by critId so
                // Field_RemoveTapped can return it to Criterias; a field with no match in
                // offeredFields still gets a row, but no entry.
                foreach (var field in criteriaViewModel.SelectedCriterias)
                {
                    var original = offeredFields.FirstOrDefault(O => O.Data.critId == field.Data.critId);
                    if (original != null)
                    {
                        chosenFields[field.Data.critId] = original;
                    }
                    // Fields added here can be removed, unlike default rows built with ShowDelete
                    // false.
                    field.ShowDelete = true;
                    AddRow(field);
                }
            });
        }

        /// <summary>
        /// Builds each row on a fresh CriteriaTree, so values typed into a row are not written into
        /// DefaultCriteria. The operator is the criterion's SelectedOperator, else the first in
        /// oplist, else null, and BuildCriteria skips a row whose operator is null.
        /// </summary>
        private void AddDefaultRows()
        {
            foreach (var criteria in CentralDataManager.Instance.ShopsData.DefaultCriteria)
            {
                AddRow(new SelectableItemWrapper<CriteriaTree>
                {
                    ShowDelete = false,
                    Data = new CriteriaTree
                    {
                        critId = criteria.critId,
                        critName = criteria.critName,
                        critType = criteria.critType,
                        isDropDown = criteria.isDropDown,
                        isAjax = criteria.isAjax,
                        isSelectable = true,
                        oplist = criteria.oplist,
                        Operators = criteria.SelectedOperator ?? criteria.oplist?.FirstOrDefault(),
                        Value = string.Empty
                    }
                });
            }
        }

        /// <summary>
        /// The only way rows enter the page: it appends to rows and stackCriteria together and
        /// wires the field's three events. Field_RemoveTapped removes the sender from the stack, so
        /// it relies on the field passing itself as sender.
        /// </summary>
        private void AddRow(SelectableItemWrapper<CriteriaTree> row)
        {
            rows.Add(row);
            var field = new CriteriaField { BindingContext = row };
            field.OperatorTapped += Field_OperatorTapped;
            field.MoreTapped += Field_MoreTapped;
            field.RemoveTapped += Field_RemoveTapped;
            stackCriteria.Children.Add(field);
        }

        private async void Field_OperatorTapped(object sender, CriteriaEventArgs e)
        {
            // A row with no operator list has nothing to choose from, so no popup opens.
            if (e.CriteriaTree?.Data?.oplist == null)
            {
                return;
            }
            await PopupNavigation.Instance.PushAsync(new OperatorsPopup(e.CriteriaTree));
        }

        private async void Field_MoreTapped(object sender, CriteriaEventArgs e)
        {
            // Only rows whose IsPicker is true open the picklist popup.
            if (e.CriteriaTree?.Data == null || !e.CriteriaTree.Data.IsPicker)
            {
                return;
            }
            // SearchPickList writes the chosen values into this row.
            criteriaViewModel.PickListCriteriaItem = e.CriteriaTree;
            criteriaViewModel.DataAreaId = MySettings.DataAreaInfo;
            await PopupNavigation.Instance.PushAsync(new SearchPickList(criteriaViewModel));
        }

        private void Field_RemoveTapped(object sender, CriteriaEventArgs e)
        {
            // Once out of rows, the criterion no longer reaches BuildCriteria.
            rows.Remove(e.CriteriaTree);
            stackCriteria.Children.Remove((View)sender);
            // The field can be chosen again.
            SelectableItemWrapper<CriteriaTree> original;
            // Only fields added through the selection are in chosenFields; default and saved-query
            // rows are simply removed.
            if (e.CriteriaTree.Data.critId != null && chosenFields.TryGetValue(e.CriteriaTree.Data.critId, out original))
            {
                chosenFields.Remove(e.CriteriaTree.Data.critId);
                criteriaViewModel.Criterias?.Add(original);
            }
        }

        async void OnAddField(object sender, EventArgs e)
        {
            // With the tree already loaded the selection opens at once; otherwise loading starts
            // and CriteriaViewModel_PropertyChanged opens the selection once Criterias is set.
            if (criteriaViewModel.Criterias != null)
            {
                await OpenFieldSelection();
                return;
            }
            // The criteria tree is loaded once per page; SearchFieldPickerService sets Criterias.
            await NavigationManager.Instance.ShowLoader();
            // The handler is attached before the request is made, so a reply that comes quickly is
            // not missed.
            criteriaViewModel.PropertyChanged += CriteriaViewModel_PropertyChanged;
            pickerService = ServiceFactory.CreateSearchPickerListService(criteriaViewModel);
            pickerService.RetrieveCriteriaTree();
        }

        private void CriteriaViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!e.PropertyName.Equals("Criterias") || criteriaViewModel.Criterias == null)
            {
                return;
            }
            // The handler detaches on the first non-null Criterias, so after a reset sets
            // Criterias to null, the next OnAddField attaches it again and reloads.
            criteriaViewModel.PropertyChanged -= CriteriaViewModel_PropertyChanged;
            // The list changes and the popup run on the main thread, whatever thread raised the
            // change.
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Fields already on the page are not offered again.
                foreach (var row in rows)
                {
                    // Example: with rows for A and B and a tree offering A and C, only C remains
                    // offered.
                    var shown = criteriaViewModel.Criterias.FirstOrDefault(C => C.Data.critId == row.Data.critId);
                    if (shown != null)
                    {
                        criteriaViewModel.Criterias.Remove(shown);
                    }
                }
                await OpenFieldSelection();
            });
        }

        private async System.Threading.Tasks.Task OpenFieldSelection()
        {
            // The copy keeps the entries offered at this moment, so chosen fields can still be
            // matched after Criterias changes.
            offeredFields = criteriaViewModel.Criterias.ToList();
            // AdvancedSearchSelection stops the loader.
            await PopupNavigation.Instance.PushAsync(new AdvancedSearchSelection(criteriaViewModel));
        }

        /// <summary>
        /// The criteria as the result list and the saved queries take them. A row whose operator
        /// needs a value and has none is left out. Picklist rows send the picklist ids, date rows
        /// "dd.MM.yyyy HH:mm:ss", a range (">=<=") both ends.
        /// </summary>
        private List<Criterion> BuildCriteria()
        {
            var criteria = new List<Criterion>();
            foreach (var row in rows)
            {
                var data = row.Data;
                // Skips, for example, a default row whose criterion had neither SelectedOperator
                // nor oplist.
                if (data.critId == null || data.Operators == null)
                {
                    continue;
                }
                string op = data.Operators.OperatorSymbol;
                // ">=<=" is the one range operator, and the only one for which valTo is filled.
                bool isRange = op.Equals(">=<=");
                string valFrom = string.Empty;
                string valTo = string.Empty;
                // Operators such as "isempty" are sent with both values empty and are never
                // dropped.
                if (!NoValueOperators.Contains(op))
                {
                    if (data.critType == "datetime")
                    {
                        // InvariantCulture keeps digits and separators the same whatever the
                        // device language; the formatted date is never empty, so date rows pass
                        // the check below.
                        valFrom = data.FromDate.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                        valTo = isRange ? data.ToDate.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture) : string.Empty;
                    }
                    else
                    {
                        // A picker row sends its PicklistID if one was chosen, else the typed
                        // Value; e.g. a picker row with an empty PicklistID and Value "abc" sends
                        // "abc".
                        valFrom = data.IsPicker && !string.IsNullOrEmpty(data.PicklistID) ? data.PicklistID : data.Value;
                        valTo = !isRange ? string.Empty : (data.IsPicker && !string.IsNullOrEmpty(data.ToPicklistID) ? data.ToPicklistID : data.ToValue);
                    }
                    // A value-taking row with neither end filled is dropped; a range with only one
                    // end filled is still sent.
                    if (string.IsNullOrEmpty(valFrom) && string.IsNullOrEmpty(valTo))
                    {
                        continue;
                    }
                }
                // The null guards cover a Value or ToValue that is null.
                criteria.Add(new Criterion { id = data.critId, Operator = op, valFrom = valFrom ?? string.Empty, valTo = valTo ?? string.Empty });
            }
            return criteria;
        }

        protected async void OnApply(object sender, BottomMenuBar.MainEventArgs e)
        {
            var criteria = BuildCriteria();
            // An unchanged saved query may run with no rows because it runs by its id; once
            // edited, it needs at least one criterion, as a new search does.
            bool runSavedQuery = fromSavedQuery && !edited && savedQuery != null;
            if (criteria.Count == 0 && !runSavedQuery)
            {
                await DisplayAlert(AppResources.alert_msg, AppResources.select_search_fields, "Ok");
                return;
            }
            var query = new SearchQueryData
            {
                distance = CentralDataManager.Instance.SettingsData.GetSettings().distance4Search,
                recordFrom = 1,
                dataAreaId = Convert.ToInt32(MySettings.DataAreaInfo),
                criteria = criteria,
                // An unchanged saved query is run by its id.
                qureyId = runSavedQuery ? savedQuery.QueryId : 0
            };
            CentralDataManager.Instance.ShopsData.SaveCurrentSearchContext(query);
            // The rows are stored so the first constructor can rebuild this page from them next
            // time.
            CentralDataManager.Instance.ShopsData.SaveCurrentSearchFields(rows.ToList());
            if (fromSavedQuery)
            {
                CentralDataManager.Instance.ShopsData.SaveSavedQueryData(query);
            }
            // The subscription is dropped before the pop, so a late RefreshMainPage no longer adds
            // rows to this page.
            LeavePage();
            await NavigationManager.Instance.PopAsync();
            MessagingCenter.Send(this, "ApplyCriteria");
        }

        protected async void OnSaveQuery(object sender, TopMenuBar.TopbarEventArgs e)
        {
            await SaveQuery(0, null);
        }

        protected async void OnSaveEditedQuery(object sender, TopMenuBar.TopbarEventArgs e)
        {
            // A query saved on the phone is saved again under its id; any other becomes a new one.
            if (isMobileQuery && savedQuery != null)
            {
                await SaveQuery(savedQuery.QueryId, savedQueryItem?.Name);
            }
            else
            {
                await SaveQuery(0, null);
            }
        }

        /// <summary>
        /// With no name it asks for one, and a blank or cancelled prompt ends the save before the
        /// loader shows. With OnSaveEditedQuery passing the id and the list item's name, it saves
        /// without asking, unless that name is null or empty. The outcome arrives later through
        /// SavedQueriesViewModel's Status.
        /// </summary>
        private async System.Threading.Tasks.Task SaveQuery(int queryId, string name)
        {
            var criteria = BuildCriteria();
            if (criteria.Count == 0)
            {
                await DisplayAlert(AppResources.alert_msg, AppResources.select_search_fields, "Ok");
                return;
            }
            if (string.IsNullOrEmpty(name))
            {
                name = await DisplayPromptAsync(AppResources.save, AppResources.query_name, AppResources.save, AppResources.cancel);
                if (string.IsNullOrWhiteSpace(name))
                {
                    return;
                }
            }
            await NavigationManager.Instance.ShowLoader();
            // A new view model for each save, so the Status that ends this save comes from this
            // request.
            savedQueriesViewModel = new SavedQueriesViewModel();
            savedQueriesViewModel.PropertyChanged += SavedQueriesViewModel_PropertyChanged;
            var service = ServiceFactory.CreateSavedQueryService(savedQueriesViewModel, criteriaViewModel);
            service.UpdateEditedSaveQuery(new SaveQuery
            {
                dataAreaId = Convert.ToInt32(MySettings.DataAreaInfo),
                queryID = queryId,
                name = name,
                distance = CentralDataManager.Instance.SettingsData.GetSettings().distance4Search,
                criteriaWithOperators = criteria.Select(C => new CriteriaWithOperator { id = C.id, Operator = C.Operator, valFrom = C.valFrom, valTo = C.valTo }).ToList()
            });
        }

        private void SavedQueriesViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Status true shows the success toast; false shows the failure toast.
            if (!e.PropertyName.Equals("Status"))
            {
                return;
            }
            var status = ((SavedQueriesViewModel)sender).Status;
            Device.BeginInvokeOnMainThread(async () =>
            {
                await NavigationManager.Instance.StopLoader();
                DependencyService.Get<IToastMessage>().ShowLongAlert(status ? AppResources.success_save_msg : AppResources.saved_failed);
            });
        }

        protected async void OnViewSavedQueries(object sender, TopMenuBar.TopbarEventArgs e)
        {
            // The list opens over the map, as from the map's bottom bar.
            LeavePage();
            await NavigationManager.Instance.PopAsync();
            await NavigationManager.Instance.ShowLoader();
            await PopupNavigation.Instance.PushAsync(new SavedSearchQueries());
        }

        /// <summary>
        /// Sets Criterias to null so the next Add field reloads the tree with every field offered
        /// again, and clears the stored current search so a new page opens with the defaults.
        /// </summary>
        protected void OnReset(object sender, TopMenuBar.TopbarEventArgs e)
        {
            rows.Clear();
            stackCriteria.Children.Clear();
            chosenFields.Clear();
            criteriaViewModel.Criterias = null;
            CentralDataManager.Instance.ShopsData.SaveCurrentSearchFields(null);
            CentralDataManager.Instance.ShopsData.SaveCurrentSearchContext(null);
            if (fromSavedQuery)
            {
                // A saved query goes back to the criteria it was saved with.
                savedQuery = CentralDataManager.Instance.ShopsData.GetSaveSavedQueryDetailsForEdit();
                // Null saved details leave the page empty.
                foreach (var criteria in savedQuery?.Criterias ?? new List<CriteriaTree>())
                {
                    AddRow(new SelectableItemWrapper<CriteriaTree> { Data = criteria, ShowDelete = true });
                }
            }
            else
            {
                AddDefaultRows();
            }
        }

        /// <summary>
        /// After this, OnApply sends the page's rows with qureyId 0 rather than running the saved
        /// query by its id.
        /// </summary>
        protected void OnEditSavedQuery(object sender, TopMenuBar.TopbarEventArgs e)
        {
            edited = true;
            stackCriteria.IsEnabled = true;
            btnAddField.IsEnabled = true;
        }

        /// <summary>
        /// Called on each way off the page that is handled here, before the pop.
        /// </summary>
        private void LeavePage()
        {
            MessagingCenter.Unsubscribe<AdvancedSearchSelection>(this, "RefreshMainPage");
        }

        protected override bool OnBackButtonPressed()
        {
            // As on the other pages, the top bar's back button is the way off this page.
            return true;
        }

        protected async void OnBackButton(object sender, TopMenuBar.TopbarEventArgs e)
        {
            // The top bar is disabled during the pop so a second tap cannot pop twice.
            TopBarInfo.IsEnabled = false;
            LeavePage();
            await NavigationManager.Instance.PopAsync();
            TopBarInfo.IsEnabled = true;
        }
    }
}
