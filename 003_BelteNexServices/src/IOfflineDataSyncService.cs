/*
 * Contract to start offline data synchronisation and to sign out.
 */
namespace BelteNex.Services
{
    public interface IOfflineDataSyncService
    {
        void InitSync();
        void SignOut();
    }
}
