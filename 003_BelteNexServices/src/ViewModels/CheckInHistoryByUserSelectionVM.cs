/*
 * Loads and holds one user's check-in history for binding. The constructor stores the user id,
 * then has ServiceFactory build an ICheckInHistoryUserSelection from this view model. It also sets
 * the service's Model to this view model, so the service holds a reference back to it.
 * GetCheckInHistorySelectionCommand starts the load. IsBusy starts as true and Status as false
 * until something sets them.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using BelteNex.Services;
using BelteNex.Services.Models;

namespace BelteNex.Services.ViewModels
{
    public class CheckInHistoryByUserSelectionVM : INotifyPropertyChanged
    {
        public CheckInHistoryByUserSelectionVM(string userId)
        {
            _userId = userId;
            // _userId is assigned before the factory call, so the id is already in place when the
            // service receives this instance.
            _service = ServiceFactory.CreateCheckInHistoryUserSelectionService(this);
            _service.Model = this;
        }

        private string _userId;

        private readonly ICheckInHistoryUserSelection _service;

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

        private bool _isBusy = true;

        private ObservableCollection<CheckInHistoryUserModel> _checkInHistoryByUser;

        private bool _status = false;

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

        public ObservableCollection<CheckInHistoryUserModel> CheckInListByUser
        {
            get
            {
                return _checkInHistoryByUser;
            }
            set
            {
                _checkInHistoryByUser = value;            
                OnPropertyChanged("CheckInListByUser");
            }
        }

   
        /// <summary>
        /// The action's object argument is not passed to the service, whose call takes no
        /// parameters.
        /// </summary>
        public Action<object> GetCheckInHistorySelectionCommand => (id) =>
        {
            _service.GetCheckInHistorySelection();
        };
   
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
