namespace BelteNex.Services.APIServices
{
    /// <summary>
    /// App constants.
    /// </summary>
    public static class AppConstants

    {

        #region Constant Values
        /// <summary>
        /// Placeholder value; Places calls made with it will not succeed until it is replaced.
        /// </summary>
        public const string GOOGLE_PLACES_API_KEY = "YOUR_GOOGLE_PLACES_API_KEY";
        /// <summary>
        /// Mutable static flags shared by the whole app; they start as false and are never reset
        /// here.
        /// </summary>
        public static bool Offline_DownloadSuccess { get; set; } = false;
        public static bool SaveIconEnable { get; set; } = false;
        public static bool NotificationEntrySample { get; set; } = false;

        /// <summary>
        /// The BASE_URL.
        /// </summary>
        public static readonly string BASE_URL = System.Environment.GetEnvironmentVariable("BELTENEX_BASE_URL") ?? "https://tdonline.example";


        /// <summary>
        /// The API_REQUEST_GETCURRENTUSER.
        /// </summary>
        public const string API_REQUEST_GETCURRENTUSER = "/tdapi/Users/GetCurrentUser";

        /// <summary>
        /// The API_REQUEST_LOGIN.
        /// </summary>
        public const string API_REQUEST_LOGIN = "/tdapi/Users/Login";

        /// <summary>
        /// The API_REQUEST_LOGOUT.
        /// </summary>
        public const string API_REQUEST_LOGOUT = "/tdapi/Users/Logout";

        /// <summary>
        /// The API_REQUEST_SHOPSNEARME.
        /// </summary>
        public const string API_REQUEST_SHOPSNEARME = "/tdapi/ResultLists/ResultList";

        /// <summary>
        /// The API_REQUEST_GETCLIENTLOGO.
        /// </summary>
        public const string API_REQUEST_GETCLIENTLOGO = "/tdm";

        /// <summary>
        /// The API_REQUEST_RESULT_LIST_OPERATORS.
        /// </summary>
        public const string API_REQUEST_RESULT_LIST_OPERATORS = "/tdapi/ResultLists/ResultListWithOperators";

        /// <summary>
        /// The API_REQUEST_SHOPS_NEARME_BY_QUERY.
        /// </summary>
        public const string API_REQUEST_SHOPS_NEARME_BY_QUERY = "/tdapi/ResultLists/ResultListBySavedQuery";

        /// <summary>
        /// The API_REQUEST_DATAAREAS.
        /// </summary>
        public const string API_REQUEST_DATAAREAS = "/tdapi/PickLists/DataAreas";

        /// <summary>
        /// The API_REQUEST_GETSETTINGS.
        /// </summary>
        public const string API_REQUEST_GETSETTINGS = "/tdapi/Settings/V1/Settings";

        /// <summary>
        /// The API_REQUEST_SAVEQUERY.
        /// </summary>
        public const string API_REQUEST_SAVEQUERY = "/tdapi/Queries/SaveQuery";

        /// <summary>
        /// The API_REQUEST_SAVEQUERYWITHOPERATORS.
        /// </summary>
        public const string API_REQUEST_SAVEQUERYWITHOPERATORS = "/tdapi/Queries/SaveQueryWithOperators";

        /// <summary>
        /// The API_Request_GetCustomerNotificationDetails.
        /// </summary>
        public const string API_Request_GetCustomerNotificationDetails = "/tdapi/CustomerNotifications/CustomerNotificationDetails/";

        /// <summary>
        /// The API_REQUEST_SETSETTINGS.
        /// </summary>
        public const string API_REQUEST_SETSETTINGS = "/tdapi/Settings/SetSettings";

        /// <summary>
        /// The API_REQUEST_SETLEGENDSETTING.
        /// </summary>
        public const string API_REQUEST_SETLEGENDSETTING = "/tdapi/Settings/PutField4MapLegend/";

        /// <summary>
        /// The API_REQUEST_GETLEGENDSETTING.
        /// </summary>
        public const string API_REQUEST_GETLEGENDSETTING = "/tdapi/Settings/Fields4MapLegend/";

        /// <summary>
        /// The API_REQUEST_SHOPDETAILS.
        /// </summary>
        public const string API_REQUEST_SHOPDETAILS = "/tdapi/Details/Details";

        /// <summary>
        /// The API_REQUEST_SHOPDETAILSLatest.
        /// </summary>
        public const string API_REQUEST_SHOPDETAILSLatest = "/tdapi/Details/V1/Details";

        /// <summary>
        /// The API_REQUEST_EDITOWNFIELD.
        /// </summary>
        public const string API_REQUEST_EditOwnField = "/tdapi/OwnFields/OwnFields/";

        /// <summary>
        /// The API_REQUEST_HIERARCHYCOMPANIESLEVELS.
        /// </summary>
        public const string API_REQUEST_HIERARCHY_COMPANIESLEVELS = "/tdapi/Hierarchies/CompanyHierarchyLevels";

        /// <summary>
        /// The API_REQUEST_HIERARCHYTYPE.
        /// </summary>
        public const string API_REQUEST_HIERARCHYTYPE = "/tdapi/Hierarchies/HierarchyTypes";

