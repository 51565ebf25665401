/*
 * Holds the details of one store for a customer notification, loaded through an
 * INotificationDetailsService. The command sends the store id along with an own-data flag read
 * from the shared settings. Status and the two category collections notify on set, while the name
 * and picture strings are plain auto-properties.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using BelteNex.Services.Models;
using BelteNex.Services.Data;

namespace BelteNex.Services.ViewModels
{
    /// <summary>
    /// A store's details for a customer notification: its names and pictures and its fields by
    /// category.
    /// </summary>
    public class NotificationDetailsVM : INotifyPropertyChanged
    {
        private bool _status;
        /// <summary>
        /// Both category collections start empty rather than null.
        /// </summary>
        private ObservableCollection<DetailsCategory> _notificationstoreCategories = new ObservableCollection<DetailsCategory>();
        private ObservableCollection<DetailsCategory> _cloneNotificationstoreCategoriesList = new ObservableCollection<DetailsCategory>();

        private readonly INotificationDetailsService _service;

        public NotificationDetailsVM(INotificationDetailsService service = null)
        {
            _service = service;

            if (_service == null)
            {
                // The factory receives this object, and Model is set to it as well; an injected
                // service gets neither.
                _service = ServiceFactory.CreateNotificationDetailsService(this);
                _service.Model = this;
            }
        }

        /// <summary>
        /// Takes the store's TDLinx; own data is included when the user's settings have it.
        /// </summary>
        public Action<object> GetNotificationDetailsByTDLinxCommand => (tdLinx) =>
        {
            var settings = CentralDataManager.Instance.SettingsData.GetSettings();
            // tdLinx?.ToString() turns a null argument into a null id instead of throwing. Missing
            // settings count as no own data, so settings of null gives false.
            _service.GetCustomerNotificationDetails(tdLinx?.ToString(), settings != null && settings.hasOwnData);
        };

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

        public ObservableCollection<DetailsCategory> NotificationstoreCategories
        {
            get
            {
                return _notificationstoreCategories;
            }
            set
            {
                _notificationstoreCategories = value;
                OnPropertyChanged("NotificationstoreCategories");
            }
        }

        public ObservableCollection<DetailsCategory> CloneNotificationstoreCategoriesList
        {
            get
            {
                return _cloneNotificationstoreCategoriesList;
            }
            set
            {
                _cloneNotificationstoreCategoriesList = value;
                OnPropertyChanged("CloneNotificationstoreCategoriesList");
            }
        }

        /// <summary>
        /// These four strings raise no PropertyChanged, so a view bound to them is not told when
        /// they change.
        /// </summary>
        public string Name { get; set; }

        public string LegalName { get; set; }

        public string PicturesPath { get; set; }

        public string PhotoURL { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }
}
