/*
 * Keeps one shared instance, created on the first read of Instance, that owns a settings, an
 * offline and a shops data manager. The constructor builds all three at once, and each property
 * getter rebuilds its manager if the field is null. ClearCentralData drops the managers and the
 * instance, so the next read of Instance starts over with new managers.
 */
namespace BelteNex.Services.Data
{
    public class CentralDataManager
    {
        /// <summary>
        /// Null until Instance is first read, and null again after ClearCentralData.
        /// </summary>
        static CentralDataManager _instance;
        SettingsDataManager _settingsData;
        OfflineDataManager _offlineData;
        ShopsDataManager _shopsData;

        /// <summary>
        /// Private, so callers obtain the object only through Instance.
        /// </summary>
        private CentralDataManager()
        {
            _settingsData = new SettingsDataManager();
            _offlineData = new OfflineDataManager();
            _shopsData = new ShopsDataManager();
        }

        public static CentralDataManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new CentralDataManager();
                }
                return _instance;
            }
        }

        public SettingsDataManager SettingsData
        {
            get
            {
                // The fields are null only after ClearCentralData, when a caller still holds the
                // old instance; this gives that caller a new manager instead of null.
                if (_settingsData == null) {
                    _settingsData = new SettingsDataManager();
                }
                return _settingsData;
            }
        }

        public OfflineDataManager OfflineData
        {
            get
            {
                if (_offlineData == null) {
                    _offlineData = new OfflineDataManager();
                }
                return _offlineData;
            }
        }

        public ShopsDataManager ShopsData
        {
            get
            {
                if (_shopsData == null)
                {
                    _shopsData = new ShopsDataManager();
                }
                return _shopsData;
            }
        }

        /// <summary>
        /// Does nothing when no instance has been created yet.
        /// </summary>
        public static void ClearCentralData()
        {
            if (_instance == null)
            {
                return;
            }
            // Nulling the managers as well means a kept reference to the old instance cannot keep
            // using the managers from before the clear.
            _instance._offlineData = null;
            _instance._settingsData = null;
            _instance._shopsData = null;
            _instance = null;
        }
    }
}
