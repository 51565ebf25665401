/*
 * Holds the state of editing one customer notification and forwards three commands to an
 * edit-notification service: loading a notification's field values, loading the fields a
 * notification may have, and posting changes. The commands pass TDLlinx, Fields and their own
 * arguments straight through and keep no result themselves. The collections and flags the outcomes
 * land in are bindable, each raising PropertyChanged on every set. The service is either injected
 * or made by the factory and then pointed at this view model.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using BelteNex.Services.Models;
using BelteNex.Services.Models.CustomerNotificationCriteria;

namespace BelteNex.Services.ViewModels
{
    /// <summary>
    /// Editing one customer notification: its fields and values, the fields that may be added, and
    /// the outcome flags of each request (Status, FinalStatus, ValuesStatus, PostApiStatus).
    /// </summary>
    public class EditNotificationViewModel : INotifyPropertyChanged
    {
        private string _tdLlinx;
        private string _fields;
        private string _notifId;
        private bool _status;
        private bool _finalStatus;
        private bool _valuesStatus;
        private bool _postApiStatus;
        private bool _isMoreButtonClicked;
        /// <summary>
        /// Most collections start empty; _storeFields stays null until assigned, so readers of
        /// StoreFields must allow for null.
        /// </summary>
        private ObservableCollection<StoreFields> _notificationFields = new ObservableCollection<StoreFields>();
        private ObservableCollection<NotificationHistoryByUserModel> _notificationField = new ObservableCollection<NotificationHistoryByUserModel>();
        private ObservableCollection<StoreFields> _storeFields;
        private ObservableCollection<StoreFields> _editNotificationCriterias = new ObservableCollection<StoreFields>();
        private ObservableCollection<StoreFields> _selectedEditNotificationCriterias = new ObservableCollection<StoreFields>();
        private ObservableCollection<DetailsCategory> _originaFieldValue = new ObservableCollection<DetailsCategory>();

        private readonly IEditNotificationService _service;

        public EditNotificationViewModel(IEditNotificationService service = null)
        {
            // An injected service is not given this view model here; only a service made by the
            // factory gets its Model set to this instance.
            _service = service;

            if (_service == null)
            {
                _service = ServiceFactory.CreateEditNotificationService();
                _service.Model = this;
            }
        }

        /// <summary>
        /// Loads the fields and values of the notification with this id; the reply fills
        /// NotificationField and NotificationFields, then Status.
        /// </summary>
        public Action<object> GetNotificationFieldValuesCommand => (id) =>
        {
            // A null id is sent as null rather than as text. The third argument is always false
            // from this command. TDLlinx and Fields are read when the command runs, not when the
            // delegate was obtained.
            _service.GetNotificationFieldValues(TDLlinx, Fields, false, id?.ToString());
        };

        /// <summary>
        /// Loads the fields a notification may have (true for a missing store), then FinalStatus.
        /// </summary>
        public Action<bool> GetEditNotificationFieldsCommand => (isNewRecord) =>
        {
            // isNewRecord passes through unchanged; this command reads no state of the view model.
            _service.GetEditNotificationFields(isNewRecord);
        };

        /// <summary>
        /// Posts the changed fields of the notification (by NotifId for a missing store), then
        /// PostApiStatus.
        /// </summary>
        public Action<string, List<BelteNex.Services.Models.Fields>, string, string, string> UpdateNotificationCommand => (remark, listofUpdateData, geocode, checkgeocode, picture) =>
        {
            // TDLlinx is the only view-model state sent. The remark, the field list, both geocode
            // strings and the picture go through as given, nulls included.
            _service.PostUpdateNotification(TDLlinx, remark, listofUpdateData, geocode, checkgeocode, picture);
        };

        /// <summary>
        /// Read by the field-values and update commands when they run, so set it before running
        /// either of them.
        /// </summary>
        public string TDLlinx
        {
            get
            {
                return _tdLlinx;
            }
            set
            {
                _tdLlinx = value;
                OnPropertyChanged("TDLlinx");
            }
        }

        /// <summary>
        /// Sent as the second argument of the field-values request; no other command reads it.
        /// </summary>
        public string Fields
        {
            get
            {
                return _fields;
            }
            set
            {
                _fields = value;
                OnPropertyChanged("Fields");
            }
        }

        /// <summary>
        /// None of the three commands passes NotifId to the service.
        /// </summary>
        public string NotifId
        {
            get
            {
                return _notifId;
            }
            set
            {
                _notifId = value;
                OnPropertyChanged("NotifId");
            }
        }

        /// <summary>
        /// Like the other flags, this one raises PropertyChanged on every set, even to the same
        /// value, so a view can react to a repeated outcome.
        /// </summary>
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

        public bool FinalStatus
        {
            get
            {
                return _finalStatus;
            }
            set
            {
                _finalStatus = value;
                OnPropertyChanged("FinalStatus");
            }
        }

        public bool ValuesStatus
        {
            get
            {
                return _valuesStatus;
            }
            set
            {
                _valuesStatus = value;
                OnPropertyChanged("ValuesStatus");
            }
        }

        public bool PostApiStatus
        {
            get
            {
                return _postApiStatus;
            }
            set
            {
                _postApiStatus = value;
                OnPropertyChanged("PostApiStatus");
            }
        }

        public bool IsMoreButtonClicked
        {
            get
            {
                return _isMoreButtonClicked;
            }
            set
            {
                _isMoreButtonClicked = value;
                OnPropertyChanged("IsMoreButtonClicked");
            }
        }

        /// <summary>
        /// Not to be confused with NotificationField below: this collection holds StoreFields,
        /// while that one holds NotificationHistoryByUserModel rows.
        /// </summary>
        public ObservableCollection<StoreFields> NotificationFields
        {
            get
            {
                return _notificationFields;
            }
            set
            {
                _notificationFields = value;
                OnPropertyChanged("NotificationFields");
            }
        }

        public ObservableCollection<NotificationHistoryByUserModel> NotificationField
        {
            get
            {
                return _notificationField;
            }
            set
            {
                _notificationField = value;
                OnPropertyChanged("NotificationField");
            }
        }

        public ObservableCollection<StoreFields> StoreFields
        {
            get
            {
                return _storeFields;
            }
            set
            {
                _storeFields = value;
                OnPropertyChanged("StoreFields");
            }
        }

        public ObservableCollection<StoreFields> EditNotificationCriterias
        {
            get
            {
                return _editNotificationCriterias;
            }
            set
            {
                _editNotificationCriterias = value;
                OnPropertyChanged("EditNotificationCriterias");
            }
        }

        public ObservableCollection<StoreFields> SelectedEditNotificationCriterias
        {
            get
            {
                return _selectedEditNotificationCriterias;
            }
            set
            {
                _selectedEditNotificationCriterias = value;
                OnPropertyChanged("SelectedEditNotificationCriterias");
            }
        }

        public ObservableCollection<DetailsCategory> OriginaFieldValue
        {
            get
            {
                return _originaFieldValue;
            }
            set
            {
                _originaFieldValue = value;
                OnPropertyChanged("OriginaFieldValue");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }
}
