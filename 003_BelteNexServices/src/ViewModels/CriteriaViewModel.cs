/*
 * Holds the advanced-search state a page binds to: the criteria on offer and picked, the values
 * offered for one criterion, and the counters that page through more of those values. The two
 * commands only forward to a picker service that the factory creates for this view model. One
 * command passes the criterion id and data area fixed at construction; the other passes the
 * current PickListCriteriaItem, Searchstr, Start and Limit. GetOperatorList is static and reads
 * the central settings rather than this object. Every bindable setter raises PropertyChanged for
 * its own name, even when the value is unchanged.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Linq;
using BelteNex.ModelClasses;
using BelteNex.Services;
using BelteNex.Services.Data;
using BelteNex.Services.ModelClasses;
using BelteNex.Services.Models;

namespace BelteNex.ViewModels
{
    /// <summary>
    /// Advanced-search state: the criteria on offer and chosen, and the value picklist of one
    /// criterion (PickListCriteriaItem) with its autocomplete paging (Start, Limit).
    /// </summary>
    public class CriteriaViewModel : INotifyPropertyChanged
    {
        private ObservableCollection<SelectableItemWrapper<CriteriaTree>> _criterias;
        /// <summary>
        /// Starts empty, unlike _criterias and _criteriaTreeList, which stay null until something
        /// assigns them.
        /// </summary>
        private ObservableCollection<SelectableItemWrapper<CriteriaTree>> _selectedCriterias = new ObservableCollection<SelectableItemWrapper<CriteriaTree>>();
        private ObservableCollection<CriteriaTree> _criteriaTreeList;
        private SelectableItemWrapper<CriteriaTree> _pickListCriteriaItem;
        /// <summary>
        /// The four picklist collections also start empty, so a view bound to them before the first
        /// load shows no rows instead of failing on null.
        /// </summary>
        private ObservableCollection<SearchFieldPicklist> _searchPickList = new ObservableCollection<SearchFieldPicklist>();
        private ObservableCollection<SearchFieldPicklist> _searchPickListAutoComplete = new ObservableCollection<SearchFieldPicklist>();
        private ObservableCollection<SearchFieldPicklist> _autoCompletePickList = new ObservableCollection<SearchFieldPicklist>();
        private ObservableCollection<SearchFieldPicklist> _selectedSearchFieldsPickers = new ObservableCollection<SearchFieldPicklist>();
        private bool _pickIsBusy;
        private bool _isBusy;
        private bool _pickMoreDone;
        private bool _noDataLoadMore;
        private bool _selectedSearchItem;
        private string _statusMessage;

        private readonly ISearchFieldPickerService _service;
        /// <summary>
        /// Fixed at construction and read only by LoadSearchPickListCommand. Paging uses
        /// PickListCriteriaItem.Data.critId instead, so the two ids can differ.
        /// </summary>
        private readonly string _criteriaID;

        public CriteriaViewModel(string criteriaID, string dataAreaID)
        {
            _criteriaID = criteriaID;
            DataAreaId = dataAreaID;
            _service = ServiceFactory.CreateSearchPickerListService(this);
            _service.Model = this;
        }

        /// <summary>
        /// The operators offered for a criterion: those the user's settings give for its data
        /// type.
        /// </summary>
        public static List<Oplist> GetOperatorList(bool isDropDown, string critType)
        {
            // Expects the settings and their Operators list to be loaded; if either is null, this
            // line throws.
            var operators = CentralDataManager.Instance.SettingsData.GetSettings().Operators;
            // Takes the first operator group whose DataType equals critType exactly, with case
            // counting. If no group matches or the match has a null oplist, a new empty list is
            // returned. For example, critType "Date" with groups for "String" and "Date" returns
            // the Date group's list.
            return operators.FirstOrDefault(o => o.DataType == critType)?.oplist ?? new List<Oplist>();
        }

        /// <summary>
        /// Loads the values of PickListCriteriaItem into SearchPickList.
        /// </summary>
        public Action LoadSearchPickListCommand => () =>
        {
            // Sends the constructor's criterion id, not PickListCriteriaItem, together with
            // IsDynamicPicklist as it stands when the command runs.
            _service.GetStoresListByCriteriaID(_criteriaID, DataAreaId, IsDynamicPicklist);
        };

        /// <summary>
        /// Loads the page of values of PickListCriteriaItem matching Searchstr from Start.
        /// </summary>
        public Action LoadMoreItemsCommand => () =>
        {
            // Throws if PickListCriteriaItem or its Data is null, so a criterion must be chosen
            // before paging. Start and Limit are sent as they stand, and nothing here advances
            // Start between pages.
            _service.GetMorePickList(PickListCriteriaItem.Data.critId, Searchstr, Start, Limit, DataAreaId);
        };

        public ObservableCollection<SelectableItemWrapper<CriteriaTree>> Criterias
        {
            get
            {
                return _criterias;
            }
            set
            {
                _criterias = value;
                OnPropertyChanged("Criterias");
            }
        }

        public ObservableCollection<SelectableItemWrapper<CriteriaTree>> SelectedCriterias
        {
            get
            {
                return _selectedCriterias;
            }
            set
            {
                _selectedCriterias = value;
                OnPropertyChanged("SelectedCriterias");
            }
        }

        public ObservableCollection<CriteriaTree> CriteriaTreeList
        {
            get
            {
                return _criteriaTreeList;
            }
            set
            {
                _criteriaTreeList = value;
                OnPropertyChanged("CriteriaTreeList");
            }
        }

        /// <summary>
        /// Its Data.critId drives LoadMoreItemsCommand. Setting it neither clears SearchPickList
        /// nor resets Start.
        /// </summary>
        public SelectableItemWrapper<CriteriaTree> PickListCriteriaItem
        {
            get
            {
                return _pickListCriteriaItem;
            }
            set
            {
                _pickListCriteriaItem = value;
                OnPropertyChanged("PickListCriteriaItem");
            }
        }

        public ObservableCollection<SearchFieldPicklist> SearchPickList
        {
            get
            {
                return _searchPickList;
            }
            set
            {
                _searchPickList = value;
                OnPropertyChanged("SearchPickList");
            }
        }

        public ObservableCollection<SearchFieldPicklist> SearchPickListAutoComplete
        {
            get
            {
                return _searchPickListAutoComplete;
            }
            set
            {
                _searchPickListAutoComplete = value;
                OnPropertyChanged("SearchPickListAutoComplete");
            }
        }

        public ObservableCollection<SearchFieldPicklist> AutoCompletePickList
        {
            get
            {
                return _autoCompletePickList;
            }
            set
            {
                _autoCompletePickList = value;
                OnPropertyChanged("AutoCompletePickList");
            }
        }

        public ObservableCollection<SearchFieldPicklist> SelectedSearchFieldsPickers
        {
            get
            {
                return _selectedSearchFieldsPickers;
            }
            set
            {
                _selectedSearchFieldsPickers = value;
                OnPropertyChanged("SelectedSearchFieldsPickers");
            }
        }

        public bool PickIsBusy
        {
            get
            {
                return _pickIsBusy;
            }
            set
            {
                _pickIsBusy = value;
                OnPropertyChanged("PickIsBusy");
            }
        }

        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                _isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        public bool PickMoreDone
        {
            get
            {
                return _pickMoreDone;
            }
            set
            {
                _pickMoreDone = value;
                OnPropertyChanged("PickMoreDone");
            }
        }

        public bool NoDataLoadMore
        {
            get
            {
                return _noDataLoadMore;
            }
            set
            {
                _noDataLoadMore = value;
                OnPropertyChanged("NoDataLoadMore");
            }
        }

        public bool SelectedSearchItem
        {
            get
            {
                return _selectedSearchItem;
            }
            set
            {
                _selectedSearchItem = value;
                OnPropertyChanged("SelectedSearchItem");
            }
        }

        public string StatusMessage
        {
            get
            {
                return _statusMessage;
            }
            set
            {
                _statusMessage = value;
                OnPropertyChanged("StatusMessage");
            }
        }

        /// <summary>
        /// These auto-properties raise no PropertyChanged, so a bound view does not see later
        /// changes to them.
        /// </summary>
        public bool ToastmsgFlg { get; set; }

        public bool MoreButtonClicked { get; set; }

        public bool BackButtonPressed { get; set; }

        public bool IsDynamicPicklist { get; set; }

        public DynamicPicklist DynamicPicklist { get; set; }

        public string Searchstr { get; set; }

        public string DataAreaId { get; set; }

        /// <summary>
        /// With the defaults, the first LoadMoreItemsCommand sends Start 1 and Limit 50. A caller
        /// that wants the next window must change Start itself, for example to 51.
        /// </summary>
        public int Start { get; set; } = 1;

        public int Limit { get; set; } = 50;

        public int LastMorePickListCount { get; set; }

        public int ThresholdValue { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }
}
