/*
 * Requests the check-in history of one user by appending Model.UserId to the by-user history
 * resource. HandleHistoryResponse then parses the reply and writes the result back onto the same
 * view model, ending the busy state either way.
 */
using BelteNex.Services.APIServices;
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
            // With no client supplied, the shared ApiRequests.Instance is used.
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
            var items = CheckInHistoryStoreService.ReadHistory(response, ToString());
            // A null parse keeps the list already on the model, and Status then reports false.
            if (items != null)
            {
                Model.CheckInListByUser = items;
            }
            Model.IsBusy = false;
            Model.Status = items != null;
        }
    }
}
