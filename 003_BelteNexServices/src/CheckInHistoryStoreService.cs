/*
 * Loads one store's check-in history. GetCheckInStoreHistory sends a GET whose path ends in the
 * model's TDLinx. ReadHistory turns the reply into check-ins with formatted local times. The
 * handler copies the list into the model and sets IsBusy and then Status.
 */
using System;
using System.Collections.ObjectModel;
using System.Net;
using Newtonsoft.Json;
using RestSharp;
using BelteNex.Services.APIServices;
using BelteNex.Services.Models;
using BelteNex.Services.Utils;
using BelteNex.Services.ViewModels;

namespace BelteNex.Services
{
    /// <summary>
    /// Loads the check-in history of the store Model.TDLinx into Model.CheckInList.
    /// </summary>
    public class CheckInHistoryStoreService : ICheckInHistoryStore
    {
        private readonly IApiRequests apiService;

        public CheckInHistoryStoreService(CheckInHistoryStoreViewModel model, IApiRequests apiRequests = null)
        {
            apiService = apiRequests ?? ApiRequests.Instance;
            // The model is given at construction and supplies the TDLinx when the request is
            // built.
            Model = model;
        }

        public CheckInHistoryStoreViewModel Model { get; set; }

        public void GetCheckInStoreHistory()
        {
            apiService.ExecuteGet(request =>
            {
                // The store key is appended directly to the endpoint constant.
                request.Resource = AppConstants.API_REQUEST_CheckInHistoryByStore + Model.TDLinx;
            }, HandleHistoryResponse);
        }

        private void HandleHistoryResponse(object response)
        {
            var items = ReadHistory(response, ToString());
            if (items != null)
            {
                // On failure the previous list is kept, and only Status reports the error.
                Model.CheckInList = items;
            }
            // IsBusy is cleared before Status is raised.
            Model.IsBusy = false;
            Model.Status = items != null;
        }

        /// <summary>
        /// The check-ins of a history reply, with their local times; null when the call failed.
        /// </summary>
        internal static ObservableCollection<CheckInHistoryUserModel> ReadHistory(object response, string caller)
        {
            try
            {
                // A reply of another type throws here and is returned as null.
                var restResponse = (RestResponse)response;
                if (restResponse.StatusCode != HttpStatusCode.OK)
                {
                    Logger.Log(caller, " ", restResponse.Content?.ToString(), restResponse.ResponseUri?.ToString(), LogType.EXCEPTION);
                    return null;
                }
                // A body of "null" gives an empty collection, so a 200 with no entries still
                // counts as success.
                var items = JsonConvert.DeserializeObject<ObservableCollection<CheckInHistoryUserModel>>(restResponse.Content) ?? new ObservableCollection<CheckInHistoryUserModel>();
                foreach (var item in items)
                {
                    // Each check-in date is converted with TDLocalDateTime and shown as
                    // day.month.year, then hours:minutes on a 24-hour clock.
                    item.LocalDatetime = item.checkinDate.TDLocalDateTime().ToString("dd.MM.yyyy HH:mm");
                }
                return items;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return null;
            }
        }
    }
}
