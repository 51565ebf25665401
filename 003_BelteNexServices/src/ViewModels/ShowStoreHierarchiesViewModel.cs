/*
 * Holds one node of a store hierarchy as bindable data and, when built with a service, starts
 * loading it. Each property setter stores its field and raises PropertyChanged with the property's
 * name. Hierarchy nests further instances of the same class, so the chain forms a tree. The
 * constructor that takes a service uses one from ServiceFactory when given null and points that
 * service's Model at this instance; LoadShowStoreHierarchies then hands the store id to that
 * service. The parameterless constructor leaves the service unset, so only instances built with
 * the other constructor can load.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BelteNex.Services.ViewModels
{
    /// <summary>
    /// The hierarchy chain above one store, and one node of it: the reply is read into this class,
    /// each level holding the levels under it in Hierarchy.
    /// </summary>
    public class ShowStoreHierarchiesViewModel : INotifyPropertyChanged
    {
        private bool _status;
        private string _name;
        private string _type;
        private string _address;
        private double _storeLatitude;
        private double _storeLongitude;
        private string _exceptionStatus;
        private ObservableCollection<ShowStoreHierarchiesViewModel> _hierarchy = new ObservableCollection<ShowStoreHierarchiesViewModel>();
        private string _companyField;
        private string _typeIcon;
        private bool _showCollapse;
        private bool _isvisible;

        private readonly IShowStoreHierarchies _service;

        public ShowStoreHierarchiesViewModel()
        {
        }

        public ShowStoreHierarchiesViewModel(IShowStoreHierarchies service)
        {
            _service = service;

            // A service passed in is kept as it is and its Model is not set here; only the
            // factory-made service is tied to this instance.
            if (_service == null)
            {
                _service = ServiceFactory.CreateShowStoreHierarchiesService();
                _service.Model = this;
            }
        }

        /// <summary>
        /// The id goes to the service unchanged; this method sets no property itself.
        /// </summary>
        public void LoadShowStoreHierarchies(string tdLinx)
        {
            _service.GetShowStoreHierarchies(tdLinx);
        }

        public bool Status
        {
            get
            {
                return _status;
            }
            set
            {
                // Setters raise PropertyChanged on every assignment, even when the value is
                // unchanged. The names are passed as literals, so renaming a property means
                // changing its string too.
                _status = value;
                OnPropertyChanged("Status");
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        public string Type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
                OnPropertyChanged("Type");
            }
        }

        /// <summary>
        /// The property name is lower-case address, and the string raised in its setter matches it
        /// exactly; a binding to Address would not find it.
        /// </summary>
        public string address
        {
            get
            {
                return _address;
            }
            set
            {
                _address = value;
                OnPropertyChanged("address");
            }
        }

        public double StoreLatitude
        {
            get
            {
                return _storeLatitude;
            }
            set
            {
                _storeLatitude = value;
                OnPropertyChanged("StoreLatitude");
            }
        }

        public double StoreLongitude
        {
            get
            {
                return _storeLongitude;
            }
            set
            {
                _storeLongitude = value;
                OnPropertyChanged("StoreLongitude");
            }
        }

        public string ExceptionStatus
        {
            get
            {
                return _exceptionStatus;
            }
            set
            {
                _exceptionStatus = value;
                OnPropertyChanged("ExceptionStatus");
            }
        }

        /// <summary>
        /// Starts as an empty collection, so children can be added without a null check. Adding to
        /// it raises the collection's own change event, while replacing it through the setter
        /// raises PropertyChanged for Hierarchy.
        /// </summary>
        public ObservableCollection<ShowStoreHierarchiesViewModel> Hierarchy
        {
            get
            {
                return _hierarchy;
            }
            set
            {
                _hierarchy = value;
                OnPropertyChanged("Hierarchy");
            }
        }

        public string CompanyField
        {
            get
            {
                return _companyField;
            }
            set
            {
                _companyField = value;
                OnPropertyChanged("CompanyField");
            }
        }

        public string TypeIcon
        {
            get
            {
                return _typeIcon;
            }
            set
            {
                _typeIcon = value;
                OnPropertyChanged("TypeIcon");
            }
        }

        public bool ShowCollapse
        {
            get
            {
                return _showCollapse;
            }
            set
            {
                _showCollapse = value;
                OnPropertyChanged("ShowCollapse");
            }
        }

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

        /// <summary>
        /// Unlike the other properties, setting this raises no PropertyChanged.
        /// </summary>
        public bool itemsPopulated { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no handler attached, nothing happens. The CallerMemberName default applies only
        /// when a caller omits the name, and every setter here passes one.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }
}
