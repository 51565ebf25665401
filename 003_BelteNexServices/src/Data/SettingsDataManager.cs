/*
 * Keeps session-wide settings state in memory for the rest of the app. This covers the settings
 * response and its success flag, the time of the latest API call, and cached data areas, mandatory
 * notification fields, notification history and criteria. It also holds a few flags. Each value
 * has a Save/Get pair that stores or returns the same reference, so callers share the stored
 * objects and can change them. Nothing is persisted.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using BelteNex.ModelClasses;
using BelteNex.Services.ModelClasses;
using BelteNex.Services.Models.CustomerNotificationCriteria;
using BelteNex.Services.Models;
using BelteNex.Services.ViewModels;

namespace BelteNex.Services.Data
{
    public class SettingsDataManager
    {
        private SettingsResponse _settings;
        /// <summary>
        /// ApiRequests sets this through CentralDataManager.Instance.SettingsData each time a
        /// request is built and sent. It therefore holds the local start time of the latest call,
        /// not its completion time, and stays DateTime.MinValue before any call.
        /// </summary>
        private DateTime _lastAPICallExecutedTime;
        private bool _settingsSuccessful;
        private ObservableCollection<StoreFields> storeFields;
        private ObservableCollection<NotificationHistoryByUserModel> storeNotificationHistory;
        private List<SelectableItemWrapper<CriteriaTree>> _criterias;
        private string _legendLabel;
        private bool isSavedQueriesClicked;
        /// <summary>
        /// This public field also backs SaveIsDataLoaded and GetIsDataLoaded, so code can change it
        /// directly without going through those methods.
        /// </summary>
        public bool _dataloaded;
        #region Data

        public bool HasSignedIn { get; set; }

        private List<DataAreas> _dataAreaList;

        public void SaveLegendLabel(string legendTitle)
        {
            _legendLabel = legendTitle;
        }

        public string GetLegendLabel()
        {
            return _legendLabel;
        }
        #endregion

        public void SaveSettings(SettingsResponse settings)
        {
            _settings = settings;
        }

        public SettingsResponse GetSettings()
        {
            return _settings;
        }

        public void SaveSettingsSuccessFul(bool isSuccess)
        {
            _settingsSuccessful = isSuccess;
        }

        public bool GetSettingsSuccessFul()
        {
            return _settingsSuccessful;
        }

        public void SaveLastAPICallTime(DateTime dateTime)
        {
            _lastAPICallExecutedTime = dateTime;
        }

        public DateTime GetLastAPICallTime()
        {
            return _lastAPICallExecutedTime;
        }

        /// <summary>
        /// Stores the collection reference itself, so later changes the caller makes to it show up
        /// in GetMandatoryFields.
        /// </summary>
        public void SaveMandatoryFields(ObservableCollection<StoreFields> editNotificationCriterias)
        {
            storeFields = editNotificationCriterias;
        }

        public ObservableCollection<StoreFields> GetMandatoryFields()
        {
            return storeFields;
        }

        public void SaveNotificationHistoryAPICall(ObservableCollection<NotificationHistoryByUserModel> notificationHistoryStore)
        {
            storeNotificationHistory = notificationHistoryStore;
        }

        public ObservableCollection<NotificationHistoryByUserModel> GetStoreNotificationHistoryApiCall()
        {
            return storeNotificationHistory;
        }

        public void SaveDataAreasList(List<DataAreas> dataAreas)
        {
            _dataAreaList = dataAreas;
        }

        public List<DataAreas> GetDataAreasList()
        {
            return _dataAreaList;
        }

        /// <summary>
        /// Starts at 100, which GetMaxRecordCount returns until SaveMaxRecordCount replaces it; no
        /// range check is made on the new value.
        /// </summary>
        private double _maxRecordCount = 100;

        public void SaveMaxRecordCount(double maxRecordCount)
        {
            _maxRecordCount = maxRecordCount;
        }

        public void SaveCriteria(List<SelectableItemWrapper<CriteriaTree>> criterias)
        {
            _criterias = criterias;
        }
        /// <summary>
        /// Returns the list passed to SaveCriteria, or null if nothing has been saved yet.
        /// </summary>
        public List<SelectableItemWrapper<CriteriaTree>> GetOriginalCriteria()
        {
            return _criterias;
        }

        public double GetMaxRecordCount()
        {
            return _maxRecordCount;
        }

        public void SaveClickedSavedQueries(bool isClicked)
        {
            isSavedQueriesClicked = isClicked;
        }

        public bool getSavedQueriesClicked()
        {
            return isSavedQueriesClicked;
        }

        public void SaveIsDataLoaded(bool isLoaded)
        {
            _dataloaded = isLoaded;
        }
        public bool GetIsDataLoaded()
        {
            return _dataloaded;
        }

    }
}
