/*
 * Holds the notification list of one store for binding and owns the service that fills it. The
 * constructor gets the service from ServiceFactory with this instance and also sets the service's
 * Model to it. GetStoreNotificationHistoryCommand runs the service's request. Both collections
 * start empty, so the service can add to them directly.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using BelteNex.Services.Models;

namespace BelteNex.Services.ViewModels
{
    /// <summary>
    /// The customer notifications of one store, newest first. The service adds to
    /// NotificationListByStore, so it starts empty rather than null.
    /// </summary>
    public class StoreNotificationHistoryVM : INotifyPropertyChanged
    {
        private string _tdLinx;
        private bool _status;
        private ObservableCollection<NotificationHistoryByUserModel> _notificationListByStore = new ObservableCollection<NotificationHistoryByUserModel>();
        private ObservableCollection<NotificationImage> _images = new ObservableCollection<NotificationImage>();

        private readonly IStoreNotificationHistory _service;

        public StoreNotificationHistoryVM(string tdLinx)
        {
            _tdLinx = tdLinx;
            // This instance is passed to the factory and then assigned to Model as well, so the
            // service is linked to it either way before any command runs.
            _service = ServiceFactory.CreateStoreNotificationHistoryByUserService(this);
            _service.Model = this;
        }

        /// <summary>
        /// The argument is not used; the list is asked for TDLinx.
        /// </summary>
        public Action<object> GetStoreNotificationHistoryCommand => (id) =>
        {
            _service.GetStoreNotificationHistory();
        };

        public string TDLinx
        {
            get
            {
                return _tdLinx;
            }
            set
            {
                _tdLinx = value;
                OnPropertyChanged("TDLinx");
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

        /// <summary>
        /// Adding items raises the collection's own change event; replacing the collection through
        /// this setter raises PropertyChanged instead, so a view rebinds to the new one.
        /// </summary>
        public ObservableCollection<NotificationHistoryByUserModel> NotificationListByStore
        {
            get
            {
                return _notificationListByStore;
            }
            set
            {
                _notificationListByStore = value;
                OnPropertyChanged("NotificationListByStore");
            }
        }

        /// <summary>
        /// Starts empty like the list above; nothing in this class adds to it.
        /// </summary>
        public ObservableCollection<NotificationImage> Images
        {
            get
            {
                return _images;
            }
            set
            {
                _images = value;
                OnPropertyChanged("Images");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }
}
