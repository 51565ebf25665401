/*
 * Holds a single flag, OwnDataSyncStatus, which raises PropertyChanged on each set even when the
 * value is unchanged, so a repeated outcome still reaches listeners.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BelteNex.Services.ViewModels
{
    /// <summary>
    /// Result of the offline sync: OwnDataSyncStatus tells whether the own-field edits were sent.
    /// </summary>
    public class OfflineViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts false until a sync outcome is set.
        /// </summary>
        private bool _ownDataSyncStatus;

        public OfflineViewModel()
        {
        }

        public bool OwnDataSyncStatus
        {
            get
            {
                return _ownDataSyncStatus;
            }
            set
            {
                _ownDataSyncStatus = value;
                OnPropertyChanged("OwnDataSyncStatus");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }
}
