/*
 * Sends saved-query requests through an injected request service and reports each result by
 * writing it onto a shared SavedQueriesViewModel. Each public method sets a resource path for a
 * GET or POST and passes a callback. The callback casts the response to RestResponse and sets
 * status flags, the query list or the busy flag on Model. GetSavedQueryCriterias stores the query
 * ID and the mobile flag on Model before it sends the request, because its handler reads them
 * back. That handler turns the encoded criterion values into CriteriaTree fields, parses datetime
 * values in one of two formats and hands the details to CentralDataManager.
 */
using RestSharp;
using System;
using System.Collections.Generic;
using System.Text;
using BelteNex.Services.APIServices;
using System.Net;
using BelteNex.Services.ModelClasses;
using BelteNex.Services.Models;
using Newtonsoft.Json;
using System.Linq;
using System.Collections.ObjectModel;
using System.Globalization;
using BelteNex.Services.Data;
using BelteNex.ViewModels;
using System.Diagnostics.CodeAnalysis;

namespace BelteNex.Services.ViewModels
{
    public class SavedQueryService : ISavedQueryService
    {
        private readonly IApiRequests apiService;
        /// <summary>
        /// Every response callback writes to this model, so it must be set before any request's
        /// response is handled.
        /// </summary>
        public SavedQueriesViewModel Model { get; set; } = null;
        public CriteriaViewModel criteriaViewModel { get; set; } = null;


        /// <summary>
        /// Passing null or omitting the last argument makes the service use ApiRequests.Instance;
        /// passing a value lets callers supply their own request implementation.
        /// </summary>
        public SavedQueryService(SavedQueriesViewModel model, CriteriaViewModel cViewModel, IApiRequests apiRequests = null)
        {
            apiService = apiRequests ?? ApiRequests.Instance;
            Model = model;
            criteriaViewModel = cViewModel;
        }

        /// <summary>
        /// The ID is joined into the path as given, and the outcome reaches callers only through
        /// Model.Status.
        /// </summary>
        public void DeleteQuery(string queryID)
        {
            apiService.ExecuteGet((request) =>
            {
                request.Resource = "/tdapi/Queries/DeleteQuery/" + queryID;
            }, DeleteHandleResponse
           );
        }

        private void DeleteHandleResponse(Object obj)
        {
            RestResponse response = (RestResponse)obj;
            if (response.StatusCode == HttpStatusCode.OK)
            {
                Model.Status = true;
            }
            else
            {
                Model.Status = false;
            }

        }

        public void GetSavedQueriesList()
        {
            apiService.ExecuteGet((request) =>
            {
                // The resource is a fixed path that ends with two double-quote characters, so no
                // filter value is sent with the list request.
                request.Resource = "/tdapi/Queries/QueryList/\"\"";
            }, HandleResponse
            );
        }

        /// <summary>
        /// QueryID and IsMobile are written first because HandleSavedQueryCriteriaResponse parses
        /// QueryID and the date helpers branch on IsMobile.
        /// </summary>
        public void GetSavedQueryCriterias(string queryID, bool isMobile)
        {
            Model.QueryID = queryID;
            Model.IsMobile = isMobile;
            apiService.ExecuteGet((request) =>
            {
                request.Resource = "/tdapi/Queries/CriteriaForSavedQuery/" + queryID;
            }, HandleSavedQueryCriteriaResponse
            );
        }

        #region Response Handlers

        private void HandleResponse(Object response)
        {
            RestResponse queryResponse = (RestResponse)response;

            if (queryResponse.StatusCode == HttpStatusCode.OK)
            {
                var savedQueries = JsonConvert.DeserializeObject<SavedQueries>(queryResponse.Content);
                // A new collection replaces the old one rather than clearing it, so any binding to
                // the previous instance stops seeing updates.
                Model.SavedQueriesList = new ObservableCollection<SavedQueries.SavedItems>();

                foreach (SavedQueries.SavedItems savedQueryItem in savedQueries.Items)
                {
                    Model.SavedQueriesList.Add(savedQueryItem);
                }

                // IsBusy is cleared on success and on 404 (no saved queries); another failed
                // response sets only the status flags.
                Model.IsBusy = false;

            }
            else if (queryResponse.StatusCode == HttpStatusCode.NotFound)
            {
                // A 404 is treated as an empty list, not as a failure, so Failed and Success stay
                // unchanged.
                Model.SavedQueriesList = new ObservableCollection<SavedQueries.SavedItems>();
                Model.IsBusy = false;
            }
            else
            {
                updateRequestStatus(false);
            }
        }

