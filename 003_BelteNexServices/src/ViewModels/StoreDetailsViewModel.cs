/*
 * Holds the details of one store for binding. Only TDLinx, Status and IsBusy raise PropertyChanged
 * when set; the rest are plain auto-properties that carry data without notifying.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using BelteNex.Services.Models;

namespace BelteNex.Services.ViewModels
{
    /// <summary>
    /// Details of one store as ShopDetailsService fills them. Also kept in the offline files, so it
    /// is plain data read back through its constructor.
    /// </summary>
    public class StoreDetailsViewModel : INotifyPropertyChanged
    {
        private string _tdLinx;
        private bool _status;
        /// <summary>
        /// Starts true, so a view bound to IsBusy shows the store as loading until something sets
        /// it to false.
        /// </summary>
        private bool _isBusy = true;

        /// <summary>
        /// Only the store id is set here; the text properties and the lists stay null until
        /// assigned.
        /// </summary>
        public StoreDetailsViewModel(string tdLinx)
        {
            _tdLinx = tdLinx;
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

        /// <summary>
        /// Setting these raises no PropertyChanged, so a bound view is told nothing when they
        /// change.
        /// </summary>
        public string Name { get; set; }

        public string LegalName { get; set; }

        public string FormattedAddress { get; set; }

        public string PicturesPath { get; set; }

        public string PhotoURL { get; set; }

        public bool HasCheckIns { get; set; }

        public bool HasNotifications { get; set; }

        public List<DetailsStoreCategory> StoreCategoriesLatest { get; set; }

        public List<OthersPictureStoreDetails> ImagesLatest { get; set; }

        public ObservableCollection<DetailsModelNew> StoreDetailsLatest { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }
}
