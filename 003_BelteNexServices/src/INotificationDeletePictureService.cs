/*
 * Contract for deleting a notification image identified by id, CNID and TDLinx, alongside a
 * DeletePictureViewModel.
 */
using BelteNex.Services.ViewModels;

namespace BelteNex.Services
{
    public interface INotificationDeletePictureService
    {
        DeletePictureViewModel Model { get; set; }

        void GetDeleteNotificationImage(string id, string CNID, string tDLinx);
    }
}
