/*
 * Posts own data as an untyped object and exposes settable OwnFieldsViewModel and OfflineViewModel
 * properties.
 */
using BelteNex.Services.ViewModels;

namespace BelteNex.Services
{
    public interface IEditOwnService
    {
        OwnFieldsViewModel Model { get; set; }
        OfflineViewModel offVModel { get; set; }
        void PostOwnDataByTDLinx(object obj);
    }
}
