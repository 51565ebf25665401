/*
 * Holds the check-in history of one store, identified by its TDLinx value, for binding. The
 * constructor keeps that value and asks ServiceFactory for an ICheckInHistoryStore built from this
 * view model. GetCheckInStoreHistoryCommand starts the load with no arguments. IsBusy starts as
 * true and Status as false, and each setter raises PropertyChanged with the property's name.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using BelteNex.Services.Models;

namespace BelteNex.Services.ViewModels
{
    public class CheckInHistoryStoreViewModel : INotifyPropertyChanged
    {
        private string _tdLinx;
        public CheckInHistoryStoreViewModel(string tdlinx)
        {
            // The field is set directly rather than through TDLinx, so no PropertyChanged is
            // raised during construction.
            _tdLinx = tdlinx;
            service = ServiceFactory.CreateHistoryCheckInService(this);
        }

        private readonly ICheckInHistoryStore service;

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
        /// Setting TDLinx after construction raises PropertyChanged but does not itself start a new
        /// history load.
        /// </summary>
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

        private bool _isBusy = true;

        private ObservableCollection<CheckInHistoryUserModel> _checkInHistory;

        private bool _status = false;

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

        public ObservableCollection<CheckInHistoryUserModel> CheckInList
        {
            get
            {
                return _checkInHistory;
            }
            set
            {
                _checkInHistory = value;
                OnPropertyChanged("CheckInList");
            }
        }

        /// <summary>
        /// The object argument is not passed on, because the service call takes no parameters.
        /// </summary>
        public Action<object> GetCheckInStoreHistoryCommand => (id) =>
        {
            service.GetCheckInStoreHistory();
        };

        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
