/*
 * Pairs a settable StoreNotificationHistoryVM with a parameterless notification history fetch.
 */
using BelteNex.Services.ViewModels;

namespace BelteNex.Services
{
    public interface IStoreNotificationHistory
    {
        StoreNotificationHistoryVM Model { get; set; }
        void GetStoreNotificationHistory();
    }
}
