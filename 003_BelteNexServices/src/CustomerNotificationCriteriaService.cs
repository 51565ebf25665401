/*
 * Loads customer-notification criteria fields and picklist values from the tdapi service, posts a
 * notification update, and writes the results into the caller-supplied Model. Each public method
 * only builds a request resource and passes it to the IApiRequests client together with a private
 * handler. Results are delivered to that handler rather than returned. Model must be set before
 * the picklist, update and paging calls, because their handlers write to it without a null check.
 * A full picklist load creates a fresh SearchPickListAutoCompleteVal, and GetMorePickList pages
 * then append to it.
 */
using RestSharp;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using BelteNex.Services.APIServices;
using BelteNex.Services.Data;
using BelteNex.Services.Models;
using BelteNex.Services.Models.CustomerNotificationCriteria;
using BelteNex.Services.ViewModels;
using BelteNex.ViewModels;
using Newtonsoft.Json;

namespace BelteNex.Services
{
    public class CustomerNotificationCriteriaService : INewCustomerNotification
    {
        private readonly IApiRequests apiService;
        /// <summary>
        /// Created by the first GetStoresListByCriteriaID call and reused afterwards, so it keeps
        /// the criteria and data area of that first call.
        /// </summary>
        CriteriaViewModel _viewModel;
        /// <summary>
        /// Readonly and not set by the constructor, so it stays false and picklist results go to
        /// SearchPickListVal.
        /// </summary>
        readonly bool isAutoComplete = false;

        public CustomerNotificationCriteriaService(IApiRequests apiRequests = null)
        {
            // A null apiRequests falls back to the shared ApiRequests.Instance.
            apiService = apiRequests ?? ApiRequests.Instance;
        }

        /// <summary>
        /// Every handler writes its outcome here; callers read Status, the picklist collections and
        /// the loader flags from it.
        /// </summary>
        public CustomerNotificationViewModel Model { get; set; }

        public void GetNewCustomerNotification(bool isNewRecord)
        {
            apiService.ExecuteGet((request) =>
            {
                // Concatenating the bool gives "True" or "False", so the last path segment is one
                // of those words.
                request.Resource = "/tdapi/CustomerNotifications/CustomerNotificationFields/" + isNewRecord;
            }, HandleGetNotificationFields);
        }

        void HandleGetNotificationFields(object response)
        {
            try
            {
                // The response must be a RestResponse; any other object makes the cast throw, and
                // the catch below only logs it.
                var restResponse = (RestResponse)response;
                if (restResponse.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    MissingStoreField fieldList = JsonConvert.DeserializeObject<MissingStoreField>(restResponse.Content);
                    // Without a Model the fields are only saved as mandatory fields, and no status
                    // is reported.
                    if (Model == null)
                    {
                        CentralDataManager.Instance.SettingsData.SaveMandatoryFields(fieldList.Items);
                        return;
                    }
                    Model.StoreFields = new ObservableCollection<StoreFields>();
                    Model.OriginalList = fieldList.Items;
                    CentralDataManager.Instance.SettingsData.SaveMandatoryFields(Model.OriginalList);
                    ObservableCollection<StoreFields> lstMandatoryField = fieldList.Items;
                    // Self-join: each non-selectable item acts as a group header, and each item
                    // whose parentCritId equals that header's critId becomes a row of the group,
                    // sorted by the row's sort across all groups. Headers without children and
                    // rows whose parent is missing or selectable produce nothing. Example: header
                    // {critId 5, critName "store details"} with child {parentCritId 5} gives a row
                    // with groupID 5 and groupTitle "Store Details".
                    Model.StoreFields = new ObservableCollection<StoreFields>(
                                (from G in lstMandatoryField
                                 join C in lstMandatoryField on G.critId equals C.parentCritId
                                 where (G.isSelectable == false)
                                 orderby C.sort
                                 select new { G, C }).Select(c => (new StoreFields
                                 {
                                     groupID = c.C.parentCritId,
                                     groupTitle = UppercaseWords(c.G.critName),
                                     critName = c.C.critName,
                                     critType = c.C.critType,
                                     critId = c.C.critId,
                                     parentCritId = c.C.parentCritId,
                                     isDropDown = c.C.isDropDown,
                                     isAjax = c.C.isAjax,
                                     isSelectable = c.C.isSelectable,
                                     sort = c.C.sort,
                                     Value = ""
                                 })).ToList());
                    Model.Status = true;
                }
                else
                {
                    Model.Status = false;
                }
            }
            catch (Exception ex)
            {
                // Errors, including a null critName passed to UppercaseWords, are written to the
                // console and leave Status as it was.
                Console.WriteLine(ex.Message);
            }
        }

