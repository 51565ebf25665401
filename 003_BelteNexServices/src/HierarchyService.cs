/*
 * Requests hierarchy data (hierarchy types, company levels, continue-with groups, sub-nodes and
 * shop result lists) through an injected or shared tdapi request object and handles each reply in
 * a callback that writes into Model. Callers must set Model before responses arrive. Several
 * handlers share Model.Status, so the reply that arrives last decides its value. Result-list
 * replies are turned into ShopInfo rows in the single viewModel instance and stored in
 * CentralDataManager's ShopsData, together with the raw response and the record counts.
 */
using System;
using System.Collections.ObjectModel;
using RestSharp;
using System.Net;
using Newtonsoft.Json;
using BelteNex.ViewModels;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using BelteNex.Helpers;
using BelteNex.Services.Models;
using BelteNex.Services.ViewModels;
using BelteNex.Services.Data;
using BelteNex.Services.ModelClasses;

namespace BelteNex.Services
{
    public class HierarchyService : IHierarchyService
    {
        public HierarchiesViewModel Model { get; set; }
        private readonly APIServices.IApiRequests apiService;
        /// <summary>
        /// One instance is reused for every result-list reply: its Shops collection is replaced on
        /// each parse, and this same object is saved into ShopsData each time.
        /// </summary>
        readonly ResultListViewModel viewModel = new ResultListViewModel();

        public HierarchyService(APIServices.IApiRequests apiRequests = null)
        {
            // With no argument the shared ApiRequests.Instance is used; a supplied IApiRequests
            // handles every request this service makes.
            apiService = apiRequests ?? APIServices.ApiRequests.Instance;
        }

        public HierarchiesViewModel GetHierarchyCompanyNodes(string tdLinx, int hierarchyTypeId)
        {
            return null;
        }

        public void GetCompanySubNodes(string tdLinx, int hierarchyTypeId)
        {
            apiService.ExecuteGet(
                request =>
                {
                    // For example, tdLinx "1234" with type 2 requests
                    // "/tdapi/Hierarchies/SubNodesByHierarchy/1234/2".
                    request.Resource = "/tdapi/Hierarchies/SubNodesByHierarchy/" + tdLinx + "/" + hierarchyTypeId.ToString();
                },
                HandleGetCompanySubNode);
        }

        /// <summary>
        /// Unlike most handlers here, this one has no try/catch, so a cast, parse or null Model
        /// error propagates to whatever invoked the callback.
        /// </summary>
        private void HandleGetCompanySubNode(object response)
        {
            RestResponse restResponse = (RestResponse)response;

            if (restResponse.StatusCode == HttpStatusCode.OK)
            {
                var data = JsonConvert.DeserializeObject<HierarchiesViewModel>(restResponse.Content);
                // Items are stamped with the level and icon before either branch, so both
                // top-level and next-level lists carry them.
                ConfigureNodeItems(data);
                // A NextLevelTDLinx of "00000000" replaces the top-level Items and resets
                // LevelCount to 0, with the icon taken from Model.LevelId. Any other value only
                // fills NextLevelItems.
                if (Model.NextLevelTDLinx == "00000000")
                {
                    Model.LevelCount = 0;
                    Model.NodeIcon = string.Format("h_{0}.png", Model.LevelId);
                    Model.Items = data.Items;
                    Model.Status = true;
                }
                else
                {
                    // NextLevelItems is a new list holding the same item objects as data.Items.
                    Model.NextLevelItems = new List<HierarchiesViewModel>(data.Items);
                    Model.Status = true;
                }
            }
            else
            {
                Model.Status = false;
            }
        }

        private void ConfigureNodeItems(HierarchiesViewModel data)
        {
            // Every item gets Model.ForLevel as its level and an icon named from its own
            // CompanyTypeId, so type 3 gives "h_3.png".
            foreach (var item in data.Items)
            {
                item.LevelCount = Model.ForLevel;
                item.NodeIcon = string.Format("h_{0}.png", item.CompanyTypeId);
            }
        }

