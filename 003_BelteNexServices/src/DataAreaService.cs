/*
 * Fetches the default search criteria for the current data area and switches the server-side data
 * area, reporting each outcome through flags on the DataAreaViewModel given to the constructor.
 * The criteria reply is joined with the operators held in the stored settings, and the result
 * replaces ShopsData.DefaultCriteria. A successful data-area switch then reloads settings through
 * the settings service.
 */
using RestSharp;
using System.Collections.Generic;
using System.Linq;
using BelteNex.Helpers;
using BelteNex.Services.APIServices;
using BelteNex.Services.Data;
using BelteNex.Services.Models;
using BelteNex.Services.ViewModels;
using Newtonsoft.Json;

namespace BelteNex.Services
{
    public class DataAreaService : IDataAreaService
    {
        private readonly IApiRequests apiService;
       
        readonly DataAreaViewModel _dataAreaViewModel;
        public DataAreaService(DataAreaViewModel dataAreaViewModel, IApiRequests apiRequests = null)
        {
            // A null apiRequests falls back to the shared ApiRequests.Instance.
            apiService = apiRequests ?? ApiRequests.Instance;
             _dataAreaViewModel = dataAreaViewModel;
        }

        public void GetDefaultCriteria()
        {
            apiService.ExecuteGet((request) =>
            {
                request.Resource = "/tdapi/Search/DefaultCriteria/"+MySettings.DataAreaInfo;
            }, HandleCriteriaResponse);
        }

        void HandleCriteriaResponse(object response)
        {
            var res = (RestResponse)response;

            // There is no try/catch here, so a failed cast, a parse error or an empty operator
            // list propagates to whatever invoked the handler.
            if (res.StatusCode == System.Net.HttpStatusCode.OK) 
            {
                var items = JsonConvert.DeserializeObject<List<DefaultCriteria>>(res.Content);
                var settingDataManager = CentralDataManager.Instance.SettingsData;
                var operators = settingDataManager.GetSettings().Operators;
                // Inner join on critType and DataType: a criterion with no operator entry for its
                // type is dropped, and one that matches several entries appears once per entry.
                // OperatorValue starts as the first operator's name, so each matched oplist must
                // hold at least one operator.
                List<DefaultCriteria> newDefaultCriteriaList = new List<DefaultCriteria>(
                            (from G in items
                             join OP in operators on G.critType equals OP.DataType
                             orderby G.critId
                             select new { G, OP }).Select(c => new DefaultCriteria
                             {
                                 critName = c.G.critName,
                                 critType = c.G.critType,
                                 critId = c.G.critId,
                                 isDropDown = c.G.isDropDown,
                                 isAjax = c.G.isAjax,
                                 oplist = c.OP.oplist,
                                 OperatorValue = c.OP.oplist[0].OperatorName
                             }).ToList());

                CentralDataManager.Instance.ShopsData.DefaultCriteria = newDefaultCriteriaList;

                // Set only after DefaultCriteria has been replaced, so a true flag means the new
                // list is in place.
                _dataAreaViewModel.DefCriteriaStaus = true;
            }
            else
            {
                _dataAreaViewModel.DefCriteriaStaus = false;
            }
        }

        public void UpdateDataArea(string dataAreaID)
        {
            // No body is posted; the data area is sent only in the path.
            apiService.ExecutePost(null , (request) =>
            {
                request.Resource = "/tdapi/Settings/SetDataArea/"+ dataAreaID;
            }, HandleUpdatedDataAreaResponse);
        }

        void HandleUpdatedDataAreaResponse(object response)
        {
            var res = (RestResponse)response;

            if (res.StatusCode == System.Net.HttpStatusCode.OK)
            {
                // Status is set before the settings reload starts.
                _dataAreaViewModel.Status = true;
                ServiceFactory.CreateSettingsService().LoadSettings();
            }
            else
            {
                _dataAreaViewModel.Status = false;
            }
        }
    }
}