        /// <summary>
        /// The API_REQUEST_HIERARCHIESSUBNODES.
        /// </summary>
        public const string API_REQUEST_HIERARCHIES_SUBNODES = "/tdapi/Hierarchies/SubNodesByHierarchy/";

        /// <summary>
        /// The API_REQUEST_UPDATEOWNFIELD.
        /// </summary>
        public const string API_REQUEST_UpdateOwnField = "/tdapi/OwnFields/UpdateOwnFields";

        /// <summary>
        /// The API_REQUEST_CHECKINUSERSBYCLIENT.
        /// </summary>
        public const string API_REQUEST_CheckInUsersByClient = "/tdapi/Checkins/CheckInUsersByClient";

        /// <summary>
        /// The API_REQUEST_CHECKIN.
        /// </summary>
        public const string API_REQUEST_CHECKIN = "/tdapi/Checkins/SaveCheckin";

        /// <summary>
        /// The API_REQUEST_CHECKINHISTORYBYSTORE.
        /// </summary>
        public const string API_REQUEST_CheckInHistoryByStore = "/tdapi/Checkins/CheckinHistoryByStore/";

        /// <summary>
        /// The API_REQUEST_CHECKINHISTORYBYUSERSELECTION.
        /// </summary>
        public const string API_REQUEST_CheckInHistoryByUserSelection = "/tdapi/Checkins/CheckinHistoryByUser/";

        /// <summary>
        /// The API_REQUEST_PICKLIST_PICKLIST.
        /// </summary>
        public const string API_REQUEST_PICKLIST_PICKLIST = "/tdapi/PickLists/PickList/";

        /// <summary>
        /// The API_REQUEST_PICKLIST_PICKLIST.
        /// </summary>
        public const string API_REQUEST_PICKLIST_PICKLIST_V1 = "/tdapi/PickLists/V1/PickList/";

        /// <summary>
        /// The API_REQUEST_SETICONFIELD.
        /// </summary>
        public const string API_REQUEST_SETICONFIELD = "/tdapi/Settings/SetIcon4Criteria/";

        /// <summary>
        /// The API_REQUEST_SAVED_QUERIES.
        /// </summary>
        public const string API_REQUEST_SAVED_QUERIES = "/tdapi/Queries/QueryList/\"\"";

        /// <summary>
        /// The API_REQUEST_SAVED_QUERIES_CRITERIAS.
        /// </summary>
        public const string API_REQUEST_SAVED_QUERIES_CRITERIAS = "/tdapi/Queries/CriteriaForSavedQuery/";

        /// <summary>
        /// The API_REQUEST_DELETE_QUERIES.
        /// </summary>
        public const string API_REQUEST_DELETE_QUERIES = "/tdapi/Queries/DeleteQuery/";

        /// <summary>
        /// The API_HIERARCHIES_CONTINUEWITH.
        /// </summary>
        public const string API_HIERARCHIES_CONTINUEWITH = "tdapi/Hierarchies/ContinueWith/";

        /// <summary>
        /// The API_SHOWSTOREHIERARCHIES.
        /// </summary>
        public const string API_SHOWSTOREHIERARCHIES = "tdapi/Hierarchies/HierarchyLevelsUp/";

        /// <summary>
        /// The API_HIERARCHIES_RESULTLIST.
        /// </summary>
        public const string API_HIERARCHIES_RESULTLIST = "/tdapi/ResultLists/ResultListByHierarchy";

        /// <summary>
        /// The API_GETICON_CRITERIA.
        /// </summary>
        public const string API_GETICON_CRITERIA = "/tdapi/Settings/GetIcon4Criteria?CritId=";

        /// <summary>
        /// The API_REQUEST_NotificationHistoryByUser.
        /// </summary>
        public const string API_REQUEST_NotificationHistoryByUser = "/tdapi/CustomerNotifications/CustomerNotificationsHistoryByUser/";

        /// <summary>
        /// The API_REQUEST_GET_NEWCUSTOMERNOTIFICATION.
        /// </summary>
        public const string API_REQUEST_GET_NEWCUSTOMERNOTIFICATION = "/tdapi/CustomerNotifications/CustomerNotificationFields/";

        /// <summary>
        /// The API_REQUEST_UPDATENOTIFICATION.
        /// </summary>
        public const string API_REQUEST_UPDATENOTIFICATION = "/tdapi/CustomerNotifications/UpdateCustomerNotification?TDLinx=";

        /// <summary>
        /// The API_REQUEST_UPDATENOTIFICATIONByID.
        /// </summary>
        public const string API_REQUEST_UPDATENOTIFICATIONByID = "/tdapi/CustomerNotifications/UpdateCustomerNotificationById?Id=";

        /// <summary>
        /// The API_REQUEST_NOTIFICATION_FIELDSVALUES_BY_TDLINX.
        /// </summary>
        public const string API_REQUEST_NOTIFICATION_FIELDSVALUES_BY_TDLINX = "tdapi/CustomerNotifications/CustomerNotificationFieldValues/";

