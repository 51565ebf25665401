/*
 * Exposes a settable CheckInHistoryStoreViewModel and a parameterless call that fetches check-in
 * history.
 */
using BelteNex.Services.ViewModels;

namespace BelteNex.Services
{
    public interface ICheckInHistoryStore
    {
        CheckInHistoryStoreViewModel Model { get; set; }
        void GetCheckInStoreHistory();
    }
}
