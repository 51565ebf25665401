/*
 * Signs in again when the app comes online and then reloads the app's master data, and can sign
 * the session out. Both operations use one static AuthViewModel that all instances share.
 */
using BelteNex.Services.ViewModels;
using BelteNex.ViewModels;

namespace BelteNex.Services
{
    public class OfflineDataSyncService : IOfflineDataSyncService
    {
        #region Private Data
        static AuthViewModel authModel = new AuthViewModel(null);
        #endregion

        #region Data Collector Impl

        public OfflineDataSyncService()
        {
            
        }

        public async void InitSync()
        {
            // LoadData is passed as the callback, so the data load follows the online sign-in.
            ServiceFactory.CreateAuthService(authModel).SignInOnOnline(LoadData);
        }

        public static void LoadData()
        {
            ServiceFactory.CreateMasterDataService().LoadAppData(null);
            
        }

        public async void SignOut()
        {
            ServiceFactory.CreateAuthService(authModel).SignOutSession();
        }

        #endregion

    }
}
