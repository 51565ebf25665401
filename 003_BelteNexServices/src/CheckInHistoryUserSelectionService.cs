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
    /// Loads the check-ins of the user Model.UserId into Model.CheckInListByUser.
    /// </summary>
    public class CheckInHistoryUserSelectionService : ICheckInHistoryUserSelection
    {
        private readonly IApiRequests apiService;

        public CheckInHistoryUserSelectionService(CheckInHistoryByUserSelectionVM model, IApiRequests apiRequests = null)
        {
            apiService = apiRequests ?? ApiRequests.Instance;
            Model = model;
        }

        public CheckInHistoryByUserSelectionVM Model { get; set; }

        public void GetCheckInHistorySelection()
        {
            apiService.ExecuteGet(request =>
            {
                request.Resource = AppConstants.API_REQUEST_CheckInHistoryByUserSelection + Model.UserId;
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
                    Model.CheckInListByUser = items;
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
