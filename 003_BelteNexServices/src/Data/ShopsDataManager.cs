/*
 * Caches search state between screens. It holds the current and saved search queries, shop results
 * as a list and as raw tables, and record and display counts. It also holds the custom location,
 * the page name, and the view models and criteria used by offline and saved-query screens. Each
 * Save method replaces one field and the matching Get returns that same reference. DefaultCriteria
 * and GetSaveSavedQueryDetailsForEdit are the exceptions: they hand back copies, so callers can
 * edit them without changing the stored values.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using BelteNex.Services.Models;
using static BelteNex.Services.Models.SavedQueries;
using BelteNex.Services.ModelClasses;
using BelteNex.Services.ViewModels;
using BelteNex.ViewModels;
using BelteNex.ModelClasses;

namespace BelteNex.Services.Data
{
    public class ShopsDataManager
    {
        public ShopsDataManager()
        {

        }

        #region Search Data

        /// <summary>
        /// These are separate slots, so saving a saved query's data never overwrites the current
        /// search context, and saving the context never overwrites the saved query's data.
        /// </summary>
        private SearchQueryData _searchData;
        private SearchQueryData _savedQueryData;
        /// <summary>
        /// Assigns the field declared further down under Shops Result Data; the caller's list is
        /// stored as is and stays shared.
        /// </summary>
        public void SaveShopsResultData(List<ShopInfo> shops)
        {
            _shopsResultOutput = shops;
        }

        public List<ShopInfo> GetShopsResultData()
        {
            return _shopsResultOutput;
        }

        public void SaveCurrentSearchContext(SearchQueryData searchedQuery)
        {
            _searchData = searchedQuery;
        }

        public SearchQueryData GetCurrentSearchContext()
        {
            return _searchData;
        }
        #endregion
        public void SaveSavedQueryData(SearchQueryData queryData)
        {
            _savedQueryData = queryData;
        }

        public SearchQueryData GetSavedQueryData()
        {
            return _savedQueryData;
        }

        #region Shops Result Data

        private ShopsResponse _shopOutputResults;
        private List<ShopInfo> _shopsResultOutput;

        public void SaveResultList(ShopsResponse shopsOutput)
        {
            _shopOutputResults = shopsOutput;
        }

        public ShopsResponse GetResultList()
        {
            return _shopOutputResults;
        }
        #endregion

        #region Custom Location Data

        /// <summary>
        /// Typed as object, so any location value can be stored here; readers must cast it back to
        /// whatever type was put in.
        /// </summary>
        public object CurrentLocation { get; set; }

        #endregion
        private string _PageName;
        public void savePageName(string name)
        {
            _PageName = name;
        }

        public string GetPageName()
        {
            return _PageName;
        }

        #region App Data Offline

        private ObservableCollection<StoreDetailsViewModel> _storeDetailsForOffline;
        private ResultListViewModel _resultListViewModel;
        private CriteriaViewModel _searchFieldsViewModel;
        private List<SelectableItemWrapper<CriteriaTree>> _criteriaTreeSearch;
        private SavedQueryDetails _savedQueryDetails;
        private SavedItems _selectedQueryItem;
        private NotificationHistoryByUserVM _notificationViewModel;
        /// <summary>
        /// Starts as an empty list, so DefaultCriteria returns an empty list before anything is
        /// assigned.
        /// </summary>
        private List<DefaultCriteria> _defaultCriteria = new List<DefaultCriteria>();
        /// <summary>
        /// Both counts start at -1, which GetRecordNumber and GetDisplayingCountNumber return until
        /// a value is saved.
        /// </summary>
        private int _totalRecNumber = -1;
        private double _showingCount = -1;
        public ObservableCollection<ShopInfo> ShopsByHierarchies { get; set; }

        public void SaveRecordNumber(int number)
        {
            _totalRecNumber = number;
        }
        public int GetRecordNumber()
        {
            return _totalRecNumber;
        }

        public void SaveDisplayingCountNumber(double number)
        {
            _showingCount = number;
        }

        public double GetDisplayingCountNumber()
        {
            return _showingCount;
        }

        public void SaveStoreDetailsOffline(ObservableCollection<StoreDetailsViewModel> list)
        {
            _storeDetailsForOffline = list;
        }

        public ObservableCollection<StoreDetailsViewModel> GetStoreDetailsOffline()
        {
            return _storeDetailsForOffline;
        }

        public void SaveResultListViewModel(ResultListViewModel resultListViewModel)
        {
            _resultListViewModel = resultListViewModel;
        }

        public ResultListViewModel GetResultListViewModel()
        {
            return _resultListViewModel;
        }

        public void SaveSearchPickListViewModel(CriteriaViewModel searchFieldsViewModel)
        {
            _searchFieldsViewModel = searchFieldsViewModel;
        }

        public CriteriaViewModel GetSearchPickListViewModel()
        {
            return _searchFieldsViewModel;
        }

        private bool _isCustomLocation;
        /// <summary>
        /// Each read builds a new list of new DefaultCriteria items, copying the eight listed
        /// members from the stored ones. Adding, removing or replacing items or members on the
        /// result leaves the stored list alone. Members not listed keep their defaults in the copy,
        /// and any member value that is a reference is still shared.
        /// </summary>
        public List<DefaultCriteria> DefaultCriteria
        {
            get
            {
                List<DefaultCriteria> criterias = new List<DefaultCriteria>();
                foreach (var each in _defaultCriteria)
                {
                    criterias.Add(new DefaultCriteria
                    {
                        critId = each.critId,
                        critName = each.critName,
                        critType = each.critType,
                        isAjax = each.isAjax,
                        isDropDown = each.isDropDown,
                        OperatorValue = each.OperatorValue,
                        oplist = each.oplist,
                        SelectedOperator = each.SelectedOperator
                    });
                }
                return criterias;
            }
            // Only code in this assembly can replace the list; assigning null makes the next read
            // throw NullReferenceException in the foreach.
            internal set { _defaultCriteria = value; }
        }

        public void SaveCustomLocationStatus(bool status)
        {
            _isCustomLocation = status;
        }

        public bool GetCustomLocationStatus()
        {
            return _isCustomLocation;
        }

        #endregion
        #region Criteria Tree
        public void SaveCurrentSearchFields(List<SelectableItemWrapper<CriteriaTree>> searchFields)
        {
            _criteriaTreeSearch = searchFields;
        }

        public List<SelectableItemWrapper<CriteriaTree>> GetCurrentSearchFields()
        {
            return _criteriaTreeSearch;
        }

        //Saved queries

        public void SaveSavedQueryDetails(SavedQueryDetails savedQueryDetails)
        {
            _savedQueryDetails = savedQueryDetails;
        }
        /// <summary>
        /// Makes a deep copy by serializing the stored details to JSON with Newtonsoft.Json and
        /// reading them back, so edits to the copy leave the stored object unchanged. Only members
        /// that JSON serialization carries survive the round trip. If nothing is stored, the result
        /// is null; if serialization throws, the message goes to the console and null is returned.
        /// </summary>
        public SavedQueryDetails GetSaveSavedQueryDetailsForEdit()
        {
            SavedQueryDetails copy = null;
            try
            {
                var json = JsonConvert.SerializeObject(_savedQueryDetails);
                copy = JsonConvert.DeserializeObject<SavedQueryDetails>(json);

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return copy;
        }
        /// <summary>
        /// Returns the stored object itself, so changes made through it alter the cached details;
        /// GetSaveSavedQueryDetailsForEdit gives a detached copy instead.
        /// </summary>
        public SavedQueryDetails GetSaveSavedQueryDetails()
        {
            return _savedQueryDetails;
        }

        public void SaveQueryDetails(SavedItems selectedQueryItem)
        {
            _selectedQueryItem = selectedQueryItem;
        }
        public SavedItems GetQueryDetails()
        {
            return _selectedQueryItem;
        }
        public void SaveNotificationViewModel(NotificationHistoryByUserVM viewModel)
        {
            _notificationViewModel = viewModel;
        }

        public NotificationHistoryByUserVM GetNotificationViewModel()
        {
            return _notificationViewModel;
        }

        #endregion
    }
}
