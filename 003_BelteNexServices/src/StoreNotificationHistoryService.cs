/*
 * Loads a store's notification history, saves the raw list through the settings data store, then
 * builds one display copy per notification. Each copy gets its NotifiedAt time converted from UTC
 * to local time, and its picture field is split into id and Base64 pairs. Copies are appended to
 * Model.NotificationListByStore, which is re-sorted newest first after each add. Status is true on
 * success and false on a non-OK status or an exception.
 */
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading;
using BelteNex.Services.APIServices;
using BelteNex.Services.Data;
using BelteNex.Services.Models;
using BelteNex.Services.ViewModels;

namespace BelteNex.Services
{
    public class StoreNotificationHistoryService : IStoreNotificationHistory
    {
        private readonly IApiRequests apiService;

        public StoreNotificationHistoryService(StoreNotificationHistoryVM model, IApiRequests apiRequests = null)
        {
            apiService = apiRequests ?? ApiRequests.Instance;
            Model = model;
        }

        public StoreNotificationHistoryVM Model { get; set; }

        public void GetStoreNotificationHistory()
        {
            // Model.TDLinx must be set before this call, since ConfigureRequest reads it.
            apiService.ExecuteGet(ConfigureRequest, HandleResponse);
        }

        void ConfigureRequest(RestRequest request)
        {
            // Example: TDLinx "X1" gives
            // "/tdapi/CustomerNotifications/CustomerNotificationsHistoryByTDLinx/X1".
            request.Resource = string.Format("{0}{1}", "/tdapi/CustomerNotifications/CustomerNotificationsHistoryByTDLinx/", Model.TDLinx);
            request.AddHeader("ContentType", "application/json");
        }

        void HandleResponse(object response)
        {
            try
            {
                var restResponse = response as RestResponse;
                if (restResponse.StatusCode == HttpStatusCode.OK)
                {
                    var data = JsonConvert.DeserializeObject<ObservableCollection<NotificationHistoryByUserModel>>(restResponse.Content);
                    // Saved before any per-item parsing, so a later parsing error still leaves the
                    // raw list stored.
                    CentralDataManager.Instance.SettingsData.SaveNotificationHistoryAPICall(data);

                    // Model.Images is reset to an empty collection for every successful response.
                    Model.Images = new ObservableCollection<NotificationImage>();
                    foreach (var item in data)
                    {
                        //===== Convert UTC to Local time =================

                        string time = string.Empty;
                        // When NotifiedAt is empty, time stays empty and _dateTime keeps the
                        // default date, so the item sorts last.
                        DateTime _dateTime = new DateTime();
                        // Times are written in en-US, passed to each call, so the calling
                        // thread's culture stays the phone's.
                        CultureInfo cultureInfo = new CultureInfo("en-US");
                        if (!string.IsNullOrEmpty(item.NotifiedAt))
                        {
                            var _dateTimeFormatInfo = new DateTimeFormatInfo
                            {
                                ShortDatePattern = "dd.MM.yyyy HH:MM:SS tt"
                            };
                            var _utcTime = DateTime.Parse(item.NotifiedAt, _dateTimeFormatInfo);
                            // Rebuilt with DateTimeKind.Utc so ToLocalTime shifts by the device
                            // offset, e.g. 10:00 UTC becomes 12:00 on a UTC+2 device; milliseconds
                            // are dropped.
                            var _localTime = new DateTime(_utcTime.Year, _utcTime.Month, _utcTime.Day,
                                 _utcTime.Hour, _utcTime.Minute, _utcTime.Second,
                                 DateTimeKind.Utc).ToLocalTime();
                            _dateTime = _localTime;
                            // The en-US general format writes month/day/year with AM/PM.
                            time = _localTime.ToString(cultureInfo);
                        }

                        // The Picture field holds entries split by ":$:", each in the form
                        // "id|base64". An entry without "|" throws on strBase[1]. A null Picture
                        // has no entries.
                        var splitIdBase = (item.Picture ?? "").Split(new string[] { ":$:" }, StringSplitOptions.RemoveEmptyEntries);
                        var images = new ObservableCollection<NotificationImage>();
                        for (int i = 0; i < splitIdBase.Length; i++)
                        {
                            // Example: the entry "7|abc=" gives id "7" and base64String "abc=".
                            string[] strBase = splitIdBase[i].Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                            images.Add(new NotificationImage
                            {
                                id = strBase[0],
                                base64String = strBase[1],
                            });
                        }

                        // The list is not cleared here, so copies are appended to whatever it
                        // already holds. DateConvertFormat writes day, short month name and year,
                        // then " at " and the 12-hour time with AM/PM, by replacing the format's
                        // comma.
                        Model.NotificationListByStore.Add(new NotificationHistoryByUserModel()
                        {
                            Name = item.Name,
                            Type = item.Type,
                            City = item.City,
                            Street = item.Street,
                            TDLinx = item.TDLinx,
                            Status = item.Status,
                            ChangedBy = item.ChangedBy,
                            changedAt = item.changedAt,
                            Id = item.Id,
                            fields = item.fields,
                            NotifiedAt = time,
                            NotifiedBy = item.NotifiedBy,
                            Comment = item.Comment,
                            NotifiedByID = item.NotifiedByID,
                            CheckGeoCode = item.CheckGeoCode,
                            GeoCode = item.GeoCode,
                            Picture = item.Picture,
                            ReviewComment = item.ReviewComment,
                            NotificationDateFormat = _dateTime,
                            DateConvertFormat = string.Format(cultureInfo, "{0:dd MMM yyyy,hh:mm tt}", _dateTime).Replace(",", " at ")
                        });
                        // The list is re-sorted after every add, newest first, by the local
                        // times. Reverse after an ascending sort gives descending order, and
                        // equal times end up in reverse of their arrival order.
                        Model.NotificationListByStore = new ObservableCollection<NotificationHistoryByUserModel>(
                            Model.NotificationListByStore
                            .OrderBy(i => i.NotificationDateFormat.Date)
                            .ThenBy(i => i.NotificationDateFormat.TimeOfDay)
                            .Reverse()
                            .ToList());
                    }
                    // Set after every item has been added, so it is true only when the whole list
                    // was processed.
                    Model.Status = true;
                }
                else
                {
                    Model.Status = false;
                    // Logs the response body and request URI.
                    Logger.Log(ToString(), " ", restResponse.Content?.ToString(), restResponse.ResponseUri?.ToString(), LogType.EXCEPTION);
                }
            }
            catch (Exception ex)
            {
                // Items added before the exception stay in NotificationListByStore.
                Model.Status = false;
                Console.WriteLine(ex.Message);
            }
        }
    }
}
