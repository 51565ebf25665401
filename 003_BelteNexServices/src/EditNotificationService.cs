/*
 * Loads, fills and saves customer notification fields through an injected or shared tdapi request
 * object. Each response goes to a callback that writes into Model, so callers must set Model
 * before any response arrives. GetEditNotificationFields builds the grouped edit criteria.
 * GetNotificationFieldValues either copies values into Model.SelectedEditNotificationCriterias or
 * builds a notification record with its images. PostUpdateNotification sends the edits. Each
 * handler reports through its own flag on Model (FinalStatus, ValuesStatus, Status or
 * PostApiStatus), and HTML line breaks in returned values become Environment.NewLine.
 */
using System;
using System.Collections.ObjectModel;
using RestSharp;
using BelteNex.Services.ViewModels;
using System.Net;
using Newtonsoft.Json;
using BelteNex.Services.Models;
using System.Linq;

namespace BelteNex.Services
{
	public class EditNotificationService : IEditNotificationService
	{
        private const string PATH_DELIMITER = "/";
        private readonly APIServices.IApiRequests apiService;
        /// <summary>
        /// With no argument the shared ApiRequests.Instance is used; a supplied IApiRequests
        /// handles every request this instance makes.
        /// </summary>
        public EditNotificationService(APIServices.IApiRequests apiRequests = null)
        {
            apiService = apiRequests ?? APIServices.ApiRequests.Instance;
        }

        public Action<object> apiCallResponse { get; set; }
        public EditNotificationViewModel Model { get; set; }
        public ObservableCollection<Models.CustomerNotificationCriteria.StoreFields> EditNotificationCriterias { get; set; }

        public void GetEditNotificationFields(bool isNewRecord)
        {
            apiService.ExecuteGet(request =>
            {
                // bool.ToString() appends "True" or "False" as the last route segment.
                request.Resource = "/tdapi/CustomerNotifications/CustomerNotificationFields/" + isNewRecord.ToString();
            }, HandleEditNotificationsFieldsData);
        }

        private void HandleEditNotificationsFieldsData(object response)
        {
            try
            {
                // A response that is not a RestResponse throws InvalidCastException here, which
                // the catch below only writes to the console.
                RestResponse restResponse = (RestResponse)response;

                if (restResponse.StatusCode == HttpStatusCode.OK)
                {
                    var item = JsonConvert.DeserializeObject<Models.CustomerNotificationCriteria.MissingStoreField>(restResponse.Content);
                    // Model.StoreFields keeps the full unfiltered list, while
                    // EditNotificationCriterias below holds only the children of group rows.
                    Model.StoreFields = item.Items;
                    var storeFields = item.Items;
                    // Self-join: rows with isSelectable false act as groups, and every row whose
                    // parentCritId equals a group's critId becomes one entry under it. Children of
                    // selectable or missing parents are dropped. Results are ordered by the
                    // child's sort across all groups, with ties keeping join order. For example, a
                    // group with critId 5 named "store details" and a child with parentCritId 5
                    // give groupID 5 and groupTitle "Store Details". Value and Apinote_Value start
                    // empty.
                    Model.EditNotificationCriterias = new ObservableCollection<Models.CustomerNotificationCriteria.StoreFields>(
                        (from G in storeFields
                         join C in storeFields on G.critId equals C.parentCritId
                         where G.isSelectable == false
                         orderby C.sort
                         select new { G, C }).Select(c => new Models.CustomerNotificationCriteria.StoreFields()
                         {
                             groupID = c.C.parentCritId,
                             groupTitle = UppercaseWords(c.G.critName),
                             critName = c.C.critName,
                             critType = c.C.critType,
                             critId = c.C.critId,
                             parentCritId = c.C.parentCritId,
                             isDropDown = c.C.isDropDown,
                             isAjax = c.C.isAjax,
                             sort = c.C.sort,
                             Value = "",
                             Apinote_Value = "",
                             isEnabled = c.C.isEnabled
                         }));
                    Model.FinalStatus = true;
                }
                else
                    Model.FinalStatus = false;
            }
            catch (Exception ex)
            {
                // Errors here, such as a null Model or content that fails to deserialize, only
                // reach the console, and FinalStatus keeps its previous value.
                Console.WriteLine(ex.Message);
            }
        }