        public void GetStoresListByCriteriaID(string criteriaID, string dataAreaID)
        {
            
            if (_viewModel == null)
            {
                //Normal seach and Auto complte search request for picklist type
                _viewModel = new CriteriaViewModel(criteriaID, dataAreaID);
            }
            if (!isAutoComplete)
            {
                // Cleared before the request, so the handler appends to an empty list rather than
                // to the values of an earlier criterion.
                Model.SearchPickListVal = new ObservableCollection<SearchFieldPicklist>();
            }
            apiService.ExecuteGet((request) =>
            {
                request.Resource = "/tdapi/PickLists/PickList/" + criteriaID + "/" + dataAreaID;
            },
            HandleGetCustomerPickList);
        }

        void HandleGetCustomerPickList(object response)
        {
            try
            {
                RestResponse res = (RestResponse)response;
                if (res.StatusCode == HttpStatusCode.OK)
                {
                    var items = JsonConvert.DeserializeObject<List<SearchFieldPicklist>>(res.Content);
                    if (items != null)
                    {
                        Model.Status = true;
                        // Recreated on every successful load, which discards any pages
                        // GetMorePickList appended earlier.
                        Model.SearchPickListAutoCompleteVal = new ObservableCollection<SearchFieldPicklist>();
                        // With isAutoComplete false this picks SearchPickListVal, the list
                        // GetStoresListByCriteriaID has just cleared.
                        ObservableCollection<SearchFieldPicklist> resVal = isAutoComplete ? Model.SearchPickListAutoCompleteVal : Model.SearchPickListVal;
                        foreach (var item in items)
                        {
                            resVal.Add(new SearchFieldPicklist
                            {
                                picklistId = item.picklistId,
                                picklistValue = item.picklistValue
                            });
                        }

                        // The view model is saved only after the values were copied, and then the
                        // busy flags on both Model and that view model are cleared.
                        CentralDataManager.Instance.ShopsData.SaveSearchPickListViewModel(_viewModel);
                        Model.Status = true;
                        Model.PickIsBusy = false;
                        _viewModel.IsBusy = false;
                        _viewModel.PickIsBusy = false;
                    }
                    else
                    {
                        // A body that deserializes to null, such as the JSON literal null, sets
                        // NoDataAvailable to false and leaves the busy flags as they were.
                        Model.NoDataAvailable = false;
                    }
                }
                else if (res.StatusCode == HttpStatusCode.NotFound)
                {
                    Model.NoDataAvailable = false;
                }
                else
                {
                    // Any other status ends the load as failed and leaves NoDataAvailable
                    // untouched.
                    Model.PickIsBusy = false;
                    Model.Status = false;
                }
            }
            catch (Exception ex)
            {
                // A reply that cannot be read ends the load as failed.
                Model.PickIsBusy = false;
                Model.Status = false;
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// listofUpdateData must not be null, since foreach throws on null; each entry becomes one
        /// critId/value pair in the posted body.
        /// </summary>
        public void PostUpdateNotification(string tdLinx, string remark, string LatAndLong, string pictureBase64, string geoCodeStatus, ObservableCollection<UpdateNotificationModle> listofUpdateData)
        {
            var updatedata = new UpdateCustomerNotificationObject();
            updatedata.fields = new List<Fields>();
            foreach (var item in listofUpdateData)
            {
                updatedata.fields.Add(new Fields() { critId = item.critId, value = item.value });
            }
            updatedata.CheckGeocode = geoCodeStatus;
            updatedata.Remark = remark;
            // Without a picture, Picture is sent as a string of two double-quote characters; a
            // non-empty pictureBase64 replaces it.
            updatedata.Picture = "\"\"";
            updatedata.Geocode = LatAndLong;
            if (!string.IsNullOrEmpty(pictureBase64))
            {
                updatedata.Picture = pictureBase64;
            }
            apiService.ExecutePost(updatedata, (request) =>
            {
                // tdLinx becomes the TDLinx query value, and ExecutePost sends the update object
                // as the body.
                request.Resource = "/tdapi/CustomerNotifications/UpdateCustomerNotification?TDLinx=" + tdLinx;

            }, HandlePostUpdateNotification);
        }

        void HandlePostUpdateNotification(object response)
        {
            try
            {
                var restResponse = (RestResponse)response;
                // Only the status code is checked; the body is not read, and an exception leaves
                // Status unchanged.
                if (restResponse.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    Model.Status = true;
                }
                else
                {
                    Model.Status = false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// searchstr must not be null, because Uri.EscapeDataString throws on null.
        /// </summary>
        public void GetMorePickList(string criteriaId, string searchstr, int start, int limit, string dataAreaId)
        {
            // Once limit exceeds 51, start is recomputed as limit minus 49 and the caller's start
            // is ignored. Example: limit 100 gives start 51, while limit 51 keeps the given start.
            if (limit > 51)
            {
                start = limit - 49;
            }
            // The search string is escaped, so a '/', '?' or '#' in it stays inside its path segment.
            string Url = $"/tdapi/PickLists/AutoCompleteResults/{criteriaId}/{Uri.EscapeDataString(searchstr)}/{start}/{limit}/{dataAreaId}";
            apiService.ExecuteGet((request) =>
            {
                request.Resource = Url;

            }, HandleGetMorePickList);
        }
        void HandleGetMorePickList(object response)
        {
            try
            {
                RestResponse res = (RestResponse)response;
                if (res.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var itemMore = JsonConvert.DeserializeObject<ObservableCollection<SearchFieldPicklist>>(res.Content);
                    if (itemMore != null)
                    {
                        // Created here if no full picklist load has run yet, so paging can start
                        // on its own.
                        if (Model.SearchPickListAutoCompleteVal == null)
                        {
                            Model.SearchPickListAutoCompleteVal = new ObservableCollection<SearchFieldPicklist>();
                        }
                        // An empty page ends paging. NoDataAvailable becomes true only when no
                        // earlier page added anything.
                        if (itemMore.Count == 0)
                        {
                            Model.NoDataAvailable = Model.SearchPickListAutoCompleteVal.Count == 0 ? true : false;
                            Model.MoreLoader = false;
                            return;
                        }
                        foreach (var item in itemMore)
                        {
                            Model.SearchPickListAutoCompleteVal.Add(new SearchFieldPicklist
                            {
                                picklistId = item.picklistId,
                                picklistValue = item.picklistValue
                            });
                        }
                        Model.LoadMore = true;
                        // MoreLoader is set only when the page held more than one item; a
                        // single-item page leaves it as it was.
                        if (itemMore.Count != 1)
                        {
                            Model.MoreLoader = true;
                        }
                    }
                }
                else if (res.StatusCode == HttpStatusCode.NotFound)
                {
                    // A 404 sets NoDataAvailable to false and leaves LoadMore and MoreLoader
                    // unchanged.
                    Model.NoDataAvailable = false;
                }
                else
                {
                    Model.LoadMore = false;
                    Model.MoreLoader = false;
                }
            }
            catch (Exception e)
            {
                Model.LoadMore = false;
                Model.MoreLoader = false;
                Console.WriteLine(e.Message);
            }
        }
        /// <summary>
        /// Capitalizes the first character and every lowercase character that directly follows a
        /// plain space; tabs and other separators do not start a word. Example: "store  details"
        /// becomes "Store  Details". An empty string is returned empty, and a null value throws
        /// from ToCharArray.
        /// </summary>
        static string UppercaseWords(string value)
        {
            char[] array = value.ToCharArray();
            // Handle the first letter in the string.
            if (array.Length >= 1)
            {
                if (char.IsLower(array[0]))
                {
                    array[0] = char.ToUpper(array[0]);
                }
            }
            // Scan through the letters, checking for spaces.
            // ... Uppercase the lowercase letters following spaces.
            for (int i = 1; i < array.Length; i++)
            {
                if (array[i - 1] == ' ')
                {
                    if (char.IsLower(array[i]))
                    {
                        array[i] = char.ToUpper(array[i]);
                    }
                }
            }
            return new string(array);
        }
    }
}
