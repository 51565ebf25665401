/*
 * Holds the user's saved queries and drives both loading the list and opening one query through a
 * saved-query service. Each of the two commands is an ordinary method that asks the factory for a
 * new service, ties it to this object through Model and starts one request, so no service is
 * shared between calls. IsMobile has to be set before SavedQueryCriteriaCommand, because its
 * current value is sent with the query id. Every property here notifies on each set.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using BelteNex.Services.Models;

namespace BelteNex.Services.ViewModels
{
    /// <summary>
    /// The user's saved queries and the opening of one. Success and Failed report the criteria of
    /// a query; Status reports a deletion.
    /// </summary>
    public class SavedQueriesViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts null, so bindings see null until a list is set.
        /// </summary>
        private ObservableCollection<SavedQueries.SavedItems> _savedQueriesList;
        private bool _isBusy;
        private bool _success;
        private bool _failed;
        private bool _status;
        private bool _isMobile;
        private string _queryID;

        public SavedQueriesViewModel()
        {
        }

        /// <summary>
        /// Loads the list; IsBusy is true until the reply arrives.
        /// </summary>
        public void SavedQueriesListCommand()
        {
            // Raised before the request starts. This class never sets it back to false, so
            // clearing it is left to whatever handles the reply.
            IsBusy = true;
            // Both commands pass null as the second factory argument.
            var service = ServiceFactory.CreateSavedQueryService(this, null);
            service.Model = this;
            service.GetSavedQueriesList();
        }

        /// <summary>
        /// Loads the criteria of the query with this id, for the mobile or the desktop form as
        /// IsMobile says.
        /// </summary>
        public void SavedQueryCriteriaCommand(string queryID)
        {
            // queryID is passed straight through and is not stored in QueryID.
            var service = ServiceFactory.CreateSavedQueryService(this, null);
            service.Model = this;
            service.GetSavedQueryCriterias(queryID, IsMobile);
        }

        public ObservableCollection<SavedQueries.SavedItems> SavedQueriesList
        {
            get
            {
                return _savedQueriesList;
            }
            set
            {
                _savedQueriesList = value;
                OnPropertyChanged("SavedQueriesList");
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

        public bool Success
        {
            get
            {
                return _success;
            }
            set
            {
                _success = value;
                OnPropertyChanged("Success");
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
        /// Read when SavedQueryCriteriaCommand runs; false until set.
        /// </summary>
        public bool IsMobile
        {
            get
            {
                return _isMobile;
            }
            set
            {
                _isMobile = value;
                OnPropertyChanged("IsMobile");
            }
        }

        public string QueryID
        {
            get
            {
                return _queryID;
            }
            set
            {
                _queryID = value;
                OnPropertyChanged("QueryID");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every setter passes its name as a string, so [CallerMemberName] is not relied on, and
        /// renaming a property means changing its string too.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }
}
