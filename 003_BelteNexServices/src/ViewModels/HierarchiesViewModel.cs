/*
 * Holds the state of a company-hierarchy browser, and also serves as the type of each tree node,
 * so nodes nest through their own Items collections. Every command is a delegate that forwards to
 * an IHierarchyService, passing values held on this object, such as HierarchyTypeId,
 * NextLevelTDLinx, latitude, longitude and SelectedTDLinx, and returns nothing. A service made by
 * the factory is given this object as its Model. Bound properties raise PropertyChanged with fixed
 * names, while the plain auto-properties raise nothing. HierarchyTypeId has to be set before the
 * continue-with and next-level commands run, because both read it when invoked.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using BelteNex.Services;
using BelteNex.Services.Data;
using BelteNex.Services.Models;

namespace BelteNex.ViewModels
{
    /// <summary>
    /// The company-hierarchy browser, and one node of its tree: the sub-node replies are read into
    /// this class, so a node holds its children in Items. The status flags are raised on every set.
    /// </summary>
    public class HierarchiesViewModel : INotifyPropertyChanged
    {
        private bool _status;
        private bool _companyType_status;
        private bool _continueWith_status;
        private bool _result_Status;
        private bool _notFound_status;
        private ObservableCollection<string> _companyNames;
        private string _companyName;
        private ObservableCollection<string> _continueWithType;
        private ObservableCollection<HierarchiesCompanyLevel.CompanyLevelItem> _companyLevel;
        private string _nodeIcon;
        private ObservableCollection<HierarchiesViewModel> _items;
        private bool _isvisible;
        /// <summary>
        /// Starts true, so a node is enabled until something clears it.
        /// </summary>
        private bool _isEnable = true;
        private bool _selected;

        /// <summary>
        /// Stays null for instances built by the parameterless constructor, and every command
        /// dereferences it, so commands only work on instances made with the service constructor.
        /// </summary>
        private readonly IHierarchyService _service;
        /// <summary>
        /// Starts true, which makes ShowCollapse start false.
        /// </summary>
        private bool _showExpand = true;

        /// <summary>
        /// For the nodes read from the replies.
        /// </summary>
        public HierarchiesViewModel()
        {
            // Every instance starts with an empty Items collection, since the service constructor
            // chains here through this().
            _items = new ObservableCollection<HierarchiesViewModel>();
        }

        public HierarchiesViewModel(IHierarchyService service) : this()
        {
            _service = service;

            // An injected service is kept as given and its Model is left alone; only a
            // factory-made service is tied back to this object.
            if (_service == null)
            {
                _service = ServiceFactory.CreateHierarchiesService();
                _service.Model = this;
            }
        }

        /// <summary>
        /// Each read of a command property builds a new delegate, and fields such as
        /// HierarchyTypeId are read when the delegate is invoked, not when it is fetched.
        /// </summary>
        public Action GetHierarchyCompanyTypeCommand => () =>
        {
            _service.GetCompanyTypeByHierarchy();
        };

        public Action ContinueWithCommand => () =>
        {
            // Sends HierarchyTypeId as it is at invoke time; if nothing set it, that is the int
            // default 0.
            _service.GetHierarchiesContinueWith(HierarchyTypeId);
        };

        /// <summary>
        /// Loads the nodes under tdLinx; "00000000" loads the top of the tree into Items.
        /// </summary>
        public Action<string> NextLevelCommand => (tdLinx) =>
        {
            // Stored before the request, so NextLevelTDLinx already names the requested node while
            // the service call runs.
            NextLevelTDLinx = tdLinx;
            _service.GetCompanySubNodes(tdLinx, HierarchyTypeId);
        };

        public Action<int> HierarchiesCompanyLevelCommand => (companyTypeId) =>
        {
            _service.GetCompanyLevelHierarchies(companyTypeId);
        };

        /// <summary>
        /// Asks for the shops of the selected nodes in the result group, near latitude and
        /// longitude.
        /// </summary>
        public Action<int> HierarchiesResultListCommand => (groupId) =>
        {
            // The last argument is SelectedTDLinx joined with commas, so a list holding "A" and
            // "B" gives "A,B". latitude and longitude are sent as they currently stand.
            _service.ResultListByHierarchies(new ResultListByHierarchiesModel(latitude, longitude, groupId, 1,
                (int)CentralDataManager.Instance.SettingsData.GetMaxRecordCount(), string.Join(",", SelectedTDLinx)));
        };

        public bool ShowExpand
        {
            get
            {
                return _showExpand;
            }
            set
            {
                // ShowCollapse is derived and has no setter, so its change is announced here next
                // to ShowExpand. Without the second call, bindings to ShowCollapse would not
                // update.
                _showExpand = value;
                OnPropertyChanged("ShowExpand");
                OnPropertyChanged("ShowCollapse");
            }
        }

        public bool ShowCollapse => !_showExpand;

        public bool Status
        {
            get
            {
                return _status;
            }
            set
            {
                _status = value;
                OnPropertyChanged("Status");
            }
        }

        public bool CompanyType_status
        {
            get
            {
                return _companyType_status;
            }
            set
            {
                _companyType_status = value;
                OnPropertyChanged("CompanyType_status");
            }
        }

        public bool ContinueWith_status
        {
            get
            {
                return _continueWith_status;
            }
            set
            {
                _continueWith_status = value;
                OnPropertyChanged("ContinueWith_status");
            }
        }

        public bool Result_Status
        {
            get
            {
                return _result_Status;
            }
            set
            {
                _result_Status = value;
                OnPropertyChanged("Result_Status");
            }
        }

        public bool NotFound_status
        {
            get
            {
                return _notFound_status;
            }
            set
            {
                _notFound_status = value;
                OnPropertyChanged("NotFound_status");
            }
        }

        public int HierarchyTypeId { get; set; }

        public string TDLinx { get; set; }

        public double latitude { get; set; }

        public double longitude { get; set; }

        /// <summary>
        /// Starts as an empty list, so the result-list command can join it before anything is
        /// selected.
        /// </summary>
        public List<string> SelectedTDLinx { get; set; } = new List<string>();

        public ObservableCollection<string> CompanyNames
        {
            get
            {
                return _companyNames;
            }
            set
            {
                _companyNames = value;
                OnPropertyChanged("CompanyNames");
            }
        }

        public string CompanyName
        {
            get
            {
                return _companyName;
            }
            set
            {
                _companyName = value;
                OnPropertyChanged("CompanyName");
            }
        }

        public List<CompanyType> CompaniesType { get; set; }

        public ObservableCollection<string> ContinueWithType
        {
            get
            {
                return _continueWithType;
            }
            set
            {
                _continueWithType = value;
                OnPropertyChanged("ContinueWithType");
            }
        }

        public List<ContinueWithItem> HierachiesGroup { get; set; }

        public ObservableCollection<HierarchiesCompanyLevel.CompanyLevelItem> CompanyLevel
        {
            get
            {
                return _companyLevel;
            }
            set
            {
                _companyLevel = value;
                OnPropertyChanged("CompanyLevel");
            }
        }

        public List<HierarchiesViewModel> NextLevelItems { get; set; }

        public string NextLevelTDLinx { get; set; }

        public int ForLevel { get; set; }

        public int LevelId { get; set; }

        public int CompanyTypeId { get; set; }

        public int LevelCount { get; set; }

        public string NodeIcon
        {
            get
            {
                return _nodeIcon;
            }
            set
            {
                _nodeIcon = value;
                OnPropertyChanged("NodeIcon");
            }
        }

        /// <summary>
        /// Replacing Items raises Items; additions and removals inside the collection are announced
        /// by ObservableCollection itself.
        /// </summary>
        public ObservableCollection<HierarchiesViewModel> Items
        {
            get
            {
                return _items;
            }
            set
            {
                _items = value;
                OnPropertyChanged("Items");
            }
        }

        /// <summary>
        /// ChildrenLoaded, itemsPopulated and Childnode_expand are plain auto-properties, so no
        /// view is told when they change.
        /// </summary>
        public bool ChildrenLoaded { get; set; }

        public bool itemsPopulated { get; set; }

        public bool Childnode_expand { get; set; }

        public bool Isvisible
        {
            get
            {
                return _isvisible;
            }
            set
            {
                _isvisible = value;
                OnPropertyChanged("Isvisible");
            }
        }

        public bool IsEnable
        {
            get
            {
                return _isEnable;
            }
            set
            {
                _isEnable = value;
                OnPropertyChanged("IsEnable");
            }
        }

        public bool Selected
        {
            get
            {
                return _selected;
            }
            set
            {
                _selected = value;
                OnPropertyChanged("Selected");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every setter passes its own name as a string, so [CallerMemberName] never fills it in,
        /// and renaming a property also means changing that string.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }
}