        public void PostUpdateNotification(string tdLinx, string remark, System.Collections.Generic.List<Models.Fields> listofUpdateData, string geocode, string checkgeocode, string picture)
        {
            UpdateCustomerNotificationObject updateCustomerNotificationObject = new UpdateCustomerNotificationObject();
            updateCustomerNotificationObject.CheckGeocode = checkgeocode;
            updateCustomerNotificationObject.fields = listofUpdateData;
            updateCustomerNotificationObject.Remark = remark;
            updateCustomerNotificationObject.Picture = picture;
            updateCustomerNotificationObject.Geocode = geocode;
            // When tdLinx is "00000000", the notification id currently in Model.NotifId is sent to
            // the by-id route instead. Otherwise tdLinx goes into the TDLinx query parameter.
            string param = tdLinx == "00000000" ? Model.NotifId : tdLinx;
            string url = tdLinx == "00000000" ? "/tdapi/CustomerNotifications/UpdateCustomerNotificationById?Id=" : "/tdapi/CustomerNotifications/UpdateCustomerNotification?TDLinx=";

            apiService.ExecutePost(updateCustomerNotificationObject, request =>
            {
                // The request body is the object built above, and the chosen id is appended
                // directly after "=" in the query string.
                request.Resource = url + param;
            }, HandlePostUpdateNotification);
        }

