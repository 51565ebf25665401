/*
 * Fetches the notification details of one outlet and splits them into header data and an editable
 * list of fields on the view model. GetCustomerNotificationDetails issues a GET whose response
 * goes to HandleResponse. HandleResponse expects the deserialized ClassVars to hold the basic data
 * at index 0 and the category rows at index 1. ExtractBaseData and ExtractCategories turn those
 * two entries into the model's name, photo and category collection, and any exception on the way
 * leaves Status false.
 */
namespace BelteNex.Services
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using Newtonsoft.Json;
    using RestSharp;
    using System.Linq;
    using System.Net;
    using BelteNex.Services.Data;
    using BelteNex.Services.Models;
    using BelteNex.Services.ViewModels;
    using BelteNex.Services.APIServices;

    public class NotificationDetailsService : INotificationDetailsService
    {
        public NotificationDetailsVM Model { get; set; }

        private readonly IApiRequests apiService;
        

        public NotificationDetailsService(NotificationDetailsVM model, IApiRequests apiRequests = null)
        {
            Model = model;
            apiService = apiRequests ?? ApiRequests.Instance;
        }

      
        // This method is used to fetch Notification Details.
      public void GetCustomerNotificationDetails(string TDLinx, bool OwnDataValue)
        {
            apiService.ExecuteGet((request) =>
            {
                // The bool is appended with its default formatting, so the query ends in
                // bWithOwnData=True or bWithOwnData=False.
                request.Resource = "/tdapi/CustomerNotifications/CustomerNotificationDetails/" + TDLinx + "?bWithOwnData="+OwnDataValue;
            }, HandleResponse);
        }

        private void HandleResponse(object response)
        {
            try
            {
                var restResponse = (RestResponse)response;
                if (restResponse.StatusCode == HttpStatusCode.OK)
                {
                    
                    var unpackedResponse = JsonConvert.DeserializeObject<NewNotificationFields>(restResponse.Content);
                    var categories = unpackedResponse.ClassVars;
                    // Fewer than two ClassVars entries makes one of these indexes throw, which the
                    // catch below reports as a failed load.
                    var baseData = this.ExtractBaseData(categories[0]);

                    this.Model.Name = baseData.Name;
                    this.Model.LegalName = baseData.LegalName;
                    this.Model.PicturesPath = baseData.PicturesPath;
                    this.Model.PhotoURL = baseData.PhotoURL;                   
                    this.Model.NotificationstoreCategories = new ObservableCollection<DetailsCategory>(this.ExtractCategories(categories[1]));
                    Model.Status = true;
                }
                else
                {
                    Model.Status = false;
                    Logger.Log(this.ToString(), " ", restResponse.Content, restResponse.ResponseUri.ToString(), LogType.EXCEPTION);
                    return;
                }
            }
            catch(Exception e)
            {
                // Any exception in parsing or extraction, including a row with too few columns,
                // ends here with Status false and the message written to the console.
                Model.Status = false;
                Console.WriteLine(e.Message);
            }
           
        }

         
        // This method extracts the Categories from the NOtification Details Data into the List Of the Categories.
        private List<DetailsCategory> ExtractCategories(NotificationDetailModel storeDetails )
        {
            List<DetailsCategory> categories = new List<DetailsCategory>();
            // Create the Categories.
            foreach (var categoryRow in storeDetails.Categories)
            {
                // Each row is read by position as id, field name, value and criterion id; an empty
                // criterion id hides the row's image and any other shows it.
                if (categoryRow[3] == "")
                {
                    categories.Add(new DetailsCategory()
                    {
                        Id = categoryRow[0],
                        FieldName = categoryRow[1],
                        Value = categoryRow[2].Replace("<br />", Environment.NewLine).Replace("</br>",Environment.NewLine).Replace("<br/>", Environment.NewLine),
                        CritID = categoryRow[3],
                        ImageVisbility= false,
                        entryTextChangeFlag = false
                    });
                }
                else
                {
                    categories.Add(new DetailsCategory()
                    {
                        Id = categoryRow[0],
                        FieldName = categoryRow[1],
                        Value = categoryRow[2].Replace("<br />", Environment.NewLine).Replace("</br>", Environment.NewLine).Replace("<br/>", Environment.NewLine),
                        CritID = categoryRow[3],
                        ImageVisbility= true,
                        entryTextChangeFlag = false
                    });
                }              
            }
            IEnumerable<IGrouping<Boolean, DetailsCategory>> Parent;
            // Rows with id "0" form the true group and all others the false group; if either group
            // is absent, the de-duplication below is skipped.
            Parent = categories.GroupBy(xe => xe.Id == "0");
            IGrouping<bool, DetailsCategory> ParentResult = Parent.FirstOrDefault(o => o.Key.Equals(true));
            IGrouping<bool, DetailsCategory> ChildResult = Parent.FirstOrDefault(o => o.Key.Equals(false));
            if (ParentResult != null && ChildResult != null)
            {
                // For each id-"0" row, the first other row with the same criterion id is removed,
                // so with rows {0, A} and {12, A} only {0, A} stays. Removing from categories
                // inside this loop is allowed because the loop walks the grouping, not the list.
                foreach (var i in ParentResult)
                {
                    var duplicate = ChildResult.FirstOrDefault(y => y.CritID == i.CritID);
                    if (duplicate != null)
                    {
                        categories.Remove(duplicate);
                    }
                }
            }

            // With the restricted setting on, the photo URL row and the rows of four fixed
            // criterion ids are dropped before the list reaches the model.
            bool restrictedCNData = CentralDataManager.Instance.SettingsData.GetSettings().restrictedCNBasicData;
            if (restrictedCNData)
            {
                categories.RemoveAll(x => x.FieldName == "Photo URL");
                categories.RemoveAll(x => x.CritID == "8|1409|1");
                categories.RemoveAll(x => x.CritID == "9|1409|1");
                categories.RemoveAll(x => x.CritID == "0|1409|1");
                categories.RemoveAll(x => x.CritID == "683|1409|1");
            }
            return categories;

        }


        // This method extracts the Basic Data from the NOtification Details Data Basic Data Structure.
        private BasicData ExtractBaseData(NotificationDetailModel storeDetails)
        {
            // Only "<br />" in the address is turned into a line break; a null address throws,
            // which HandleResponse reports as a failed load.
            var baseData = new BasicData();
            baseData.FormattedAddress = storeDetails.FormattedAddress.Replace("<br />", Environment.NewLine);
            baseData.PicturesPath = storeDetails.PicturesPath;
            baseData.LegalName = storeDetails.LegalName;
            baseData.Name = storeDetails.Name;
            // An empty PhotoURL stays empty; otherwise it is appended to PicturesPath, so "pics/"
            // and "a.jpg" give "pics/a.jpg". A null PhotoURL is not equal to "" and yields
            // PicturesPath alone.
            if (storeDetails.PhotoURL == "")
            {
                baseData.PhotoURL = "";
            }
            else
            {
                baseData.PhotoURL = baseData.PicturesPath + storeDetails.PhotoURL;
            }
            return baseData;
        }

        /// <summary>
        /// Holds the header values that ExtractBaseData builds for HandleResponse to copy onto the
        /// model.
        /// </summary>
        private class BasicData
        {
            public string Name { get; set; }
            public string LegalName { get; set; }
            public string FormattedAddress { get; set; }
            public string PicturesPath { get; set; }
            public string PhotoURL { get; set; }
        }
    }
}
