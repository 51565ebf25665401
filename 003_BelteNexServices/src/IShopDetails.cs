/*
 * Store details contract with a parameterless details load and two awaitable calls that return
 * DetailsModelNew lists for offline use, one of which takes an array of TDLinx values.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BelteNex.Services.Models;
using BelteNex.Services.ViewModels;

namespace BelteNex.Services
{
    public interface IShopDetails
    {
        StoreDetailsViewModel Model { get; set; }
        void NewDetailsByTDlinx();
        Task<List<DetailsModelNew>> GetStoresDetailsForOffline(string[] allTDLinx);
        Task<List<DetailsModelNew>> GetStoresDetailsForOfflineResult();
    }
}
