/*
 * Loads app data and takes an optional completion callback that defaults to null.
 */
using System;

namespace BelteNex.Services
{
    public interface IMasterDataService
    {
        void LoadAppData(Action onLoaded = null);
    }
}