        private void HandleSavedQueryCriteriaResponse(Object response)
        {
            try
            {
               

                RestResponse criteriaResponse = (RestResponse)response;
                if (criteriaResponse.StatusCode == HttpStatusCode.OK)
                {
                    
                    var queryDetails = JsonConvert.DeserializeObject<SavedQueries.SavedQueryDetails>(criteriaResponse.Content);
                    // A non-numeric QueryID throws here. The catch below reports the request as
                    // failed.
                    queryDetails.QueryId = Int32.Parse(Model.QueryID);
                    processSavedQueryResponse(queryDetails);

                    // Saving happens after processing, so the stored details carry the parsed IDs,
                    // names and dates as well as QueryId.
                    CentralDataManager.Instance.ShopsData.SaveSavedQueryDetails(queryDetails);

                    // Success is reported even if processSavedQueryResponse caught and logged an
                    // exception partway through the criteria.
                    updateRequestStatus(true);
                }
                else
                {
                    updateRequestStatus(false);
                }
            }catch(Exception e)
            {
                System.Console.WriteLine(e.Message);
                updateRequestStatus(false);
            }
        }

        private void processSavedQueryResponse(SavedQueries.SavedQueryDetails queryDetailsResponse)
        {
            try
            {
                foreach (CriteriaTree criterion in queryDetailsResponse.Criterias)
                {
                    // Criteria that have no critId and cannot be selected are left exactly as
                    // deserialised.
                    if (criterion.critId == null && !criterion.isSelectable)
                    {
                        continue;
                    }

                    criterion.oplist = CriteriaViewModel.GetOperatorList(criterion.isDropDown, criterion.critType);
                    // Operators is null when no entry in the list has a symbol equal to
                    // criterion.Operator.
                    criterion.Operators = criterion.oplist.FirstOrDefault(O => O.OperatorSymbol.Equals(criterion.Operator));

                    // Every operator other than ">=<=" takes the single-value path; ">=<=" marks a
                    // from/to range stored as two parts.
                    if (!criterion.Operator.Equals(">=<="))
                    {
                        criterion.IsUnaryOpt = true;
                        string fromCritValue = criterion.critValue;
                        string fromCritValueforName = criterion.Value;
                        // The incoming criterion.Value is overwritten with the names that
                        // processIdValues extracts from critValue, so its earlier content is
                        // discarded.
                        processIdValues(ref fromCritValue, ref fromCritValueforName);
                        criterion.PicklistID = fromCritValue;
                        criterion.critValue = fromCritValue;
                        criterion.Value = fromCritValueforName;
                        DateTimeDataType(criterion, fromCritValue);
                    }
                    else
                    {
                        criterion.IsUnaryOpt = false;
                        
                        // A value such as "1|A;||2|B;" splits into "1|A;" and "2|B;". If fewer
                        // than two non-empty parts remain, index 1 throws. The catch below logs it
                        // and skips the remaining criteria.
                        string[] rangeCritValues = criterion.critValue.Split(new string[] { "||" }, StringSplitOptions.RemoveEmptyEntries);
                        
                        string fromCritValue = rangeCritValues[0];
                        string fromCritValueforName = string.Empty;

                        string toCritValue = rangeCritValues[1];
                        string toCritValueforName = string.Empty;

                        processIdValues(ref fromCritValue, ref fromCritValueforName);
                        processIdValues(ref toCritValue, ref toCritValueforName);
                        
                        // The from names go to Value and the from IDs go to critValue. The to IDs
                        // go to ToValue and ToPicklistID, and the to names go to ToCritValue.
                        criterion.Value = fromCritValueforName;                     
                        criterion.critValue = fromCritValue;
                        criterion.ToValue = toCritValue;
                        criterion.ToCritValue = toCritValueforName;
                        criterion.ToPicklistID = toCritValue;
                        DateTimeDataTypeRange(criterion, fromCritValue, toCritValue);

                    }
                }

            }
            catch(Exception e)
            {
                // Logging here stops processing at the failing criterion; criteria before it keep
                // their updated fields.
                Logger.Log("Saved query API service", "", e.StackTrace, e.Message, LogType.EXCEPTION);

            }
        }