        public void GetCompanyTypeByHierarchy()
        {
            apiService.ExecuteGet(
                    request =>
                    {
                        request.Resource = "/tdapi/Hierarchies/HierarchyTypes";
                    },
                    HandleGetCompanyType);
        }

        private void HandleGetCompanyType(object response)
        {
            try
            {
                // CompanyNames is reset before the status check, so after a failed reply the list
                // is empty.
                Model.CompanyNames = new ObservableCollection<string>();

                RestResponse restResponse = (RestResponse)response;

                if (restResponse.StatusCode == HttpStatusCode.OK)
                {
                    var item = JsonConvert.DeserializeObject<HierarchiesType>(restResponse.Content);
                    Model.CompaniesType = item.Items;
                    foreach (var company in Model.CompaniesType)
                    {
                        // If several types are marked default the last one wins; if none is,
                        // CompanyName and HierarchyTypeId are left unchanged.
                        if (company.isDefault)
                        {
                            Model.CompanyName = company.TypeName;
                            Model.HierarchyTypeId = company.TypeId;
                        }
                        Model.CompanyNames.Add(company.TypeName);
                    }
                    // The status flag is set after all names are added. An exception skips it, and
                    // the flag keeps its previous value.
                    Model.CompanyType_status = true;
                }
                else
                    Model.CompanyType_status = false;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        public void GetCompanyLevelHierarchies(int CompanyTypeId)
        {
            apiService.ExecuteGet(
                    request =>
                    {
                        request.Resource = "/tdapi/Hierarchies/CompanyHierarchyLevels?typeId=" + CompanyTypeId.ToString();
                    },
                    HandleGetCompanyLevel);
        }

        private void HandleGetCompanyLevel(object response)
        {
            // CompanyLevel is emptied first, so a non-OK reply leaves it empty rather than holding
            // a previous list.
            Model.CompanyLevel = new ObservableCollection<Models.HierarchiesCompanyLevel.CompanyLevelItem>();
            RestResponse restResponse = (RestResponse)response;

            if (restResponse.StatusCode == HttpStatusCode.OK)
            {
                var item = JsonConvert.DeserializeObject<Models.HierarchiesCompanyLevel.CompanyLevelList>(restResponse.Content);
                Model.CompanyLevel = item.Items;
                // Model.Status is also written by the sub-node and data-area handlers.
                Model.Status = true;
            }
            else
                Model.Status = false;
        }

        public void GetHierarchiesContinueWith(int hierarchyTypeId)
        {
            apiService.ExecuteGet(request =>
            {
                request.Resource = "tdapi/Hierarchies/ContinueWith/" + hierarchyTypeId.ToString();
            }, HandleGetHierarchiesContinueWith);
        }

        private void HandleGetHierarchiesContinueWith(object response)
        {
            // HierachiesGroup and ContinueWithType are reset before the reply is read, so a failed
            // reply leaves both empty.
            Model.HierachiesGroup = new System.Collections.Generic.List<Models.ContinueWithItem>();
            try
            {
                Model.ContinueWithType = new ObservableCollection<string>();

                RestResponse restResponse = (RestResponse)response;

                if (restResponse.StatusCode == HttpStatusCode.OK)
                {
                    var item = JsonConvert.DeserializeObject<Models.HierarchiesContinueWith>(restResponse.Content);
                    Model.HierachiesGroup = item.items;
                    foreach (var continueWithItem in Model.HierachiesGroup)
                    {
                        Model.ContinueWithType.Add(continueWithItem.groupName);
                    }
                    Model.ContinueWith_status = true;
                }
                else
                    Model.ContinueWith_status = false;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        public void ResultListByHierarchies(ResultListByHierarchiesModel resultListByHierarchiesModel)
        {
            // The model is posted as the request body, and the reply is handled by
            // HandleGetHierarchiesResult.
            apiService.ExecutePost(resultListByHierarchiesModel,
                request =>
                {
                    request.Resource = "/tdapi/ResultLists/ResultListByHierarchy";
                },
                HandleGetHierarchiesResult);
        }

        /// <summary>
        /// StatusCode 0 means no HTTP response arrived. Any non-OK code other than 404 reports the
        /// request as failed through Result_Status.
        /// </summary>
        private void HandleGetHierarchiesResult(object response)
        {
            try
            {
                RestResponse restResponse = (RestResponse)response;

                if (restResponse.StatusCode == HttpStatusCode.OK)
                {
                    var dataResponse = JsonConvert.DeserializeObject<ModelClasses.ShopsResponse>(restResponse.Content);
                    // The raw response is saved before parsing, so it is stored even if building
                    // the shop list fails.
                    CentralDataManager.Instance.ShopsData.SaveResultList(dataResponse);
                    prepareShopsListFromResponse(dataResponse);
                    // Runs after parsing. If parsing failed partway, the collection holds only the
                    // rows added before the error.
                    CentralDataManager.Instance.ShopsData.ShopsByHierarchies = viewModel.Shops;
                    CentralDataManager.Instance.ShopsData.SaveResultListViewModel(viewModel);
                }
                else if (restResponse.StatusCode == 0)
                {
                    Model.Result_Status = false;
                }
                else if (restResponse.StatusCode == HttpStatusCode.NotFound)
                {
                    // A 404 sets NotFound_status, stores -1 as both the total and the displayed
                    // count, and marks viewModel as failed. Result_Status is left unchanged in
                    // this branch.
                    Model.NotFound_status = true;
                    CentralDataManager.Instance.ShopsData.SaveRecordNumber(-1);
                    CentralDataManager.Instance.ShopsData.SaveDisplayingCountNumber(-1);
                    updateRequestStatus(false);
                }
                else
                {
                    Model.Result_Status = false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        void updateRequestStatus(bool isSuccess)
        {
            // Failed and Success are always written as opposites.
            viewModel.Failed = !isSuccess;
            viewModel.Success = isSuccess;
        }

        void prepareShopsListFromResponse(ModelClasses.ShopsResponse dataResponse)
        {
            // The en-US culture is used only to turn coordinate cells into strings, so numeric
            // values keep "." as the decimal separator whatever the device culture.
            var neutralCult = new CultureInfo("en-US");
            try
            {
                viewModel.Shops = new ObservableCollection<ModelClasses.ShopInfo>();
                // Table[1] holds the shop rows and Table[2] holds the total. Cells are read by
                // position: 0 TDLinx, 1 name, 2 postcode, 3 city, 4 and 5 coordinates, 6 distance,
                // 7 sales area, 8 icon, 9 photo URL, 10 street and 11 type.
                for (int i = 0; i < dataResponse.Table[1].Rows.Count; i++)
                {
                    // Must run before the reads below, because the distance parse and
                    // UppercaseWords would throw on null cells.
                    ProcessShopData(dataResponse, i);

                    ExtractLatLng(dataResponse, neutralCult, i, out string lat, out string lng);

                    // Distance is parsed with the current culture, divided by 1000, rounded to two
                    // places and formatted with "N" in the installed UI culture. For example,
                    // "2500" becomes 2.5, which shows as "2.50" under en-US.
                    viewModel.Shops.Add(new ModelClasses.ShopInfo
                    {
                        TDLInx = dataResponse.Table[1].Rows[i][0].ToString(),
                        storeName = dataResponse.Table[1].Rows[i][1]?.ToString(),
                        postcode = dataResponse.Table[1].Rows[i][2]?.ToString(),
                        city = dataResponse.Table[1].Rows[i][3]?.ToString(),
                        storeLatitude = lat,
                        storeLongitude = lng,
                        distance = (dataResponse.Table[1].Rows[i][6] != null ? Math.Round(double.Parse(dataResponse.Table[1].Rows[i][6].ToString()) / 1000, 2) : 0).ToString("N", CultureInfo.InstalledUICulture),
                        salesArea = dataResponse.Table[1].Rows[i][7]?.ToString(),
                        iconType = dataResponse.Table[1].Rows[i][8]?.ToString(),
                        PhotoURL = dataResponse.Table[1].Rows[i][9]?.ToString(),
                        street = dataResponse.Table[1].Rows[i][10]?.ToString(),
                        type = UppercaseWords(dataResponse.Table[1].Rows[i][11]?.ToString())
                    });
                }

                // Counts and the success flags are written only after every row is added. An
                // exception skips them and ends in the catch instead.
                CentralDataManager.Instance.ShopsData.SaveRecordNumber(dataResponse.Table[2].TotalRecNumber);
                CentralDataManager.Instance.ShopsData.SaveDisplayingCountNumber(dataResponse.Table[1].Rows.Count);
                updateRequestStatus(true);
                Model.Result_Status = true;
            }
            catch (Exception ex)
            {
                // The error text shown to users is stored on viewModel, while Result_Status false
                // signals the failure to Model's observers.
                viewModel.ExceptionStatus = "Unexpected error. Please retry";
                Model.Result_Status = false;
                Console.WriteLine(ex.Message);
            }
        }

        static string UppercaseWords(string value)
        {
            // Lowercasing and trimming first means "SUPER MARKET " becomes "Super Market". The
            // "--" placeholder from ProcessShopData passes through unchanged, and null would
            // throw.
            value = value.ToLower().Trim();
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

        /// <summary>
        /// Replaces missing cells in place before the row is read, so parsing and UppercaseWords do
        /// not receive null.
        /// </summary>
        static void ProcessShopData(ModelClasses.ShopsResponse dataResponse, int i)
        {
            // Missing coordinates, distance and icon become "0", so a shop without a position gets
            // "0" coordinates and a distance of 0.
            if (dataResponse.Table[1].Rows[i][4] == null) { dataResponse.Table[1].Rows[i][4] = "0"; }

            if (dataResponse.Table[1].Rows[i][5] == null) { dataResponse.Table[1].Rows[i][5] = "0"; }

            if (dataResponse.Table[1].Rows[i][6] == null) { dataResponse.Table[1].Rows[i][6] = "0"; }

            if (dataResponse.Table[1].Rows[i][3] == null) { dataResponse.Table[1].Rows[i][3] = "0"; }

            if (dataResponse.Table[1].Rows[i][8] == null) { dataResponse.Table[1].Rows[i][8] = "0"; }
            if (dataResponse.Table[1].Rows[i][9] == null || dataResponse.Table[1].Rows[i][9].ToString() == "") { dataResponse.Table[1].Rows[i][9] = ""; }
            if (dataResponse.Table[1].Rows[i][7] == null) { dataResponse.Table[1].Rows[i][7] = "No sales area"; }

            if (dataResponse.Table[1].Rows[i][11] == null || dataResponse.Table[1].Rows[i][11].ToString() == "") { dataResponse.Table[1].Rows[i][11] = "--"; }
        }

        /// <summary>
        /// ProcessShopData has already replaced null coordinate cells with "0" by the time this is
        /// called, so a missing coordinate comes out as "0".
        /// </summary>
        static void ExtractLatLng(ModelClasses.ShopsResponse dataResponse, CultureInfo neutralCult, int i, out string lat, out string lng)
        {
            lat = "";
            lng = "";
            if (dataResponse.Table[1].Rows[i][4] != null)
                lat = Convert.ToString(dataResponse.Table[1].Rows[i][4], neutralCult);

            if (dataResponse.Table[1].Rows[i][5] != null)
                lng = Convert.ToString(dataResponse.Table[1].Rows[i][5], neutralCult);
        }

        public async Task ResetDataArea()
        {
            apiService.ExecutePost(null, request =>
            {
                // The route ends with MySettings.DataAreaInfo, no body is posted, and the reply
                // only sets Model.Status.
                request.Resource = "/tdapi/Settings/SetDataArea/" + MySettings.DataAreaInfo;
            }, HandleSetDataAreaID);
        }

        private void HandleSetDataAreaID(object response)
        {
            RestResponse restResponse = (RestResponse)response;

            if (restResponse.StatusCode == HttpStatusCode.OK)
            {
                Model.Status = true;
            }
            else
                Model.Status = false;
        }

        public class GetdataAreaModel
        {
            public string DataAreaId { get; set; }
            public string DataAreaValue { get; set; }
        }
    }
}
