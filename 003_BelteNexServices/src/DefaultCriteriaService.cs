/*
 * Fetches the default search criteria for the current data area, joins them with the operators
 * from the stored settings, and replaces ShopsData.DefaultCriteria with the result. The view model
 * is optional. The IApiRequests constructor leaves it null, while the view-model constructor
 * chains to that constructor with null and so uses the shared ApiRequests.Instance.
 */
using RestSharp;
using System.Collections.Generic;
using BelteNex.Services.APIServices;
using BelteNex.Services.Data;
using BelteNex.Services.Models;
using BelteNex.Services.ViewModels;

using Newtonsoft.Json;
using System.Linq;
using BelteNex.Helpers;

namespace BelteNex.Services
{
    public class DefaultCriteriaService : IDefaultCriteriaService
    {
        private readonly DefaultCriteriaViewModel defCriteriaViewModel;
        private readonly IApiRequests apiService;
         
        /// <summary>
        /// This constructor leaves defCriteriaViewModel null, so the response handler only stores
        /// the criteria and reports no status.
        /// </summary>
        public DefaultCriteriaService(IApiRequests apiRequests)
        {
            // A null argument selects the shared ApiRequests.Instance.
            apiService = apiRequests ?? ApiRequests.Instance;
        }

        public void GetDefaultCriteriaList()
        {
            apiService.ExecuteGet((request) =>
            {
                request.Resource = "/tdapi/Search/DefaultCriteria/"+ MySettings.DataAreaInfo;
            }, HandleCriteriaResponse);
        }

        void HandleCriteriaResponse(object response)
        {
            var res = (RestResponse)response;

            if (res.StatusCode == System.Net.HttpStatusCode.OK)
            {
                var items = JsonConvert.DeserializeObject<List<DefaultCriteria>>(res.Content);
                List<DefaultCriteria> newDefaultCriteriaList;
                var settingDataManager = CentralDataManager.Instance.SettingsData;
                var operators = settingDataManager.GetSettings().Operators;
                // Inner join: a criterion whose critType has no operator entry is dropped, and the
                // results are ordered by critId. OperatorValue starts as the first operator's
                // name, so every matched oplist must be non-empty; the handler has no try/catch,
                // so such errors propagate.
                newDefaultCriteriaList = new List<DefaultCriteria>(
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

                // The list is stored even without a view model; only the status report is skipped.
                if (defCriteriaViewModel != null)
                    defCriteriaViewModel.Status = true;
            }
            else
            {
                if (defCriteriaViewModel != null)
                    defCriteriaViewModel.Status = false;
            }
        }

        /// <summary>
        /// This constructor sets the view model and uses the shared API client.
        /// </summary>
        public DefaultCriteriaService(DefaultCriteriaViewModel defaultCriteriaViewModel) : this((IApiRequests)null)
        {
            // Assigned after the chained constructor has already set apiService.
            this.defCriteriaViewModel = defaultCriteriaViewModel;
        }
    }
}
