/*
 * Pairs a settable CheckInHistoryByUserSelectionVM with a parameterless check-in history fetch
 * that returns nothing.
 */
using BelteNex.Services.ViewModels;

namespace BelteNex.Services
{
    public interface ICheckInHistoryUserSelection
    {
        CheckInHistoryByUserSelectionVM Model { get; set; }
        void GetCheckInHistorySelection();
    }
}
