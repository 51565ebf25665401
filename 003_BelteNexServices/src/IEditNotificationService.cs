/*
 * Contract for editing notifications: loading the fields, loading field values for a TDLinx, and
 * posting updated fields with a remark, geocode data and a picture.
 */
using System.Collections.Generic;
using BelteNex.Services.Models;
using BelteNex.Services.ViewModels;

namespace BelteNex.Services
{
    public interface IEditNotificationService
    {
        void GetEditNotificationFields(bool isNewRecord);
        void GetNotificationFieldValues(string TDLinx, string fields, bool forValues, string notifId = "");
        EditNotificationViewModel Model { get; set; }
        void PostUpdateNotification(string tdLinx, string remark, List<Fields> listofUpdateData, string geocode, string checkgeocode, string picture);
    }
}
