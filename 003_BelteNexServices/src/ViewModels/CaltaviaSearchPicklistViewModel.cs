/*
 * Runs one full-text picklist search whose project, search string and limit are fixed when the
 * view model is built. The command marks IsBusy and forwards those three values to a search
 * service that the factory creates for this view model. The results list, the selected code and
 * the two flags are bindable properties, and each raises PropertyChanged on every set, even with
 * an unchanged value.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using BelteNex.Services.Models;

namespace BelteNex.Services.ViewModels
{
    /// <summary>
    /// Store-code search by full text. IsBusy is already false when Status is raised.
    /// </summary>
    public class CaltaviaSearchPicklistViewModel : INotifyPropertyChanged
    {
        private bool _status;
        private bool _isBusy;
        private ObservableCollection<CaltaviaSearchPicklist> _caltaviaSearchPicklist;
        private string _tdLinxVal;

        private readonly ICaltaviaSearchService _service;
        /// <summary>
        /// These are readonly and set only in the constructor, so running the command again repeats
        /// the same query; a different search needs a new view model.
        /// </summary>
        private readonly string _project, _searchString, _limit;

        public CaltaviaSearchPicklistViewModel(string project, string searchString, string limit)
        {
            _project = project;
            _searchString = searchString;
            _limit = limit;
            _service = ServiceFactory.CreateCaltaviaSearchPicklistService(this);
        }

        public Action GetCaltaviaSearchPicklistCommand => () =>
        {
            // IsBusy is set before the request is sent, and the command does not check it first,
            // so running the command twice sends two requests.
            IsBusy = true;
            _service.GetCaltaviaSearchPicklist(_project, _searchString, _limit);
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

        public ObservableCollection<CaltaviaSearchPicklist> CaltaviaSearchPicklist
        {
            get
            {
                return _caltaviaSearchPicklist;
            }
            set
            {
                _caltaviaSearchPicklist = value;
                OnPropertyChanged("CaltaviaSearchPicklist");
            }
        }

        public string TdLinxVal
        {
            get
            {
                return _tdLinxVal;
            }
            set
            {
                _tdLinxVal = value;
                OnPropertyChanged("TdLinxVal");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }
}
