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
            Model = model;
        }

        public CheckInHistoryStoreViewModel Model { get; set; }

        public void GetCheckInStoreHistory()
        {
            apiService.ExecuteGet(request =>
            {
                request.Resource = AppConstants.API_REQUEST_CheckInHistoryByStore + Model.TDLinx;
            }, HandleHistoryResponse);
        }

        private void HandleHistoryResponse(object response)
        {
            try
            {
                var restResponse = (RestResponse)response;
                if (restResponse.StatusCode == HttpStatusCode.OK)
                {
                    var items = JsonConvert.DeserializeObject<ObservableCollection<CheckInHistoryUserModel>>(restResponse.Content) ?? new ObservableCollection<CheckInHistoryUserModel>();
                    foreach (var item in items)
                    {
                        item.LocalDatetime = item.checkinDate.TDLocalDateTime().ToString("dd.MM.yyyy HH:mm");
                    }
                    Model.CheckInList = items;
                    Model.IsBusy = false;
                    Model.Status = true;
                }
                else
                {
                    Logger.Log(ToString(), " ", restResponse.Content?.ToString(), restResponse.ResponseUri?.ToString(), LogType.EXCEPTION);
                    Model.IsBusy = false;
                    Model.Status = false;
                }
            }
            catch (Exception ex)
            {
                Model.IsBusy = false;
                Model.Status = false;
                Console.WriteLine(ex.Message);
            }
        }
    }
}
