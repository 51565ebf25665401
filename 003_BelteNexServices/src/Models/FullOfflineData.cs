using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading;
using BelteNex.Services.ModelClasses;
using BelteNex.Services.ViewModels;

namespace BelteNex.Services.Models
{
    /// <summary>
    /// One named offline snapshot, with its search results, store details, settings, check-ins and
    /// own fields.
    /// </summary>
    public class FullOfflineData
    {
        public string OfflineSavedName { get; set; }
        public DateTime SavedDateTime { get; set; }
        public string TimeZone { get; set; }
        private CultureInfo datelabel;
        /// <summary>
        /// Reading this property switches the calling thread's culture and UI culture to en-US and
        /// returns a new en-US culture; the value set is kept apart and never returned.
        /// </summary>
        public CultureInfo Culture
        {
            get
            {
                CultureInfo culture = new CultureInfo("en-US");

                Thread.CurrentThread.CurrentCulture = culture;

                Thread.CurrentThread.CurrentUICulture = culture;

                return culture;
            }
            set
            {
                datelabel = value;
            }
        }
        /// <summary>
        /// Replace turns the comma into " at ", e.g. "05 Mar 2024,02:30 PM UTC" becomes "05 Mar
        /// 2024 at 02:30 PM UTC".
        /// </summary>
        public string FullDateTimeWithZone => string.Format("{0:dd MMM yyyy,hh:mm tt} {1}", SavedDateTime, TimeZone).Replace(",", " at ");
        public ObservableCollection<ShopInfo> OfflineResultList { get; set; }
        public ObservableCollection<StoreDetailsViewModel> OfflineStoreDetailsList { get; set; }
        public SettingsResponse SettingsDetails { get; set; }
        public ObservableCollection<CheckinModel> Offlinecheckin { get; set; }
        public ObservableCollection<OwnFieldsViewModel> OfflineOwnField { get; set; }
    }
}
