/*
 * Sends settings-related REST requests through an injected or shared API requester and turns each
 * response into state on a view model and on shared app stores. Each public method sets the
 * request path in a callback and names a private handler. That handler casts the response to
 * IRestResponse, checks the HTTP status, parses the JSON with Newtonsoft and sets data and status
 * flags on Model. Most handlers write to Model without a null check, so it must be assigned before
 * their responses arrive. LoadSettings starts a chain of settings, then data areas, then default
 * criteria. Repeated GetMorePickList calls share MappingIconList and AutoCompletePickList between
 * pages.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using RestSharp;
using Newtonsoft.Json;
using BelteNex.Services.APIServices;
using BelteNex.Services.Data;
using BelteNex.Services.ModelClasses;
using BelteNex.Services.Models;
using BelteNex.Services.ViewModels;
using BelteNex.ModelClasses;
using BelteNex.Helpers;



namespace BelteNex.Services
{
    /// <summary>
    /// The only instance state is the onLoaded callback, the API requester and the Model that every
    /// handler reports into.
    /// </summary>
    public class SettingsService : ISettingsService
    {
        /// <summary>
        /// LoadSettings stores this, and HandleSettingsResponse invokes it only on a page-name
        /// match. A later LoadSettings call replaces it.
        /// </summary>
        private Action onLoaded;
        private readonly IApiRequests apiService;
        /// <summary>
        /// Assigned by the caller. Handlers read and overwrite its collections and flags, so one
        /// Model is shared by all requests issued through this instance.
        /// </summary>
        public SettingsViewModel Model { get; set; }

        public SettingsService(IApiRequests apiRequests= null)
        {
            // Without an argument the shared ApiRequests.Instance is used, so all such services
            // send through the same requester.
            apiService = apiRequests == null ? ApiRequests.Instance : apiRequests;
        }

        #region API for Legend Settings in Profile setting
        //Api call method for get legend fields from API.
        public void GetLegendField(string dataAreaId)
        {
            // The response is handled by HandleLegendField, which fills Model.LegendcriteriaNames.
            apiService.ExecuteGet(request =>
            {
                request.Resource = "/tdapi/Settings/Fields4MapLegend/" + "/" + dataAreaId;
            }, HandleLegendField);
        }

        private void HandleLegendField(object response)
        {
            try
            {
                // A response that is not an IRestResponse throws here and ends in the catch block
                // below.
                var restResponse = (IRestResponse)response;
                if (restResponse.StatusCode == HttpStatusCode.OK)
                {
                    var criteriaTree = JsonConvert.DeserializeObject<ObservableCollection<CriteriaTree>>(restResponse.Content);
                    // Self-join on the flat list. Each non-selectable row G is a group header, and
                    // each row C whose parentCritId equals G.critId becomes an item under it.
                    // Example: header {critId 5, critName "shop type"} and child {parentCritId 5,
                    // sort 2} give an item with groupID 5 and groupTitle "Shop Type". Children
                    // whose parent is selectable or missing are dropped. Items are ordered by the
                    // child's sort across all groups.
                    Model.LegendcriteriaNames = new ObservableCollection<CriteriaTree>(from G in criteriaTree
                                                                                       join C in criteriaTree on G.critId equals C.parentCritId
                                                                                       where !G.isSelectable
                                                                                       orderby C.sort
                                                                                       select new CriteriaTree
                                                                                       {
                                                                                           // Equal to the header's critId because of the join
                                                                                           // condition.
                                                                                           groupID = C.parentCritId,
                                                                                           groupTitle = UppercaseWords(G.critName),
                                                                                           critName = C.critName,
                                                                                           critType = C.critType,
                                                                                           critId = C.critId,
                                                                                           parentCritId = C.parentCritId,
                                                                                           isDropDown = C.isDropDown,
                                                                                           isAjax = C.isAjax,
                                                                                           isSelectable = C.isSelectable,
                                                                                           sort = C.sort,
                                                                                           Value = "",

                                                                                       });

                    Model.LegendStatus = true;

                }
                else
                {
                    // Only status 0 with exactly this message counts as a timeout. Other non-404
                    // failures leave ExceptionStatus as it was.
                    if (restResponse.StatusCode == 0 && restResponse.ErrorMessage.Equals("The request timed-out."))
                    {
                        Model.ExceptionStatus = "Server is taking more time, please retry!";
                    }
                    else if (restResponse.StatusCode == HttpStatusCode.NotFound)
                    {
                        Model.ExceptionStatus = "No data!";
                    }
                    Model.LegendStatus = false;
                }
                // Runs after either branch, including the success path.
                Logger.Log(ToString(), " ", restResponse.ErrorException?.ToString(), restResponse.ResponseUri.ToString(), LogType.EXCEPTION);

            }
            catch (Exception ex)
            {
                // On an exception LegendStatus keeps its previous value.
                Console.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// Only a lowercase character right after a space character is raised. Tabs and other
        /// separators are ignored. Example: "shop type" becomes "Shop Type", and "mcDonald" stays
        /// "McDonald". An empty string returns empty. A null value throws, which the caller's catch
        /// block receives.
        /// </summary>
        private static string UppercaseWords(string value) //capitalizes the first letter of each word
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
                // Looks at the previous character, so a run of spaces only affects the first
                // letter after it.
                if (array[i - 1] == ' ')
                {

                    if (char.IsLower(array[i]))
                    {
                        array[i] = char.ToUpper(array[i]);
                    }
                }
            }
            // The input string is left unchanged because the work is done on a copy of its
            // characters.
            return new string(array);
        }

        //Api method for post call for selecting the selectedfields from listview and map icon in API.
        public void PostLegendField(string critId)
        {

            // No body is posted; the criterion id travels in the path. The result only sets
            // PostLegendStatus.
            apiService.ExecutePost(null, request =>
            {
                request.Resource = "/tdapi/Settings/PutField4MapLegend/" + critId;
            }, HandlePostLegendField);
        }
        //Api call for post lengend values API.
        private void HandlePostLegendField(object response)
        {
            try
            {
                var restResponse = (IRestResponse)response;
                if (restResponse.StatusCode == HttpStatusCode.OK)
                {
                    Model.PostLegendStatus = true;
                }
                else
                {
                    // A failed save clears the legend post flag left by an earlier success, then the
                    // general status flag.
                    Model.PostLegendStatus = false;
                    if (restResponse.StatusCode == 0 && restResponse.ErrorMessage.Equals("The request timed-out."))
                    {
                        Model.ExceptionStatus = "Server is taking more time, please retry!";

                    }
                    else if (restResponse.StatusCode == HttpStatusCode.NotFound)
                    {
                        Model.ExceptionStatus = "No data!";
                    }
                    // A failed post also clears the general Status flag that HandleSetIconOnField
                    // sets.
                    Model.Status = false;
                    Logger.Log(ToString(), " ", restResponse.ErrorException?.ToString(), restResponse.ResponseUri.ToString(), LogType.EXCEPTION);
                }
            }

            catch (Exception ex)
            {
                // An exception leaves every flag as it was.
                Console.WriteLine(ex.Message);
            }
        }
        //Api call for get picklist value in profile settings.
        public void GetPickList(string CriterId, string DataAreaId)
        {
            apiService.ExecuteGet(request => {
                // The response replaces Model.MappingIconList, which GetMorePickList later clears
                // and extends.
                request.Resource = "/tdapi/PickLists/PickList/" + "/" + CriterId + "/" + DataAreaId;

            }, HandleGetPicklist);
        }

        private void HandleGetPicklist(object response)
        {
            try
            {
                var restResponse = (IRestResponse)response;
                if (restResponse.StatusCode == HttpStatusCode.OK)
                {
                    var pickList = JsonConvert.DeserializeObject<ObservableCollection<PickListRecord>>(restResponse.Content);
                    Model.MappingIconList = pickList;
                    Model.GetApiStatus = true;
                }
                else if (restResponse.StatusCode == HttpStatusCode.NotFound)
                {
                    Model.GetApiStatus = false;
                    // Only the 404 path logs. Other failure statuses just clear the flag.
                    Logger.Log(ToString(), " ", restResponse.ErrorException?.ToString(), restResponse.ResponseUri.ToString(), LogType.EXCEPTION);

                }
                else
                {
                    Model.GetApiStatus = false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                // Unlike most handlers, an exception here also reports failure through
                // GetApiStatus.
                Model.GetApiStatus = false;
            }
        }
        //Api call for save the selected fields from for listview.
        public void SaveFieldsAndIconsMapping(string criteriaId, List<SetIconModel> mappingIconList)
        {
            // The mapping list is posted as the request body, with the criterion id in the path.
            apiService.ExecutePost(mappingIconList, request =>

            {
                request.Resource = "/tdapi/Settings/SetIcon4Criteria/" + criteriaId;
            }, HandleSetIconOnField);
        }
        //Api call for set the icons on selected fields.
        private void HandleSetIconOnField(object response)
        {
            try
            {
                var restResponse = (IRestResponse)response;
                if (restResponse.StatusCode == HttpStatusCode.OK)
                {
                    // This shares Status with the legend post, so the last response to arrive
                    // decides its value.
                    Model.Status = true;

                }
                else
                {
                    Model.Status = false;
                    Logger.Log(ToString(), " ", restResponse.ErrorException?.ToString(), restResponse.ResponseUri.ToString(), LogType.EXCEPTION);

                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        #endregion
        #region API METHODS
        /// <summary>
        /// The callback is stored before the request is sent, so the handler can find it when the
        /// response comes in.
        /// </summary>
        public async void LoadSettings(Action onLoaded= null)
        {
            this.onLoaded = onLoaded;
            apiService.ExecuteGet(request =>
            {
                request.Resource = "/tdapi/Settings/V1/Settings";
            }, HandleSettingsResponse);
        }

        private void HandleSettingsResponse(object response)
        {
            try
            {
                var restResponse = (IRestResponse)response;
                if (restResponse.StatusCode == HttpStatusCode.OK)
                {
                    // The parsed settings are stored in SettingsData first. The data-area and
                    // criteria handlers later read them back through GetSettings.
                    var settings = JsonConvert.DeserializeObject<SettingsResponse>(restResponse.Content);
                    CentralDataManager.Instance.SettingsData.SaveSettings(settings);
                    // The language value is kept in application properties under
                    // "CurrentLanguageShort" and saved.
                    Globals.ApplicationProperties["CurrentLanguageShort"] = settings.languageVal;
                    Globals.SavePropertiesAsync();
                    CentralDataManager.Instance.SettingsData.SaveSettingsSuccessFul(true);
                    MySettings.TDUserSettingsData = settings;
                    Console.WriteLine("API Output Time: /tdapi/Settings/V1/Settings" + DateTime.Now.ToString());
                    AppConstants.SettingsResponse = true;
                    CentralDataManager.Instance.SettingsData.SaveIsDataLoaded(true);
                    // The data-area fetch, the callback and settingsStatus happen only for these
                    // two page names. On other pages onLoaded is never invoked.
                    if (CentralDataManager.Instance.ShopsData.GetPageName() == "MasterDataService" || CentralDataManager.Instance.ShopsData.GetPageName() == "Hierarchies")
                    {
                        // Starts the second link of the chain. HandleDataAreaResponse then starts
                        // the default-criteria fetch.
                        InitDataAreaFetch();
                        // Runs once InitDataAreaFetch has issued its request. Whether the data
                        // areas have arrived by then depends on how ExecuteGet delivers responses.
                        onLoaded?.Invoke();
                        if (Model != null)
                            Model.settingsStatus = true;

                    }
                }
                else
                {
                    Logger.Log(ToString(), " ", restResponse.ErrorException?.ToString(), restResponse.ResponseUri.ToString(), LogType.EXCEPTION);
                    // Model is null-checked here because LoadSettings can run with no view model
                    // assigned.
                    if (Model != null)
                        Model.Status = false;
                }
            }
            catch (Exception ex)
            {
                if (Model != null)
                    Model.Status = false;

                Console.WriteLine(ex.Message);
            }
        }

        public void PostSetting(string country, string language, int distance4ShopsNearMe)
        {
            // An anonymous object whose property names come from the parameter names. It is posted
            // as the request body.
            var obj = new { country, language, distance4ShopsNearMe };

            apiService.ExecutePost(obj, request =>

            {
                request.Resource = "/tdapi/Settings/SetSettings";
            }, HandleSaveSetting);
        }

        private void HandleSaveSetting(object response)
        {
            // There is no try block here, so a failed cast or a null Model throws out of the
            // handler.
            var restResponse = (IRestResponse)response;
            if (restResponse.StatusCode == HttpStatusCode.OK)
            {
                Model.ApiCallStatus = true;
            }
            else
            {
                Model.ApiCallStatus = false;
                Logger.Log(ToString(), " ", restResponse.ErrorException?.ToString(), restResponse.ResponseUri.ToString(), LogType.EXCEPTION);
            }
        }
        /// <summary>
        /// Fetch Icon Value based on ID
        /// </summary>
        /// <param name="criteriaId"></param>
        //Api call for get icons of the selected fields in the profile settings.
        public void GetIconForCriteria(string criteriaId)
        {
            apiService.ExecuteGet(request =>
            {
                // The criterion id goes in as a query-string value, appended as given.
                request.Resource = "/tdapi/Settings/GetIcon4Criteria?CritId=" + criteriaId;
            }, HandleGetIconForCriteria);
        }

        private void HandleGetIconForCriteria(object response)
        {
            try
            {
                var restResponse = (IRestResponse)response;
                if (restResponse.StatusCode == HttpStatusCode.OK)
                {
                    var legendList = JsonConvert.DeserializeObject<ObservableCollection<GetlegendlistModel>>(restResponse.Content);
                    // An empty list sets EmptyData and returns early. GetMappingIconList,
                    // LegendFieldsData and StatusVal keep their earlier values.
                    if (legendList.Count == 0)
                    {
                        Model.EmptyData = true;
                        return;
                    }
                    Model.GetMappingIconList = legendList;
                    // Rebuilt from scratch on each successful response.
                    Model.LegendFieldsData = new ObservableCollection<PickListOfRecord>();
                    if (Model.GetMappingIconList != null)
                    {
                        var index = 0;
                        foreach (var item in Model.GetMappingIconList)
                        {
                            // The index is the item's position in the response, and it becomes the
                            // row id.
                            AddLegendField(index, item);
                            index++;
                        }
                        // TempList rows are laid over the freshly built rows.
                        OutputItems();
                    }
                    Model.StatusVal = true;
                }
                else if (restResponse.StatusCode == HttpStatusCode.NotFound)
                {
                    Model.StatusVal = false;
                }

                else
                {
                    // Any status other than OK or 404 counts as a server error.
                    Model.ServerError = true;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        private void AddLegendField(int index, GetlegendlistModel item)
        {
            // An empty Image gets the default pin. A null Image takes the else branch, and
            // concatenation turns it into "pin_b.png" or "Pin_b.png".
            if (item.Image == "")
            {
                Model.LegendFieldsData.Add(new PickListOfRecord
                {
                    id = index,
                    picklistValue = item.CritValue,
                    MappingIcon = MappingIconWithoutImageName()
                });
            }
            else
            {
                Model.LegendFieldsData.Add(new PickListOfRecord
                {
                    id = index,
                    picklistValue = item.CritValue,
                    MappingIcon = MappingIconWithImageName(item.Image)
                });
            }
        }

        private void OutputItems()
        {
            // TempList must be non-null here. An empty TempList leaves the rows as built.
            if (Model.TempList.Count > 0)
            {
                ModelOutputAddition();
            }
        }

        private void ModelOutputAddition()
        {
            foreach (var item in Model.TempList)
            {
                // The row with the same value is removed, and a new row with TempList's icon is
                // added at the end with id left at its default. With no match, Remove gets null,
                // removes nothing and the row is simply appended.
                var existingRow = Model.LegendFieldsData.FirstOrDefault(F => F.picklistValue.Equals(item.picklistValue));
                Model.LegendFieldsData.Remove(existingRow);
                Model.LegendFieldsData.Add(new PickListOfRecord
                {
                    picklistValue = item.picklistValue,
                    MappingIcon = item.MappingIcon
                });
            }
        }

        private string MappingIconWithoutImageName()
        {
            string MapImage;
            // iOS file names start with "Pin_" and other platforms with "pin_"; the rest of the
            // name is the same.
            if (Globals.RuntimePlatform == "iOS")
            {
                MapImage = "Pin_00b.png";
            }
            else
                MapImage = "pin_00b.png";
            return MapImage;
        }

        private string MappingIconWithImageName(string imageName)
        {
            string MapImage;
            if (Globals.RuntimePlatform == "iOS")
            {
                // Example: imageName "07" gives "Pin_07b.png" on iOS and "pin_07b.png" elsewhere.
                MapImage = "Pin_" + imageName + "b.png";
            }
            else
                MapImage = "pin_" + imageName + "b.png";
            return MapImage;
        }

        /// <summary>
        /// fetch picklist data
        /// </summary>
        /// <param name="criteriaID"></param>
        /// <param name="searchstr"></param>
        /// <param name="start"></param>
        /// <param name="limit"></param>
        /// <param name="dataAreaID"></param>
        public void GetMorePickList(string criteriaID, string searchstr, int start, int limit, string dataAreaID)
        {
            // The pair start 1 and limit 50 is treated as the first page. It clears the earlier
            // results and shows the loader.
            if (start == 1 && limit == 50)
            {
                Model.MappingIconList.Clear();
                Model.MoreLoader = true;
            }
            // For limits above 51 the start becomes limit minus 50. Example: limit 100 gives start
            // 50. Limits of 51 or less keep the given start.
            if (limit > 51)
            {
                start = limit - 50;
            }
            // Whatever the caller passed, 49 records are requested per page.
            limit = 49;
            // Only the search text is URL-escaped; the other segments are inserted as given. A
            // null search string throws from EscapeDataString.
            var Url = string.Format("/tdapi/PickLists/AutoCompleteResults/{0}/{1}/{2}/{3}/{4}", criteriaID, Uri.EscapeDataString(searchstr), start, limit, dataAreaID);

            apiService.ExecuteGet(request =>
            {
                request.Resource = Url;
            }, HandleGetMorePickList);

        }

        private void HandleGetMorePickList(object response)
        {
            try
            {
                var restResponse = (IRestResponse)response;
                if (restResponse.StatusCode == HttpStatusCode.OK)
                {
                    var getPickList = JsonConvert.DeserializeObject<ObservableCollection<PickListRecord>>(restResponse.Content);

                    // The page is merged unless both the current list and the page are empty.
                    if (Model.MappingIconList.Count > 0 || getPickList.Count != 0)
                    {
                        MergePickListPage(getPickList);
                    }
                    if (Model.AutoCompletePickList == null)
                    {
                        Model.AutoCompletePickList = new ObservableCollection<PickListOfRecord>();
                    }
                    // An empty page after earlier results ends paging. It clears the list, sets
                    // NomoreData and hides the loader.
                    if (getPickList.Count == 0 && Model.AutoCompletePickList.Count != 0)
                    {
                        Model.MappingIconList.Clear();
                        Model.NomoreData = true;
                        Model.GetmoreStatus = false;
                        Model.MoreLoader = false;
                        ModelToastMessage();
                        return;
                    }
                    // An empty page with no earlier autocomplete results ends paging without
                    // setting NomoreData.
                    if (getPickList.Count == 0)
                    {
                        Model.GetmoreStatus = false;
                        Model.MoreLoader = false;
                        ModelToastMessage();
                        return;
                    }
                    if (Model.MappingIconList != null)
                    {
                        // The autocomplete list is rebuilt from the whole merged list on every
                        // page, not just the new records.
                        Model.AutoCompletePickList.Clear();
                        ModelPickList();
                        Model.GetmoreStatus = true;
                        LoadMoreValue(getPickList);
                    }
                }

                else
                {
                    // Any non-OK status ends paging and clears the toast flag.
                    Model.NomoreData = true;
                    Model.ToastmsgFlg = false;
                    Logger.Log(ToString(), " ", restResponse.ErrorException?.ToString(), restResponse.ResponseUri.ToString(), LogType.EXCEPTION);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// The loop variable is unused. The index walks 0 to Count-1, so each entry is read once by
        /// position.
        /// </summary>
        private void ModelPickList()
        {
            var index = 0;
            foreach (var item in Model.MappingIconList)
            {
                index = AddAutoCompleteItem(index);
            }
        }

        private void LoadMoreValue(ObservableCollection<PickListRecord> getPickList)
        {
            // A page of exactly one record leaves MoreLoader as it was. Any other count shows the
            // loader.
            if (getPickList.Count != 1)
            {
                Model.MoreLoader = true;
            }
        }

        /// <summary>
        /// The index advances past every value, so an empty value is left out and the later ones
        /// still follow; ids match list positions.
        /// </summary>
        private int AddAutoCompleteItem(int index)
        {
            // A null value is not equal to "" and is added.
            if (Model.MappingIconList[index].picklistValue != "")
            {
                Model.AutoCompletePickList.Add(new PickListOfRecord
                {
                    id = index,
                    picklistValue = Model.MappingIconList[index].picklistValue,
                    MappingIcon = MappingIconWithoutImageName()
                });
            }
            index++;
            return index;
        }

        private void ModelToastMessage()
        {
            // This only ever clears the flag; it never sets it.
            if (Model.ToastmsgFlg)
            {
                Model.ToastmsgFlg = false;
            }
        }

        private void MergePickListPage(ObservableCollection<PickListRecord> getPickList)
        {
            // When the list is empty and the page is exactly the 49 records asked for, the page
            // collection itself becomes the list. In every other case its records are copied in.
            if (Model.MappingIconList.Count == 0 && getPickList.Count == 49)
            {
                Model.MappingIconList = getPickList;
            }
            else
            {
                AppendPickListRecords(getPickList);
            }
        }

        private void AppendPickListRecords(ObservableCollection<PickListRecord> getPickList)
        {
            foreach (var item in getPickList)
            {
                // Only the id and the value are copied into the new records.
                Model.MappingIconList.Add(new PickListRecord
                {
                    picklistId = item.picklistId,
                    picklistValue = item.picklistValue
                });
            }
        }

        /// <summary>
        /// Public, so it can also be called outside the LoadSettings chain.
        /// </summary>
        public void InitDataAreaFetch()
        {

            apiService.ExecuteGet(request =>
            {
                request.Resource = "/tdapi/PickLists/DataAreas";
            }, HandleDataAreaResponse);
        }
        private void InitDefaultCriteriaFetch()
        {

            apiService.ExecuteGet(request =>
            {
                // Reads MySettings.DataAreaInfo, which HandleDataAreaResponse sets just before it
                // calls this.
                request.Resource = "/tdapi/Search/DefaultCriteria/" + MySettings.DataAreaInfo;
            }, HandleCriteriaResponse);
        }

        private void HandleDataAreaResponse(object response)
        {
            var restResponse = (IRestResponse)response;
            if (restResponse.StatusCode == HttpStatusCode.OK)
            {
                // A null or empty list stores nothing and does not start the criteria fetch, so
                // DefaultCriteria keeps its earlier value.
                var dataAreas = JsonConvert.DeserializeObject<List<DataAreas>>(restResponse.Content);
                if (dataAreas != null && dataAreas.Count > 0)
                {
                    CentralDataManager.Instance.SettingsData.SaveDataAreasList(dataAreas);
                    var RootSettings = CentralDataManager.Instance.SettingsData.GetSettings();
                    // Picks the first data area whose id contains the stored settings value; with
                    // no match, the first data area of the list.
                    var data = dataAreas.Where(x => x.dataAreaId.Contains(RootSettings.dataAreaVal)).DefaultIfEmpty(dataAreas[0]).ToList();
                    MySettings.DataAreaInfo = data[0].dataAreaId;
                    // The chosen id is also kept in application properties under "dataAreaId".
                    Globals.ApplicationProperties["dataAreaId"] = MySettings.DataAreaInfo;
                    Console.WriteLine("API Output Time: /tdapi/PickLists/DataAreas" + DateTime.Now.ToString());
                    InitDefaultCriteriaFetch();
                }
            }
        }

        private void HandleCriteriaResponse(object response)
        {
            var restResponse = (IRestResponse)response;
            if (restResponse.StatusCode == HttpStatusCode.OK)
            {
                Console.WriteLine("API Output Time: /tdapi/Search/DefaultCriteria/" + DateTime.Now.ToString());
                var criteria = JsonConvert.DeserializeObject<List<DefaultCriteria>>(restResponse.Content);
                var operators = CentralDataManager.Instance.SettingsData.GetSettings().Operators;
                // Joins each criterion to the operator entries whose DataType equals its critType.
                // Criteria with no matching type are dropped, and a criterion matching several
                // entries appears once per match. The default operator is the first in oplist, so
                // each matched oplist must be non-empty.
                var DefaultCriteriaFormat = new List<DefaultCriteria>((from G in criteria
                                                                      join OP in operators on G.critType equals OP.DataType
                                                                      orderby G.critId
                                                                      select new { G, OP })
                        .Select(x => new DefaultCriteria
                        {
                            critName = x.G.critName,
                            critType = x.G.critType,
                            critId = x.G.critId,
                            isDropDown = x.G.isDropDown,
                            isAjax = x.G.isAjax,
                            oplist = x.OP.oplist,
                            OperatorValue = x.OP.oplist[0].OperatorName
                        }));
                // Replaces the shared list as a whole rather than merging into it.
                CentralDataManager.Instance.ShopsData.DefaultCriteria = DefaultCriteriaFormat;

            }
        }
        public void ClearIconForCriteria(string criteriaId)
        {
            apiService.ExecuteGet(request =>
            {
                // Clearing is requested with a GET, with the id in the path.
                request.Resource = "/tdapi/Settings/ClearIcon4Criteria/" + criteriaId;
            }, HandleClearIconForCriteria);
        }

        private void HandleClearIconForCriteria(object response)
        {
            var restResponse = (IRestResponse)response;
            if (restResponse.StatusCode == HttpStatusCode.OK)
            {
                Model.ClearIconApiStatus = true;
            }
            else
            {
                // Any status other than OK reports failure, and nothing is logged.
                Model.ClearIconApiStatus = false;

            }
        }

        #endregion
    }
}
