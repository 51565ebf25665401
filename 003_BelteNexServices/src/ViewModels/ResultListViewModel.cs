/*
 * Holds the shops found by a result-list search, a second collection of searched shops, and the
 * flags and texts a view binds to. The command asks the factory for a fresh service for each
 * query, ties it back with Model = this and starts the request, so no service is kept between
 * searches. Bound properties raise PropertyChanged under fixed names, while IsSearchSelection,
 * IsSearch, IsShopsNearMe, IsEventBound and CanExecute are plain auto-properties.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using BelteNex.Services.ModelClasses;

namespace BelteNex.Services.ViewModels
{
    /// <summary>
    /// The shops of the last result-list search and its outcome. Success, Failed and StatusFlg are
    /// raised on every set, so a repeated result still redraws.
    /// </summary>
    public class ResultListViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Both shop collections start empty, so a view sees no rows rather than null before the
        /// first search.
        /// </summary>
        private ObservableCollection<ShopInfo> _shops = new ObservableCollection<ShopInfo>();
        private ObservableCollection<ShopInfo> _searchedShops = new ObservableCollection<ShopInfo>();
        private bool _success;
        private bool _failed;
        private bool _statusFlg;
        private string _exceptionStatus;
        private bool _autoResultData;
        private string _searchBarText;

        public ResultListViewModel()
        {
        }

        /// <summary>
        /// Asks for the result list of the query; the outcome arrives through Shops, Success and
        /// Failed.
        /// </summary>
        public Action<SearchQueryData> ResultListCommand => (query) =>
        {
            // The query goes both to the factory and to the request. Because each invocation makes
            // its own service, two searches started close together run on separate services that
            // both write into this object.
            var service = ServiceFactory.CreateResultListService(query);
            service.Model = this;
            service.GetResultListByQuery(query);
        };

        public ObservableCollection<ShopInfo> Shops
        {
            get
            {
                return _shops;
            }
            set
            {
                _shops = value;
                OnPropertyChanged("Shops");
            }
        }

        public ObservableCollection<ShopInfo> SearchedShops
        {
            get
            {
                return _searchedShops;
            }
            set
            {
                _searchedShops = value;
                OnPropertyChanged("SearchedShops");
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

        public bool StatusFlg
        {
            get
            {
                return _statusFlg;
            }
            set
            {
                _statusFlg = value;
                OnPropertyChanged("StatusFlg");
            }
        }

        public string ExceptionStatus
        {
            get
            {
                return _exceptionStatus;
            }
            set
            {
                _exceptionStatus = value;
                OnPropertyChanged("ExceptionStatus");
            }
        }

        /// <summary>
        /// Lower-case name, raised as "autoResultData", so a binding has to use that exact
        /// spelling.
        /// </summary>
        public bool autoResultData
        {
            get
            {
                return _autoResultData;
            }
            set
            {
                _autoResultData = value;
                OnPropertyChanged("autoResultData");
            }
        }

        public string SearchBarText
        {
            get
            {
                return _searchBarText;
            }
            set
            {
                _searchBarText = value;
                OnPropertyChanged("SearchBarText");
            }
        }

        /// <summary>
        /// These five flags raise no PropertyChanged; a view that reads them is not told when they
        /// change.
        /// </summary>
        public bool IsSearchSelection { get; set; }

        public bool IsSearch { get; set; }

        public bool IsShopsNearMe { get; set; }

        public bool IsEventBound { get; set; }

        public bool CanExecute { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Callers pass explicit names, so [CallerMemberName] is not relied on, and a renamed
        /// property needs its string changed as well.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }
}