        /// <summary>
        /// Both dates end in the ';' that processIdValues appends, which is why each parse first
        /// drops the last character.
        /// </summary>
        private void DateTimeDataTypeRange(CriteriaTree criterion,string  fromCritValue,string toCritValue)
        {
            if (criterion.critType.Equals("datetime"))
            {
                if (Model.IsMobile)
                {
                    // On mobile, the empty and filled checks carry no date, so both ends are set
                    // to the current time instead of being parsed.
                    if(criterion.Operator == "isempty" || criterion.Operator == "isfilled")
                    {
                        criterion.FromDate = DateTime.Now;
                        criterion.ToDate = DateTime.Now;
                    }
                    else
                    {
                        // Mobile values include a time, parsed as "dd.MM.yyyy HH:mm:ss" with the
                        // invariant culture; any other layout throws.
                        criterion.FromDate = DateTime.ParseExact(fromCritValue.Remove(fromCritValue.Length - 1), "dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                        criterion.ToDate = DateTime.ParseExact(toCritValue.Remove(toCritValue.Length - 1), "dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                    }
                    

                }
                else
                {
                    // Outside mobile, '.' and '-' are both turned into '/' so either separator
                    // parses as "dd/MM/yyyy"; a value that includes a time fails to parse.
                    criterion.FromDate = DateTime.ParseExact(fromCritValue.Remove(fromCritValue.Length - 1).Replace(".", "/").Replace("-", "/"), "dd/MM/yyyy", CultureInfo.InvariantCulture);
                    criterion.ToDate = DateTime.ParseExact(toCritValue.Remove(toCritValue.Length - 1).Replace(".", "/").Replace("-", "/"), "dd/MM/yyyy", CultureInfo.InvariantCulture);

                }
            }

        }

        private void DateTimeDataType(CriteriaTree criterion, string fromCritValue)
        {
            if (criterion.critType == "datetime")
            {
                if (Model.IsMobile)
                {
                    {
                        if (criterion.Operator == "isempty" || criterion.Operator == "isfilled")
                        {
                            criterion.FromDate = DateTime.Now;
                        }
                        else
                        {
                            // An empty fromCritValue makes Remove(-1) throw, and the exception
                            // reaches the catch in processSavedQueryResponse.
                            criterion.FromDate = DateTime.ParseExact(fromCritValue.Remove(fromCritValue.Length - 1), "dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                        }
                    }


                }
                else if (criterion.Operator == "isempty" || criterion.Operator == "isfilled")
                {
                    // Outside mobile too, these carry no date.
                    criterion.FromDate = DateTime.Now;
                }
                else
                {
                    criterion.FromDate = DateTime.ParseExact(fromCritValue.Remove(fromCritValue.Length - 1).Replace(".", "/").Replace("-", "/"), "dd/MM/yyyy", CultureInfo.InvariantCulture);

                }
            }

        }

        /// <summary>
        /// Splits "id|name;id|name;" into separate ID and name lists, each ending in ';'. For
        /// example, "12|Alpha;34|Beta" gives critValue "12;34;" and value "Alpha;Beta;". A lone "|"
        /// entry is skipped, an entry with no '|' adds only its ID, and empty input gives two empty
        /// strings.
        /// </summary>
        private static void processIdValues( ref string critValue,  ref string value)
        {

            string[] criteriaValue = critValue.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            StringBuilder id = new StringBuilder();
            StringBuilder values = new StringBuilder();
            foreach (string critIdAndValue in criteriaValue)
            {
                if (critIdAndValue != "|")
                {
                    string[] idAndName = critIdAndValue.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);

                    id.Append(idAndName[0] + ";");
                    if (idAndName.Length > 1)
                        values.Append(idAndName[1] + ";");
                }

            }

            critValue = id.ToString();
            value = values.ToString();
        }

        /// <summary>
        /// Failed and Success are always set to opposite values.
        /// </summary>
        private void updateRequestStatus(bool isSuccess)
        {
            Model.Failed = !isSuccess;
            Model.Success = isSuccess;
        }

        #endregion -- Response Handlers

        #region Save Query

        /// <summary>
        /// Builds a new SaveQuery that copies only the data area, distance, criteria and name, so
        /// any other field is sent with its default value.
        /// </summary>
        public void UpdateEditedSaveQuery(SaveQuery saveQuery)
        {
            var saveQueryModelItem = new SaveQuery();

            saveQueryModelItem.dataAreaId = saveQuery.dataAreaId;
            saveQueryModelItem.distance = saveQuery.distance;
            saveQueryModelItem.criteriaWithOperators = saveQuery.criteriaWithOperators;

            // A non-zero ID is sent as a prefix of the name, so ID 42 with name "Shops" becomes
            // "42|Shops". Zero sends the plain name.
            if (saveQuery.queryID != 0)
            {
                saveQueryModelItem.name = saveQuery.queryID.ToString() + "|" + saveQuery.name;
            }
            else
            {
                saveQueryModelItem.name = saveQuery.name;
            }

            apiService.ExecutePost(saveQueryModelItem,(request) =>
            {
                request.Resource = "/tdapi/Queries/SaveQueryWithOperators";
            }, SaveQueryHandleResponse
                );
        }

        private void SaveQueryHandleResponse(Object param)
        {
            RestResponse restResponse = (RestResponse)param;

            // A body of "0" counts as a failure even when the status is OK; any other body with OK
            // sets Status to true.
            if (restResponse.StatusCode == HttpStatusCode.OK && restResponse.Content != "0")
            {
                Model.Status = true;
            }
            else
            {
                Model.Status = false;
            }
        }

        #endregion

      
    }
}