        private void HandlePostUpdateNotification(object response)
        {
            try
            {
                RestResponse restResponse = (RestResponse)response;

                if (restResponse.StatusCode == HttpStatusCode.OK)
                    Model.PostApiStatus = true;
                else
                {
                    Model.PostApiStatus = false;
                    // Arguments map to Logger.Log as currentPage = this object's ToString(),
                    // prevPage = " ", logStack = response body and message = response URI, which
                    // LoggerService then posts to the server.
                    Logger.Log(ToString(), " ", restResponse.Content?.ToString(), restResponse.ResponseUri?.ToString(), LogType.EXCEPTION);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        public void GetNotificationFieldValues(string TDLinx, string fields, bool forValues, string notifId = "")
        {
            // A non-empty notifId takes priority: the by-id request is a GET and ignores both
            // TDLinx and fields. Otherwise a POST with no body goes to the values route.
            string param = string.IsNullOrEmpty(notifId) ? TDLinx : notifId;
            // Example without notifId: TDLinx "1234" and fields "a,b" give
            // "tdapi/CustomerNotifications/CustomerNotificationFieldValues/1234/a,b".
            string Url = string.IsNullOrEmpty(notifId) ? "tdapi/CustomerNotifications/CustomerNotificationFieldValues/" + param + PATH_DELIMITER + fields : "tdapi/CustomerNotifications/CustomerNotificationsById/" + param;
            Action<object> responseHandler;

            // forValues true writes values into criteria already in
            // Model.SelectedEditNotificationCriterias. False rebuilds Model.NotificationField and
            // Model.NotificationFields from the response.
            if (forValues)
                responseHandler = HandleResponseOnlyForValues;
            else
                responseHandler = HandlePostNotificationFieldValues;

            if (!string.IsNullOrEmpty(notifId))
            {
                apiService.ExecuteGet(request =>
                {
                    request.Resource = Url;
                }, responseHandler);
            }
            else
            {
                apiService.ExecutePost(null, request =>
                {
                    request.Resource = Url;
                }, responseHandler);
            }
        }

        private void HandleResponseOnlyForValues(object obj)
        {
            try
            {
                RestResponse restResponse = (RestResponse)obj;

                if (restResponse.StatusCode == HttpStatusCode.OK)
                {
                    var item = JsonConvert.DeserializeObject<EditNotificationFields>(restResponse.Content);
                    foreach (var custNotifField in item.Table)
                    {
                        // Each returned row is matched by critId. A row with no matching criterion
                        // leaves selectedCriteria null, and the next line throws. Rows already
                        // processed keep their new values and ValuesStatus becomes false in the
                        // catch.
                        var selectedCriteria = Model.SelectedEditNotificationCriterias.FirstOrDefault(A => A.critId == custNotifField.critid);
                        // All three break spellings become Environment.NewLine, so "a<br />b"
                        // becomes "a", a newline, then "b". A null value or apinote_value throws
                        // and is handled like a missing criterion.
                        selectedCriteria.Value = custNotifField.value.Replace("<br />", Environment.NewLine).Replace("</br>", Environment.NewLine).Replace("<br/>", Environment.NewLine);
                        selectedCriteria.Apinote_Value = custNotifField.apinote_value.Replace("<br />", Environment.NewLine).Replace("</br>", Environment.NewLine).Replace("<br/>", Environment.NewLine);
                    }
                    Model.ValuesStatus = true;
                }
                else
                    Model.ValuesStatus = false;
            }
            catch (Exception ex)
            {
                Model.ValuesStatus = false;
                Console.WriteLine(ex.Message);
            }
        }

        private void HandlePostNotificationFieldValues(object obj)
        {
            try
            {
                RestResponse restResponse = (RestResponse)obj;

                if (restResponse.StatusCode == HttpStatusCode.OK)
                {
                    // The list is cleared before parsing, so if anything below fails it stays
                    // empty or holds only the fields added before the failure.
                    Model.NotificationFields.Clear();
                    var item = JsonConvert.DeserializeObject<NotificationHistoryByUserModel>(restResponse.Content);
                    // NotificationField is replaced on every successful call and ends up holding
                    // exactly one record copied from the response.
                    Model.NotificationField = new ObservableCollection<NotificationHistoryByUserModel>();

                    // Pictures come as "id|base64" pairs joined by ":$:". For example
                    // "1|AAA:$:2|BBB" gives two images. A pair without "|" makes imgElements[1]
                    // throw. A null Picture has no images.
                    string[] imgArray = (item.Picture ?? "").Split(new string[] { ":$:" }, StringSplitOptions.RemoveEmptyEntries);
                    ObservableCollection<NotificationImage> imgCollection = new ObservableCollection<NotificationImage>();
                    for (int i = 0; i < imgArray.Length; i++)
                    {
                        // RemoveEmptyEntries also drops an empty id or image part, so "3|" yields
                        // a single element and fails the same way as a pair with no "|".
                        string[] imgElements = imgArray[i].Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                        imgCollection.Add(new NotificationImage { id = imgElements[0], base64String = imgElements[1] });
                    }

                    Model.NotificationField.Add(new NotificationHistoryByUserModel
                    {
                        Name = item.Name,
                        Type = item.Type,
                        City = item.City,
                        Street = item.Street,
                        TDLinx = item.TDLinx,
                        Status = item.Status,
                        ChangedBy = item.ChangedBy,
                        changedAt = item.changedAt,
                        Id = item.Id,
                        fields = item.fields,
                        NotifiedAt = item.NotifiedAt,
                        NotifiedBy = item.NotifiedBy,
                        Comment = item.Comment,
                        NotifiedByID = item.NotifiedByID,
                        CheckGeoCode = item.CheckGeoCode,
                        GeoCode = item.GeoCode,
                        Picture = item.Picture,
                        ReviewComment = item.ReviewComment,
                        ImageCollection = imgCollection
                    });

                    // A null fields list throws here, leaving NotificationFields empty and Status
                    // false via the catch.
                    foreach (var custNotifField in item.fields)
                    {
                        Model.NotificationFields.Add(new Models.CustomerNotificationCriteria.StoreFields
                        {
                            Apinote_Value = custNotifField.apinote_value.Replace("<br />", Environment.NewLine).Replace("</br>", Environment.NewLine).Replace("<br/>", Environment.NewLine),
                            critId = custNotifField.critid,
                            critName = custNotifField.fld_name,
                            groupTitle = UppercaseWords(custNotifField.fld_categ),
                            Value = custNotifField.value.Replace("<br />", Environment.NewLine).Replace("</br>", Environment.NewLine).Replace("<br/>", Environment.NewLine)
                        });
                    }
                    // Status becomes true only after the record and every field have been added.
                    Model.Status = true;
                }
                else
                    Model.Status = false;
            }
            catch (Exception ex)
            {
                Model.Status = false;
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Capitalizes the first character and each character that follows a space, and leaves all
        /// other characters as they are. For example, "store details" becomes "Store Details" and
        /// "sTORE" becomes "STORE". Tabs do not start a word, an empty string returns empty, and
        /// null throws inside the calling handler's try.
        /// </summary>
        private static string UppercaseWords(string value)
        {
            char[] array = value.ToCharArray();
            if (array.Length >= 1)
            {
                if (char.IsLower(array[0]))
                    array[0] = char.ToUpper(array[0]);
            }
            for (int i = 1; i < array.Length; i++)
            {
                if (array[i - 1] == ' ')
                    if (char.IsLower(array[i]))
                        array[i] = char.ToUpper(array[i]);
            }
            return new string(array);
        }
	}
}
