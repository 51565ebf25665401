/*
 * Pairs a settable NotificationHistoryByUserVM with a parameterless notification history fetch.
 */
using BelteNex.Services.ViewModels;

namespace BelteNex.Services
{
    public interface INotificationHistoryByUserService
    {
        NotificationHistoryByUserVM Model { get; set; }
        void GetNotificationHistory();
    }
}
