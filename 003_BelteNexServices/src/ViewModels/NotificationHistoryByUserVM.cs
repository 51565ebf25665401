/*
 * Holds one user's notification history rows and their images, loaded through an
 * INotificationHistoryByUserService that is made for this object and tied back to it as Model. The
 * user id comes in through the constructor and can be changed later through UserId. IsBusy starts
 * true, so a view shows loading before the first request. The three label strings are plain
 * auto-properties and do not notify.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using BelteNex.Services.Models;

namespace BelteNex.Services.ViewModels
{
    /// <summary>
    /// The customer notifications a user sent, newest first. The address, type and city labels are
    /// copied into each row by the service.
    /// </summary>
    public class NotificationHistoryByUserVM : INotifyPropertyChanged
    {
        private string _userId;
        private bool _status;
        /// <summary>
        /// Starts true, so the model counts as busy from the moment it exists, before the command
        /// has run.
        /// </summary>
        private bool _isBusy = true;
        /// <summary>
        /// Both collections start empty, so a view bound before the reply sees no rows rather than
        /// null.
        /// </summary>
        private ObservableCollection<NotificationHistoryByUserModel> _notificationListByUser = new ObservableCollection<NotificationHistoryByUserModel>();
        private ObservableCollection<NotificationImage> _images = new ObservableCollection<NotificationImage>();

        private readonly INotificationHistoryByUserService _service;

        public NotificationHistoryByUserVM(string userId)
        {
            // Set through the field, so construction raises no PropertyChanged for UserId.
            _userId = userId;
            // No service can be injected here: the factory is always called with this object, and
            // the result's Model is set to it.
            _service = ServiceFactory.CreateNotificationHistoryByUserService(this);
            _service.Model = this;
        }

        /// <summary>
        /// The argument is not used; the list is asked for UserId.
        /// </summary>
        public Action<object> GetNotificationHistoryCommand => (id) =>
        {
            _service.GetNotificationHistory();
        };

        public string UserId
        {
            get
            {
                return _userId;
            }
            set
            {
                _userId = value;
                OnPropertyChanged("UserId");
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

        public ObservableCollection<NotificationHistoryByUserModel> NotificationListByUser
        {
            get
            {
                return _notificationListByUser;
            }
            set
            {
                _notificationListByUser = value;
                OnPropertyChanged("NotificationListByUser");
            }
        }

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

        /// <summary>
        /// These label strings raise no PropertyChanged, so they are read as they stand whenever a
        /// view asks.
        /// </summary>
        public string AddressLabel { get; set; }

        public string TypeLabel { get; set; }

        public string CityLabel { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }
}
