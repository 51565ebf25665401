/*
 * Asks the server to delete one notification picture and reports the outcome on Model.Status.
 * GetDeleteNotificationImage sends a GET whose path holds the picture id, the notification id and
 * the outlet code, and HandleGetResponse sets Status true only for a 200 reply.
 */
using System.Net;
using RestSharp;
using BelteNex.Services.Data;
using BelteNex.Services.ViewModels;
using BelteNex.Services.APIServices;

namespace BelteNex.Services
{
    public class NotificationImageDeletionService : INotificationDeletePictureService
    {
        #region Data
        public DeletePictureViewModel Model { get; set; }
        private readonly IApiRequests apiService;
        #endregion

        #region Class
        /// <summary>
        /// The constructor leaves Model null, so a caller has to assign it before the response is
        /// handled, or setting Status throws.
        /// </summary>
        public NotificationImageDeletionService(IApiRequests apiRequests = null)
        {
            apiService = apiRequests ?? ApiRequests.Instance;
        }
        #endregion

        #region Service Call
        public void GetDeleteNotificationImage(string id,string CNID,string tDLinx)
        {
            apiService.ExecuteGet((request) =>
            {
                request.Resource = "/tdapi/CustomerNotifications/DeleteNotificationPicture/" + "/" + id + "/" + CNID + "/" + tDLinx;
            }, HandleGetResponse);
        }

        private void HandleGetResponse(object response)
        {
            var restResponse = (RestResponse)response;
            if (restResponse.StatusCode == HttpStatusCode.OK)
            {
                Model.Status = true;
            }
            else
            {
                Model.Status = false;
            }
        }
        #endregion


    }
}
