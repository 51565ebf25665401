/*
 * Requests the hierarchy levels above one store and copies the returned name, type, hierarchy,
 * coordinates and address into the bound Model. Model is set through its property rather than the
 * constructor, so it needs to be assigned before the response arrives. Request and response times
 * are written to the console.
 */
using Newtonsoft.Json;
using RestSharp;
using System;
using BelteNex.Services.APIServices;
using BelteNex.Services.ViewModels;
using System.Net;

namespace BelteNex.Services
{
    public class ShowStoreHierarchiesService : IShowStoreHierarchies
    {
        public ShowStoreHierarchiesViewModel Model { get; set; }
        private readonly IApiRequests apiService;

        public ShowStoreHierarchiesService(IApiRequests apiRequests = null)
        {
            apiService = apiRequests ?? ApiRequests.Instance;
        }

      
        /// <summary>
        /// Example: TdLinx "X1" gives the resource "tdapi/Hierarchies/HierarchyLevelsUp/X1"; the
        /// lambda also prints the resource with the current time.
        /// </summary>
        public void GetShowStoreHierarchies(string TdLinx)
        {
            apiService.ExecuteGet((request) =>
            {
                request.Resource = "tdapi/Hierarchies/HierarchyLevelsUp/" + TdLinx;
                Console.WriteLine("API Executing Time: " + request.Resource + DateTime.Now.ToString());
            },
           HandleGetShowStoreHierarchies);
        }
        /// <summary>
        /// ExceptionStatus is cleared before parsing; any exception, such as a response that is not
        /// a RestResponse, is printed and leaves Status unchanged.
        /// </summary>
        void HandleGetShowStoreHierarchies(object response)
        {
            try
            {
                if (Model != null)
                {
                    Model.ExceptionStatus = string.Empty;
                }

                var restResponse = response as RestResponse;
                if (restResponse.StatusCode == HttpStatusCode.OK)
                {
                    var executives_Stores_Response = JsonConvert.DeserializeObject<ShowStoreHierarchiesViewModel>(restResponse.Content);

                    Console.WriteLine("P Output Time: " + restResponse.ResponseUri?.ToString() + DateTime.Now.ToString());
                
                    // With an address, the name gets a trailing comma, e.g. "Store" becomes
                    // "Store,", and "<br />" tags in the address become newlines.
                    if (executives_Stores_Response.address != null)
                    {
                        Model.Name = executives_Stores_Response.Name + ",";
                        Model.Type = executives_Stores_Response.Type;
                        Model.Hierarchy = executives_Stores_Response.Hierarchy;
                        Model.StoreLatitude = executives_Stores_Response.StoreLatitude;
                        Model.StoreLongitude = executives_Stores_Response.StoreLongitude;
                        Model.address = executives_Stores_Response.address.Replace("<br />", Environment.NewLine);
                        Model.Status = true;
                    }
                    else
                    {
                        // Without an address, the name is copied as is and address stays null
                        // through the '?.' call.
                        Model.Name = executives_Stores_Response.Name;
                        Model.Type = executives_Stores_Response.Type;
                        Model.Hierarchy = executives_Stores_Response.Hierarchy;
                        Model.StoreLatitude = executives_Stores_Response.StoreLatitude;
                        Model.StoreLongitude = executives_Stores_Response.StoreLongitude;
                        Model.address = executives_Stores_Response.address?.Replace("<br />", Environment.NewLine);
                        Model.Status = true;
                    }
                    
                }

                else
                {
                    // Clears the existing Hierarchy list in place instead of replacing it.
                    Model.Status = false;
                    Model.Hierarchy.Clear();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
    }

   
}
