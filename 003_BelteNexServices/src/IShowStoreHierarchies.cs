/*
 * Loads hierarchies for one store's TDLinx, alongside a settable ShowStoreHierarchiesViewModel.
 */
using BelteNex.Services.ViewModels;

namespace BelteNex.Services
{
    public interface IShowStoreHierarchies
    { 
        ShowStoreHierarchiesViewModel Model { get; set; }
        void GetShowStoreHierarchies(string TdLinx);
    }
}
