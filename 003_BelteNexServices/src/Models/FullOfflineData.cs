/*
 * Bundles one saved offline snapshot: its name, save time, time zone text and culture, along with
 * the shop results, store details, settings, check-ins and own-field edits. FullDateTimeWithZone
 * builds its display text from SavedDateTime and TimeZone only.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading;
using BelteNex.Services.ModelClasses;
using BelteNex.Services.ViewModels;

namespace BelteNex.Services.Models
{
    public class FullOfflineData
    {
        public string OfflineSavedName { get; set; }
        public DateTime SavedDateTime { get; set; }
        public string TimeZone { get; set; }
        private CultureInfo culture;
        /// <summary>
        /// The culture set, returned as it is; reading it leaves the thread's cultures alone.
        /// </summary>
        public CultureInfo Culture
        {
            get
            {
                return culture;
            }
            set
            {
                culture = value;
            }
        }
        /// <summary>
        /// string.Format without a provider uses the thread's current culture, not Culture, for the
        /// month name and the AM/PM marker. Afterwards every comma in the text, including any
        /// inside TimeZone, becomes " at ", so the date and the 12-hour time are joined by " at "
        /// before the zone.
        /// </summary>
        public string FullDateTimeWithZone => string.Format("{0:dd MMM yyyy,hh:mm tt} {1}", SavedDateTime, TimeZone).Replace(",", " at ");
        public ObservableCollection<ShopInfo> OfflineResultList { get; set; }
        public ObservableCollection<StoreDetailsViewModel> OfflineStoreDetailsList { get; set; }
        public SettingsResponse SettingsDetails { get; set; }
        public ObservableCollection<CheckinModel> Offlinecheckin { get; set; }
        public ObservableCollection<OwnFieldsViewModel> OfflineOwnField { get; set; }
    }
}
