/*
 * Runs a full-text address search against the picklist endpoint and stores the matches on the view
 * model given to the constructor. GetCaltaviaSearchPicklist keeps its three arguments in fields,
 * then hands ConfigureRequest and HandleResponse to the API service as callbacks for a POST with
 * no body. ConfigureRequest reads those fields to build the query string. HandleResponse writes
 * the results, IsBusy and Status back to the model, so callers observe the outcome through that
 * model.
 */
using System;
using System.Net;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using BelteNex.Services.APIServices;
using BelteNex.Services.ViewModels;
using BelteNex.Services.Models;

namespace BelteNex.Services
{
	public class CaltaviaSearchPicklistService : ICaltaviaSearchService
	{
        #region Min Data
        public CaltaviaSearchPicklistViewModel Model { get; set; }
        /// <summary>
        /// Filled by GetCaltaviaSearchPicklist and read only by ConfigureRequest, so they carry one
        /// call's arguments into the request callback.
        /// </summary>
        string _project, _searchString, _limit;
        #endregion

        #region Private Data
        private readonly IApiRequests apiService;
        #endregion

        #region Con
        public CaltaviaSearchPicklistService(CaltaviaSearchPicklistViewModel model, IApiRequests apiRequests = null)
		{
            Model = model;
            // Without an injected requester the shared ApiRequests instance is used.
            apiService = apiRequests ?? ApiRequests.Instance;
            
        }
        #endregion

        #region Data Collector Impl
        public void GetCaltaviaSearchPicklist(string project, string searchString, string limit)
        {
            _project = project;
            _searchString = searchString;
            _limit = limit;
            

            apiService.ExecutePost(null, ConfigureRequest, HandleResponse);
        }
        #endregion

        #region Private
        private void ConfigureRequest(RestSharp.RestRequest request)
        {
            // The search string is escaped, so '&', '=', '#' or braces in it stay part of its value.
            request.Resource = string.Format("/tdapi/PickLists/AddressesByFullText?Project={0}&SearchStr={1}&Limit={2}",
                _project, Uri.EscapeDataString(_searchString), _limit);
            request.AddHeader("ContentType", "application/json");
            // RestSharp reads Timeout in milliseconds, so a search may run up to 600 seconds, ten
            // minutes, before it fails.
            request.Timeout = 600000; 
        }

        private void HandleResponse(object response)
        {
            var restResponse = (RestSharp.RestResponse)response;
            try
            {
                if (restResponse.StatusCode == HttpStatusCode.OK)
                {
                    var searchResults = JsonConvert.DeserializeObject<ObservableCollection<CaltaviaSearchPicklist>>(restResponse.Content);
                    // Content that deserializes to null leaves CaltaviaSearchPicklist null,
                    // because this empty collection is replaced on the next line.
                    Model.CaltaviaSearchPicklist = new ObservableCollection<CaltaviaSearchPicklist>();
                    Model.CaltaviaSearchPicklist = searchResults;

                   
                    Model.IsBusy = false;
                    // Status becomes true only after the content has deserialized without
                    // throwing.
                    Model.Status = true;
                }
                // 200 and 500 are handled apart; any other status (404, 400, 401, 403, or 0 when
                // the network fails) ends the search as failed.
                if (restResponse.StatusCode == HttpStatusCode.InternalServerError)
                {
                    Model.IsBusy = false;
                    Model.Status = false;

                    Logger.Log(this.ToString(), " ", restResponse.Content?.ToString(), restResponse.ResponseUri?.ToString(), LogType.EXCEPTION);
                }
                if (restResponse.StatusCode != HttpStatusCode.OK && restResponse.StatusCode != HttpStatusCode.InternalServerError)
                {
                    Model.IsBusy = false;
                    Model.Status = false;

                    Logger.Log(this.ToString(), " ", restResponse.Content?.ToString(), restResponse.ResponseUri?.ToString(), LogType.EXCEPTION);
                }
                 
            }
            catch (Exception)
            {
                // Malformed JSON in a 200 response lands here, so the search ends not busy and
                // failed, and the earlier list stays in place because the throw comes before the
                // model's list is replaced.
                Model.IsBusy = false;
                Model.Status = false;
            }
        }
        #endregion
    }
}
