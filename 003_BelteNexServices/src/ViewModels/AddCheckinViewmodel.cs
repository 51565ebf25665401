/*
 * Holds the state of a check-in being added and exposes it to bindings through
 * INotifyPropertyChanged. The constructor either takes an IAddCheckinService or builds one with
 * ServiceFactory. Only in the second case does it hand this view model to the service through the
 * service's Model property. PostAddchecking passes the current CheckinData to SaveAddChecking, so
 * CheckinData must be set before the action runs. Each other property stores its value and raises
 * PropertyChanged under its own name.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using BelteNex.Services;
using BelteNex.Services.Models;

namespace BelteNex.Services.ViewModels
{
    public class AddCheckinViewmodel : INotifyPropertyChanged
    {
        private readonly IAddCheckinService _service;

        /// <summary>
        /// A service passed in is used as given and its Model is not set here, so the caller has to
        /// link it to this view model if the service needs that.
        /// </summary>
        public AddCheckinViewmodel(IAddCheckinService service = null)
        {
            _service = service;

            if (_service == null)
            {
                _service = ServiceFactory.CreateCheckinService();
                _service.Model = this;
            }
        }

        /// <summary>
        /// Each read of this property builds a new delegate, and that delegate reads CheckinData
        /// when it is invoked, not when it is taken.
        /// </summary>
        public Action PostAddchecking => async () =>
        {
            _service.SaveAddChecking(CheckinData);
        };


        private string _commentText;

        private bool _status;

        private bool _failed;

        private CheckinModel _checkinData;

        public event PropertyChangedEventHandler PropertyChanged;

        private ObservableCollection<CheckinModel> checkIns;

        public ObservableCollection<CheckinModel> CheckInList
        {
            get
            {
                return checkIns;
            }
            set
            {
                checkIns = value;
                // Setters pass the property name as a string literal rather than relying on
                // CallerMemberName, so renaming a property means updating its literal too.
                OnPropertyChanged("CheckInList");
            }
        }

        public CheckinModel CheckinData
        {
            get
            {
                return _checkinData;
            }
            set
            {
                _checkinData = value;
                OnPropertyChanged("CheckinData");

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

        public string CommentText
        {
            get
            {
                return _commentText;
            }
            set
            {
                _commentText = value;
                OnPropertyChanged("CommentText");

            }
        }


        public bool Failed
        {
            get
            {
                return _failed;
            }
            set
            {
                _failed = value;
                OnPropertyChanged("Failed");

            }
        }

        public void OnPropertyChanged([CallerMemberName] string propName = null)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
    }
}
