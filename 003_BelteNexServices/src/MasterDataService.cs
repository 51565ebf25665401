/*
 * Starts app data loading: LoadAppData keeps the optional callback and passes it to a new settings
 * service's LoadSettings. Once that call returns, it records "MasterDataService" as the page name
 * in the shared shops data.
 */
using BelteNex.Services.Data;
using BelteNex.Services.Models;
using BelteNex.Services.ModelClasses;
using System;
using static BelteNex.Services.Data.CentralDataManager;

namespace BelteNex.Services
{
    public class MasterDataService : IMasterDataService
    {
        private Action onLoaded;

        public void LoadAppData(Action onLoaded = null)
        {
            this.onLoaded = onLoaded;

            InitSettingsFetch();
        }

        async void InitSettingsFetch()
        {
            ServiceFactory.CreateSettingsService()
                .LoadSettings(onLoaded);
            CentralDataManager.Instance.ShopsData.savePageName("MasterDataService");
        }
    }
}
