/*
 * Loads the current user's notification history and prepares each entry for display on the view
 * model. GetNotificationHistory issues a GET whose path ends in Model.UserId. HandleResponse
 * deserializes the list, converts each entry's time to local time, splits its packed images and
 * rebuilds the model's list newest first. On success the filled model is saved through the central
 * shops data before Status and IsBusy are set, and every failure path sets Status false and IsBusy
 * false.
 */
using System;
using System.Net;
using RestSharp;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.Linq;
using System.Globalization;
using System.Threading;
using BelteNex.Services.Data;
using BelteNex.Services.Models;
using BelteNex.Services.ViewModels;
using BelteNex.Services.APIServices;

namespace BelteNex.Services
{
    public class NotificationHistoryByUserService : INotificationHistoryByUserService
    {
        #region Data
        public NotificationHistoryByUserVM Model { get; set; }
        private readonly IApiRequests apiService;

        #endregion

        #region Class
        public NotificationHistoryByUserService(NotificationHistoryByUserVM model, IApiRequests apiRequests = null)
        {
            apiService = apiRequests ?? ApiRequests.Instance;
            Model = model;
        }
        #endregion

        #region Service Call
        public void GetNotificationHistory()
        {
            apiService.ExecuteGet(ConfigureRequest, HandleResponse);
        }
        #endregion

        #region Private Methods
        private void ConfigureRequest(RestSharp.RestRequest request)
        {
            // UserId is read when the request is configured, so it has to be set on the model
            // before GetNotificationHistory runs.
            request.Resource = string.Format("{0}{1}", "/tdapi/CustomerNotifications/CustomerNotificationsHistoryByUser/", Model.UserId);
            request.AddHeader("ContentType", "application/json");
        }

        private void HandleResponse(object response)
        {
            try
            {
                var restResponse = (RestResponse)response;
                if (restResponse.StatusCode == HttpStatusCode.OK)
                {
                    var notifications = JsonConvert.DeserializeObject<ObservableCollection<NotificationHistoryByUserModel>>(restResponse.Content);
                    // Both collections are replaced before the loop, so a response with an empty
                    // list leaves them empty rather than keeping old entries.
                    Model.NotificationListByUser = new ObservableCollection<NotificationHistoryByUserModel>();
                    Model.Images = new ObservableCollection<NotificationImage>();

                    // A null deserialized list throws here and leaves Status false.
                    foreach (var item in notifications)
                    {
                        // When NotifiedAt is null or empty, dateVal stays empty and
                        // notificationDate keeps DateTime's default.
                        var dateVal = string.Empty;
                        DateTime notificationDate = default(DateTime);
                        // Times are written in en-US, passed to each call, so the calling
                        // thread's culture stays the phone's.
                        CultureInfo culture = new CultureInfo("en-US");
                        if (!string.IsNullOrEmpty(item.NotifiedAt))
                        {
                            var provider = new System.Globalization.DateTimeFormatInfo();
                            provider.ShortDatePattern = "dd.MM.yyyy HH:MM:SS tt";
                            // The provider only changes how the text is parsed; a NotifiedAt that
                            // cannot be parsed throws and fails the whole load.
                            var dt = DateTime.Parse(item.NotifiedAt, provider);
                            
                            // The parsed clock values are relabelled as UTC without shifting, then
                            // converted, so 10:00 parsed on a device at UTC+2 becomes 12:00 local.
                            var utcTime = new DateTime(dt.Year, dt.Month, dt.Day,
                                                dt.Hour, dt.Minute, dt.Second, DateTimeKind.Utc);
                            var localDate = utcTime.ToLocalTime();
                            // notificationDate keeps this local time for the newest-first sort and
                            // for DateConvertFormat, where the comma in the en-US pattern is
                            // replaced, so 14:05 ends in " at 02:05 PM".
                            notificationDate = localDate;
                      
                            // The en-US general format gives month/day/year followed by a 12-hour
                            // time with AM or PM.
                            dateVal = localDate.ToString(culture);

                        }


                        //splitt the images accordingly. A null Picture has no images.
                        var images = (item.Picture ?? "").Split(new string[] { ":$:" }, StringSplitOptions.RemoveEmptyEntries);

                        //Foreach image split it individually.
                        var imgCollection = new ObservableCollection<NotificationImage>();
                        // A Picture of "7|AAA:$:8|BBB" yields two images, with ids 7 and 8 and
                        // data AAA and BBB.
                        for (int i = 0; i < images.Length; i++)
                        {
                            var img = images[i].Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                            // An image part without "|" has no second element, so img[1] throws
                            // and the whole load fails.
                            imgCollection.Add(new NotificationImage { id = img[0], base64String = img[1] });
                        }

                        // creating Notification post with count of images.
                        Model.NotificationListByUser.Add(new NotificationHistoryByUserModel()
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
                            NotifiedAt = dateVal,
                            NotifiedBy = item.NotifiedBy,
                            Comment = item.Comment,
                            NotifiedByID = item.NotifiedByID,
                            CheckGeoCode = item.CheckGeoCode,
                            GeoCode = item.GeoCode,
                            Picture = item.Picture,
                            ReviewComment = item.ReviewComment,
                            NotificationDateFormat = notificationDate,
                            ShopAddressLabel = Model.AddressLabel,
                            ShopTypeLabel = Model.TypeLabel,
                            ShopCityLabel = Model.CityLabel,
                            DateConvertFormat = String.Format(culture, "{0:dd MMM yyyy,hh:mm tt}", notificationDate).Replace(","," at "),
                            ImageCollection = imgCollection
                        });


                        // The list is re-sorted after every add, newest first. Entries without
                        // NotifiedAt keep the default date, so they come last.
                        Model.NotificationListByUser = new ObservableCollection<NotificationHistoryByUserModel>(Model.NotificationListByUser
                        .OrderBy(i => i.NotificationDateFormat.Date)  // sort by date
                        .ThenBy(i => i.NotificationDateFormat.TimeOfDay) // and then by time
                        .Reverse()
                        .ToList());

                    }

                    // Saving happens only after the whole list is built, so a load that throws
                    // part-way saves nothing.
                    CentralDataManager.Instance.ShopsData.SaveNotificationViewModel(Model);
                    Model.Status = true;
                    Model.IsBusy = false;
                }
                else
                {
                    Model.Status = false;
                    Model.IsBusy = false;

                    Logger.Log(this.ToString(), " ", restResponse.Content?.ToString(), restResponse.ResponseUri?.ToString(), LogType.EXCEPTION);
                }
            }
            catch (Exception)
            {
                // Reached on bad JSON, a null list, an unparsable time or a malformed image part.
                Model.Status = false;
                Model.IsBusy = false;
            }

        }
        #endregion

    }
}
