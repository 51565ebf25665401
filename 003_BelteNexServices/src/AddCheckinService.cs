/*
 * Posts a check-in through the shared request object and turns the reply into a true or false
 * Status on the optional view model.
 */
using System;
using System.Net;
using RestSharp;
using BelteNex.Services.APIServices;
using BelteNex.Services.Models;
using BelteNex.Services.ViewModels;

namespace BelteNex.Services
{
    /// <summary>
    /// Posts one check-in. The outcome goes to Model.Status; during the offline sync there is no
    /// Model and the outcome is only logged.
    /// </summary>
    public class AddCheckinService : IAddCheckinService
    {
        private readonly IApiRequests apiService;

        public AddCheckinService(IApiRequests apiRequests = null)
        {
            // A caller may supply its own IApiRequests; without one the shared instance is used.
            apiService = apiRequests ?? ApiRequests.Instance;
        }

        public AddCheckinViewmodel Model { get; set; }

        public void SaveAddChecking(CheckinModel checkinModel)
        {
            // The lambda only sets the endpoint; the check-in model is the body, and
            // HandleSaveResponse receives the reply.
            apiService.ExecutePost(checkinModel, request =>
            {
                request.Resource = AppConstants.API_REQUEST_CHECKIN;
            }, HandleSaveResponse);
        }

        private void HandleSaveResponse(object response)
        {
            try
            {
                var restResponse = (RestResponse)response;
                // Only a 200 counts as saved; any other code is logged with the body and URI.
                if (restResponse.StatusCode == HttpStatusCode.OK)
                {
                    if (Model != null)
                        Model.Status = true;
                }
                else
                {
                    Logger.Log(ToString(), " ", restResponse.Content?.ToString(), restResponse.ResponseUri?.ToString(), LogType.EXCEPTION);
                    if (Model != null)
                        Model.Status = false;
                }
            }
            catch (Exception ex)
            {
                // A reply that is not a RestResponse also lands here and is reported as a failure.
                if (Model != null)
                    Model.Status = false;
                Console.WriteLine(ex.Message);
            }
        }
    }
}
