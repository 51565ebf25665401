/*
 * Holds one store's own-field edit for data binding and for the offline files. The setters of
 * TDLinx, Items, OriginalItems and Status raise PropertyChanged under their own names.
 * FormattedAddress and StoreName raise nothing, so a bound view misses later changes to them.
 * FullName is built from those two on each read and is left out of the JSON.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using BelteNex.Services.ModelClasses;

namespace BelteNex.Services.ViewModels
{
    /// <summary>
    /// The own-field edit of one store. It is also kept in the offline files and read back for the
    /// sync, so the constructor's parameter names match the properties it fills.
    /// </summary>
    public class OwnFieldsViewModel : INotifyPropertyChanged
    {
        private string _tdLinx;
        private ObservableCollection<OwnFieldItem> _items;
        private ObservableCollection<OwnFieldItem> _originalItems;
        private bool _status;

        /// <summary>
        /// Newtonsoft fills these parameters from the JSON by matching names, ignoring case, so
        /// renaming one loses that value on read back; Items and OriginalItems are filled
        /// afterwards through their setters.
        /// </summary>
        public OwnFieldsViewModel(string tdLinx, string formattedAddress, string storeName)
        {
            _tdLinx = tdLinx;
            FormattedAddress = formattedAddress;
            StoreName = storeName;
            // Items starts empty rather than null, so entries can be added at once; OriginalItems
            // stays null until it is set.
            _items = new ObservableCollection<OwnFieldItem>();
        }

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

        public string FormattedAddress { get; set; }

        public string StoreName { get; set; }

        /// <summary>
        /// Only replacing the collection raises Items; adds and removes inside it are reported by
        /// the collection's own CollectionChanged.
        /// </summary>
        public ObservableCollection<OwnFieldItem> Items
        {
            get
            {
                return _items;
            }
            set
            {
                _items = value;
                OnPropertyChanged("Items");
            }
        }

        public ObservableCollection<OwnFieldItem> OriginalItems
        {
            get
            {
                return _originalItems;
            }
            set
            {
                _originalItems = value;
                OnPropertyChanged("OriginalItems");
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
        /// The store name (it ends with a line break) followed by its address.
        /// </summary>
        [JsonIgnore]
        public string FullName => StoreName + FormattedAddress;

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }
}
