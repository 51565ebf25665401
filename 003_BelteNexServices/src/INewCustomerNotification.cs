/*
 * Contract for new customer notifications: loading the field set, loading picklists by criteria
 * with start and limit paging, and posting an update with a location, picture and geocode status.
 */
using System.Collections.ObjectModel;
using BelteNex.Services.Models;
using BelteNex.Services.ViewModels;

namespace BelteNex.Services
{
    public interface INewCustomerNotification
    {
        CustomerNotificationViewModel Model { get; set; }
        void GetNewCustomerNotification(bool isNewRecord);
        void GetStoresListByCriteriaID(string criteriaID, string dataAreaID);
        /// <summary>
        /// The location arrives as a single LatAndLong string, and the picture as base64 text.
        /// </summary>
        void PostUpdateNotification(string tdLinx, string remark, string LatAndLong, string pictureBase64,string geoCodeStatus, ObservableCollection<UpdateNotificationModle> listofUpdateData);
        void GetMorePickList(string criteriaId, string searchstr, int start, int limit, string dataAreaId);

    }

}
