/*
 * Posts an outlet's own-field values and records whether the save succeeded. PostOwnDataByTDLinx
 * sends the given object as the body of a POST to the own-fields endpoint, with the path built
 * from Model.TDLinx by ConfigurePostRequest. HandleSaveResponse sets Model.Status and, on success
 * or on an exception, the OwnDataSyncStatus of OfflineModel.
 */
using System;
using System.Net;
using RestSharp;
using Newtonsoft.Json;
using BelteNex.Services.Models;
using BelteNex.Services.ViewModels;
using BelteNex.Services.APIServices;

namespace BelteNex.Services
{
    public class OwnFieldService : IEditOwnService
    {
        public OfflineViewModel offVModel { get; set; }

        #region Data
        public OwnFieldsViewModel Model { get; set; }
        /// <summary>
        /// Starts as a fresh instance, so the null checks below only matter if a caller sets it to
        /// null.
        /// </summary>
        public OfflineViewModel OfflineModel { get; set; } = new OfflineViewModel();
        private readonly IApiRequests apiService;
        #endregion

        #region Class
        public OwnFieldService(OwnFieldsViewModel model, OfflineViewModel offlineVm, IApiRequests apiRequests = null)
        {
            Model = model;
            offVModel = offlineVm;
            apiService = apiRequests ?? ApiRequests.Instance;
        }

        #endregion

        #region Impl
        public void PostOwnDataByTDLinx(object obj)
        {
            apiService.ExecutePost(obj, ConfigurePostRequest, HandleSaveResponse);
        }


        #endregion

        #region Handle Responses

        private void HandleSaveResponse(object response)
        {
            try {
            var restResponse = (RestResponse)response;
            if (restResponse.StatusCode == HttpStatusCode.OK)
            {
                Model.Status = true;
                if (OfflineModel != null)
                {
   
                    OfflineModel.OwnDataSyncStatus = true;
                }
            }
            else
            {
                   
                    // A non-200 reply leaves OfflineModel.OwnDataSyncStatus as it was.
                    Model.Status = false;
                   
            }
            }
            catch (Exception ex)
            {
                // Any exception in the handler marks both the save and the offline sync as failed.
                Model.Status = false;
                if (OfflineModel != null)
                {

                    OfflineModel.OwnDataSyncStatus = false;
                }
                Console.WriteLine(ex.Message);
            }
        }
        #endregion

        #region Service Calls 

        private void ConfigurePostRequest(RestSharp.RestRequest request)
        {
            // TDLinx is read when the request is configured, so "123" gives
            // "/tdapi/OwnFields/UpdateOwnFields?TDLinx=123".
            request.Resource = string.Format("{0}?TDLinx={1}",
                "/tdapi/OwnFields/UpdateOwnFields",
                Model.TDLinx);
        }

       
        #endregion

    }
}
