/*
 * Models one shop for data binding, mostly as plain string properties. Only base64String raises
 * PropertyChanged when set, so it is the one value that updates bound views on change. isOnline is
 * derived as the inverse of isOffline.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BelteNex.Services.ModelClasses
{
    public class ShopInfo : INotifyPropertyChanged
    {
        public string TDLInx { get; set; }

        public string storeName { get; set; }

        public string postcode { get; set; }

        public string city { get; set; }

        public string storeLatitude { get; set; }

        public string storeLongitude { get; set; }

        public string distance { get; set; }

        public string salesArea { get; set; }

        public string iconType { get; set; }

        public string PhotoURL { get; set; }

        public string street { get; set; }

        public string type { get; set; }

        /// <summary>
        /// Setting isOffline raises no change event, so bindings to it or to isOnline do not
        /// refresh on their own.
        /// </summary>
        public bool isOffline { get; set; }

        public bool isOnline
        {
            get
            {
                return !isOffline;
            }
        }

        /// <summary>
        /// Starts as an empty string rather than null, so readers get "" until an image is
        /// assigned.
        /// </summary>
        private string _base64String = String.Empty;

        public string base64String
        {
            get { return _base64String; }
            set
            {
                _base64String = value;
                OnPropertyChanged("base64String");
            }
        }


        public string PhotoImage { get; set; }


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// When no name is passed, CallerMemberName fills in the calling member's name. The
        /// null-conditional skips the call when no handler is subscribed.
        /// </summary>
        public virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
