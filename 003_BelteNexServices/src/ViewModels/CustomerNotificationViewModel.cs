/*
 * Drives the customer notification screen. It loads notification fields, fetches picklist values
 * for a chosen criteria, pages in more picklist items and posts an update for a store. The
 * constructor uses the given INewCustomerNotification, or builds one from ServiceFactory and then
 * sets its Model to this view model. Each command reads the view model's current properties at
 * call time and forwards them to the service; the picklist calls also send
 * Helpers.MySettings.DataAreaInfo. Every bindable property raises PropertyChanged under its own
 * name, except PickMoreDone, which raises it only when set to true.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using BelteNex.Services;
using BelteNex.Services.Models;
using BelteNex.ModelClasses;
using CustomerNotificationCriteria = BelteNex.Services.Models.CustomerNotificationCriteria;

namespace BelteNex.Services.ViewModels
{
    public class CustomerNotificationViewModel : INotifyPropertyChanged
    {
        private readonly INewCustomerNotification _service;

        /// <summary>
        /// An injected service keeps whatever Model it already has; only a service built by the
        /// factory is linked to this instance here.
        /// </summary>
        public CustomerNotificationViewModel(INewCustomerNotification service = null)
        {
            _service = service;
            if (_service == null)
            {
                _service = ServiceFactory.CreateMissingStoreService();
                _service.Model = this;
            }
        }

        bool moreLoader;

        public bool MoreLoader
        {
            get
            {
                return moreLoader;
            }
            set
            {
                moreLoader = value;
                OnPropertyChanged("MoreLoader");
            }
        }

        ObservableCollection<CustomerNotificationCriteria.StoreFields> storeFields;

        bool _status;

        bool isEnable = true;

        string selectedValue;

        ObservableCollection<SelectableItemWrapper<CustomerNotificationCriteria.StoreFields>> _criterias;

        ObservableCollection<UpdateNotificationModle> _listofUpdateNotificationData;

        /// <summary>
        /// Starts as true, so a bound picklist loader shows as busy until PickIsBusy is set to
        /// false.
        /// </summary>
        bool _pickIsBusy = true;

        ObservableCollection<string> picklistValue;

        ObservableCollection<SearchFieldPicklist> _searchPickerListval;

        /// <summary>
        /// Start position sent with each MoreItemsCommand request alongside Limit; it stays at 1
        /// for the life of the instance.
        /// </summary>
        readonly int Start = 1;

        bool _pickMoreDone;

        public int LastMorePickListCount { get; set; } = 50;

        /// <summary>
        /// Unlike the other collections, this one starts as an empty collection rather than null,
        /// so a binding to SearchPickListAutoCompleteVal has a list from the start.
        /// </summary>
        ObservableCollection<SearchFieldPicklist> _searchPickerListAutoCompleteval = new ObservableCollection<SearchFieldPicklist>();

        public string PictureString { get; set; } = string.Empty;

        /// <summary>
        /// Page size for MoreItemsCommand; with the defaults, a request carries start 1 and limit
        /// 50.
        /// </summary>
        public int Limit { get; set; } = 50;

        public ObservableCollection<UpdateNotificationModle> listOfupdateNotification
        {
            get
            {
                return _listofUpdateNotificationData;
            }
            set
            {
                _listofUpdateNotificationData = value;
                OnPropertyChanged("listOfupdateNotification");
            }
        }

        public string SelectedValue
        {
            get
            {
                return selectedValue;
            }
            set
            {
                selectedValue = value;
                OnPropertyChanged("SelectedValue");
            }
        }

        public bool PickMoreDone
        {
            get
            {
                return _pickMoreDone;
            }
            // Only a true value notifies listeners. Setting false updates the field silently, so a
            // binding keeps the last notified value until the next true.
            set
            {
                _pickMoreDone = value;
                if (value)
                    OnPropertyChanged("PickMoreDone");
            }
        }

        public ObservableCollection<SelectableItemWrapper<CustomerNotificationCriteria.StoreFields>> Criterias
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

        public ObservableCollection<string> PicklistValue
        {
            get
            {
                return picklistValue;
            }
            set
            {
                picklistValue = value;
                OnPropertyChanged("PicklistValue");
            }
        }

        public ObservableCollection<SearchFieldPicklist> SearchPickListVal
        {
            get
            {
                return _searchPickerListval;
            }
            set
            {
                _searchPickerListval = value;
                OnPropertyChanged("SearchPickListVal");
            }
        }

        public ObservableCollection<SearchFieldPicklist> SearchPickListAutoCompleteVal
        {
            get
            {
                return _searchPickerListAutoCompleteval;
            }
            set
            {
                _searchPickerListAutoCompleteval = value;
                OnPropertyChanged("SearchPickListAutoCompleteVal");
            }
        }

        /// <summary>
        /// No change notification is raised for this property; UpdateNotificationCommand reads it
        /// at call time.
        /// </summary>
        public string remark { get; set; }

        public bool IsEnable
        {
            get
            {
                return isEnable;
            }
            set
            {
                isEnable = value;
                OnPropertyChanged("IsEnable");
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

        bool _loadMore;

        public bool LoadMore
        {
            get
            {
                return _loadMore;
            }
            set
            {
                _loadMore = value;
                OnPropertyChanged("LoadMore");
            }
        }

        bool _noDataAvailable;

        public bool NoDataAvailable
        {
            get
            {
                return _noDataAvailable;
            }
            set
            {
                _noDataAvailable = value;
                OnPropertyChanged("NoDataAvailable");
            }
        }

        public ObservableCollection<CustomerNotificationCriteria.StoreFields> StoreFields
        {
            get
            {
                return storeFields;
            }
            set
            {
                storeFields = value;
                OnPropertyChanged("StoreFields");
            }

        }

        ObservableCollection<CustomerNotificationCriteria.StoreFields> _originallist;
        public ObservableCollection<CustomerNotificationCriteria.StoreFields> OriginalList
        {
            get
            {
                return _originallist;
            }
            set
            {
                _originallist = value;
                OnPropertyChanged("OriginalList");
            }

        }

        /// <summary>
        /// Backed by _searchPickerListAutoComplete, declared below. That field is separate from
        /// _searchPickerListAutoCompleteval behind SearchPickListAutoCompleteVal; the two names
        /// differ only by the trailing val.
        /// </summary>
        public ObservableCollection<SearchFieldPicklist> SearchPickListAutoComplete
        {
            get
            {
                return _searchPickerListAutoComplete;
            }
            set
            {
                _searchPickerListAutoComplete = value;
                OnPropertyChanged("SearchPickListAutoComplete");
            }
        }


        ObservableCollection<SearchFieldPicklist> _searchPickerListAutoComplete;

        ObservableCollection<SearchFieldPicklist> _pickListAutoComplete;

        public ObservableCollection<SearchFieldPicklist> AutoCompletePickList
        {
            get
            {
                return _pickListAutoComplete;
            }
            set
            {
                _pickListAutoComplete = value;
                OnPropertyChanged("AutoCompletePickList");
            }
        }

        /// <summary>
        /// Calls the service with a fixed true argument; nothing on this view model changes that
        /// flag.
        /// </summary>
        public Action GetNotificationFieldCommand => () =>
        {
            _service.GetNewCustomerNotification(true);
        };

        /// <summary>
        /// The criteria id arrives as object, as a bound command parameter would, and is converted
        /// with Convert.ToString before the call. The data area comes from the shared MySettings
        /// rather than from this view model.
        /// </summary>
        public Action<object> GetPickListValueCommand => (criteriaId) =>
        {
            _service.GetStoresListByCriteriaID(Convert.ToString(criteriaId), Helpers.MySettings.DataAreaInfo);
        };

        /// <summary>
        /// Sends remark, LatAndLong, PictureString, CheckGeoCodesStatus and
        /// listOfupdateNotification as they are when invoked, so all of them must be set first.
        /// PictureString defaults to an empty string and the others to null.
        /// </summary>
        public Action<object> UpdateNotificationCommand => (tdLinx) =>
        {
            _service.PostUpdateNotification(Convert.ToString(tdLinx), remark, LatAndLong, PictureString, CheckGeoCodesStatus, listOfupdateNotification);
        };

        /// <summary>
        /// Uses the current Searchstr together with Start and Limit, so a changed search text
        /// applies to the next page request.
        /// </summary>
        public Action<object> MoreItemsCommand => (criteriaId) =>
        {
            _service.GetMorePickList(Convert.ToString(criteriaId), Searchstr, Start, Limit, Helpers.MySettings.DataAreaInfo);
        };

        /// <summary>
        /// LatAndLong, Searchstr and CheckGeoCodesStatus are plain auto-properties without change
        /// notification; in this class they feed UpdateNotificationCommand and MoreItemsCommand.
        /// </summary>
        public string LatAndLong { get; set; }

        public string Searchstr { get; set; }

        public string CheckGeoCodesStatus { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Virtual so a subclass can extend notification. The setters pass names as string
        /// literals, so renaming a property means updating its literal too.
        /// </summary>
        public virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
