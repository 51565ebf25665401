/*
 * Contract for saving a check-in model, with a settable AddCheckinViewmodel shared between caller
 * and implementation.
 */
using BelteNex.Services.Models;
using BelteNex.Services.ViewModels;

namespace BelteNex.Services
{
    public interface IAddCheckinService
    {
        AddCheckinViewmodel Model { get; set; }
        void SaveAddChecking(CheckinModel checkinModel);
    }

}
