using System.Collections.ObjectModel;

namespace BelteNex.Services.Models.CustomerNotificationCriteria
{
    /// <summary>
    /// The reply of the customer-notification fields request: every field, flat.
    /// </summary>
    public class MissingStoreField
    {
        public ObservableCollection<StoreFields> Items { get; set; }
    }
}
