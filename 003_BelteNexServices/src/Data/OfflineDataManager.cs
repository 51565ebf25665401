/*
 * Keeps the last saved user name and the current FullOfflineData in memory; nothing here loads or
 * persists them.
 */
using BelteNex.Services.Models;

namespace BelteNex.Services.Data
{
    public class OfflineDataManager
    {
        private string _userName;
        public FullOfflineData CurrentOfflineData { get; set; }

        public void SaveUserName(string username)
        {
            _userName = username;
        }

        public string GetUserName()
        {
            return _userName;
        }
    }
}
