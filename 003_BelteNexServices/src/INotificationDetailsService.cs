/*
 * Loads customer notification details for a TDLinx with an OwnDataValue flag, alongside a
 * NotificationDetailsVM.
 */
using BelteNex.Services.ViewModels;

namespace BelteNex.Services
{
    public interface INotificationDetailsService
    {
        NotificationDetailsVM Model { get; set; }
        void GetCustomerNotificationDetails(string TDLinx, bool OwnDataValue);
    }
}