        /// <summary>
        /// The API_REQUEST_NOTIFICATION_FIELDSVALUES_BY_Id.
        /// </summary>
        public const string API_REQUEST_NOTIFICATION_FIELDSVALUES_BY_ID = "tdapi/CustomerNotifications/CustomerNotificationsById/";

        /// <summary>
        /// The API_REQUEST_SETDATAAREA.
        /// </summary>
        public const string API_REQUEST_SETDATAAREA = "/tdapi/Settings/SetDataArea/";

        /// <summary>
        /// The API_REQUEST_GETCURRENTDATAAREA.
        /// </summary>
        public const string API_REQUEST_GETCURRENTDATAAREA = "/tdapi/Settings/GetCurrentDataArea";

        /// <summary>
        /// The API_REQUEST_DEFAULTCRITERIA.
        /// </summary>
        public const string API_REQUEST_DEFAULTCRITERIA = "/tdapi/Search/DefaultCriteria/";

        /// <summary>
        /// The API_REQUEST_CRITERIATREE.
        /// </summary>
        public const string API_REQUEST_CRITERIATREE = "/tdapi/Search/CriteriaTree/";

        /// <summary>
        /// The API_REQUEST_NOTIFICATIONDELETEPICTURES.
        /// </summary>
        public const string API_REQUEST_NOTIFICATIONDELETEPICTURES = "/tdapi/CustomerNotifications/DeleteNotificationPicture/";

        /// <summary>
        /// The API_REQUEST_PRIVACYNOTE.
        /// </summary>
        public const string API_REQUEST_PRIVACYNOTE = "/tdapi/TDApiDoc/PricvacyNotes/";

        /// <summary>
        /// The API_REQUEST_USERMANUAL.
        /// </summary>
        public const string API_REQUEST_USERMANUAL = "/tdapi/TDApiDoc/Manual/";

        /// <summary>
        /// The API_REQUEST_IMPRESSUM.
        /// </summary>
        public const string API_REQUEST_IMPRESSUM = "/tdapi/TDApiDoc/Impressum/";

        /// <summary>
        /// The API_REQUEST_CLEARICON.
        /// </summary>
        public const string API_REQUEST_CLEARICON = "/tdapi/Settings/ClearIcon4Criteria/";

        /// <summary>
        /// The API_Request_StoreNotificationHistory.
        /// </summary>
        public const string API_Request_StoreNotificationHistory = "/tdapi/CustomerNotifications/CustomerNotificationsHistoryByTDLinx/";

        /// <summary>
        /// The API_Request_GetDefaultNotificationFields.
        /// </summary>
        public const string API_Request_GetDefaultNotificationFields = "/tdapi/CustomerNotifications/CustomerNotificationMandatoryFieldValues/";

        /// <summary>
        /// The API_REQUEST_SAVE_LOG.
        /// </summary>
        internal const string API_REQUEST_SAVE_LOG = "/tdapi/TDApiDoc/SaveLogs";
        #endregion

        #region AutoComplete Values
        public const string API_AUTOCOMPLETE = "/tdapi/PickLists/V1/AutoCompleteResults/";
        #endregion

        #region Login Values

        /// <summary>
        /// The API_REQUEST_USERNAME.
        /// </summary>
        public const string API_REQUEST_USERNAME = "username";

        /// <summary>
        /// The API_REQUEST_UP.
        /// </summary>
        public const string API_REQUEST_UP = "userpassword";

        /// <summary>
        /// The API_REQUEST_USERDEVICE.
        /// </summary>
        public const string API_REQUEST_USERDEVICE = "userdevice";

        /// <summary>
        /// The API_REQUEST_RESETPREVDEVICE.
        /// </summary>
        public const string API_REQUEST_RESETPREVDEVICE = "resetprevdevice ";

        /// <summary>
        /// The API_REQUEST_APIVERSION.
        /// </summary>
        public const string API_REQUEST_APIVERSION = "version";

        #endregion

        #region Header Values

        /// <summary>
        /// The API_HEADER_CONTENT.
        /// </summary>
        public const string API_HEADER_CONTENT = "Content-Type";

        #endregion

        #region Error Values

        /// <summary>
        /// The API_REQUESTMODE_LOGIN.
        /// </summary>
        public const int API_REQUESTMODE_LOGIN = 0;

        /// <summary>
        /// The API_REQUESTMODE_SHOPSNEARME.
        /// </summary>
        public const int API_REQUESTMODE_SHOPSNEARME = 1;

        /// <summary>
        /// The API_REQUESTMODE_DATAAREAS.
        /// </summary>
        public const int API_REQUESTMODE_DATAAREAS = 2;

        #endregion

        #region API status

        /// <summary>
        /// The TIME_MILLISECONDS.
        /// </summary>
        public const int TIME_MILLISECONDS = 2000 * 1;

        /// <summary>
        /// Gets or sets a value indicating whether SettingsResponse.
        /// </summary>
        public static bool SettingsResponse { get; set; }
        #endregion

        public static bool ValidImageorNot { get; set; }
    }
}
