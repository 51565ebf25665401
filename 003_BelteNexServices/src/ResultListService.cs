/*
 * Builds a shop result list from a search request and stores it for the rest of the app.
 * GetResultListByQuery posts either a saved-query request or the full search object, and
 * HandleResponse receives the reply. On HTTP 200 the JSON is turned into ShopInfo rows on the
 * shared Model, saved in CentralDataManager's ShopsData, and summarised as a legend string. On
 * other replies it sets an error text and marks the request failed. Model has no default value and
 * must be assigned before any reply is handled.
 */
using RestSharp;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using BelteNex.Services.APIServices;
using BelteNex.Services.Data;
using BelteNex.Services.Models;
using BelteNex.Services.ModelClasses;
using BelteNex.Services.ViewModels;
using Newtonsoft.Json;

namespace BelteNex.Services
{
    public class ResultListService : IResultListService
    {
        private readonly IApiRequests apiService;
        /// <summary>
        /// Starts null. Every branch of HandleResponse writes to it, and on success the same object
        /// is saved through ShopsData.SaveResultListViewModel.
        /// </summary>
        public ResultListViewModel Model { get; set; } = null;

        public ResultListService(IApiRequests apiRequests = null)
        {
            // With no argument the shared ApiRequests.Instance is used; a caller can pass its own
            // IApiRequests to replace it.
            this.apiService = apiRequests == null ? ApiRequests.Instance : apiRequests;
        }

        /// <summary>
        /// A positive saved query id sends a small request to the saved-query endpoint with only
        /// the id, the position, page 1 and the configured maximum record count. Any other id posts
        /// the whole SearchQueryData to the operators endpoint. Both replies go to HandleResponse.
        /// </summary>
        public void GetResultListByQuery(SearchQueryData obj)
        {
            if(obj.qureyId >0)
            {
                var req = new
                {
                    queryId = obj.qureyId,
                    latitude = obj.latitude,
                    longitude = obj.longitude,
                    pageNumber = 1,
                    maxRecords = CentralDataManager.Instance.SettingsData.GetMaxRecordCount().ToString()
                };
                apiService.ExecutePost(req, ConfigureQueryRequest, HandleResponse);
            }
            else
            {
                apiService.ExecutePost(obj, ConfigureRequest, HandleResponse);
            }
        }

        private void ConfigureQueryRequest(RestRequest request)
        {
            // A 120000 ms timeout gives the server two minutes; a timed-out request reaches
            // HandleResponse as status 0.
            request.Timeout = 120000;
            request.AddHeader("ContentType", "application/json");

            request.Resource = "/tdapi/ResultLists/ResultListBySavedQuery";
        }


        private void ConfigureRequest(RestRequest request)
        {
            request.Timeout = 120000;
            request.AddHeader("ContentType", "application/json");

            request.Resource = "/tdapi/ResultLists/ResultListWithOperators";
        }

        private void HandleResponse(object response)
        {
            RestResponse restResponse = (RestResponse)response;
            // Cleared first so that the success check below reflects only this reply's parsing.
            Model.ExceptionStatus = String.Empty;
            if (restResponse.StatusCode == System.Net.HttpStatusCode.OK)
            {
                ShopsResponse dataResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<ShopsResponse>(restResponse.Content);

                CentralDataManager.Instance.ShopsData.SaveResultList(dataResponse);
                // -1 is stored first and is replaced by the total record count only when parsing
                // reaches its end, so a parse failure leaves -1.
                CentralDataManager.Instance.ShopsData.SaveRecordNumber(-1);
                prepareShopsListFromResponse(dataResponse);
                // Success depends on parsing leaving no error text, not only on the HTTP 200.
                bool status = string.IsNullOrEmpty(Model.ExceptionStatus);
                updateRequestStatus(status);
                CentralDataManager.Instance.ShopsData.SaveResultListViewModel(this.Model);
                CentralDataManager.Instance.ShopsData.savePageName("ResultList");

                string iconName = "Pin_{0}.png";

                // Groups shops by type and icon type and counts each group. Two shops of type
                // "super market" with icon type 3 yield "Pin_3.png/2/Super Market/" in the logged
                // string.
                var legendItems = from p in Model.Shops
                         group p by new { p.type, p.iconType } into L
                         select new LegendItem { Value = UppercaseWords(L.Key.type.Trim()), Icon = string.Format(iconName, L.Key.iconType), ItemsCount = L.ToList().Count };
                var legendText = new StringBuilder();
                foreach (var legendItem in legendItems)
                {
                    legendText.Append(legendItem.Icon);
                    legendText.Append('/');
                    legendText.Append(legendItem.ItemsCount);
                    legendText.Append('/');
                    legendText.Append(legendItem.Value);
                    legendText.Append('/');
                }
                Logger.Log("ResultListService", "ResultListService", legendText.ToString(), "", LogType.EXCEPTION);

            }
            else
            {
                // A timeout has status code 0 and this RestSharp error text. Status codes not
                // listed here leave ExceptionStatus empty but still fail the request.
                if (restResponse.StatusCode == 0 && restResponse.ErrorMessage.Equals("The request timed-out."))
                {
                    Model.StatusFlg = false;
                    Model.ExceptionStatus = "Server is taking more time, please retry!";
                }
                else if (restResponse.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    Model.StatusFlg = false;
                    Model.ExceptionStatus = "No Shops Retrived!";
                }
                else if (restResponse.StatusCode == System.Net.HttpStatusCode.InternalServerError)
                {
                    Model.StatusFlg = false;
                    Model.ExceptionStatus = "Internal Server Error";
                }
                // Every non-OK path ends with StatusFlg false and Success false, whichever branch
                // ran above.
                Model.StatusFlg = false;
                updateRequestStatus(false);
            }
        }

        /// <summary>
        /// Reads the second table by column position: 0 id, 1 name, 2 postcode, 3 city, 4 and 5
        /// coordinates, 6 distance, 7 sales area, 8 icon type, 9 photo, 10 street and 11 type. The
        /// third table supplies the total record count. Model.Shops is replaced on each call.
        /// </summary>
        private void prepareShopsListFromResponse(ShopsResponse dataResponse)
        {
            if (dataResponse == null)
            {
                Model.StatusFlg = false;
                Model.ExceptionStatus = "No Shops Retrived!";
            }
            else
            {
                try
                {
                    // The en-US culture gives the coordinate strings a dot as decimal separator,
                    // whatever the device culture is.
                    var culture = new CultureInfo("en-US");
                    Model.Shops = new ObservableCollection<ShopInfo>();
                    for (int i = 0; i < dataResponse.Table[1].Rows.Count; i++)
                    {
                        // This call runs outside the per-row try, so a row that is too short
                        // aborts the whole list through the outer catch.
                        DataResponseStructure(dataResponse, i);
                        // A row that throws here is skipped, and the loop continues with the next
                        // row.
                        try
                        {
                            string storeLatitude = "";
                            string storeLongitude = "";

                            string distance = "";

                            // The distance is shown in the UI culture, which on iOS is the
                            // installed one. If that culture is null, ToString falls back to the
                            // current culture.
                            CultureInfo cInfo = CultureInfo.DefaultThreadCurrentUICulture;
                           

                            if (Globals.RuntimePlatform.Equals("iOS"))
                                cInfo = CultureInfo.InstalledUICulture;

                            if (dataResponse.Table[1].Rows[i][4] != null)
                                storeLatitude = Convert.ToString(dataResponse.Table[1].Rows[i][4], culture);

                            if (dataResponse.Table[1].Rows[i][5] != null)
                                storeLongitude = Convert.ToString(dataResponse.Table[1].Rows[i][5], culture);

                            distance = DistanceCalculation(dataResponse, i, cInfo);

                            Model.Shops.Add(new ShopInfo
                            {
                                TDLInx = dataResponse.Table[1].Rows[i][0].ToString(),
                                storeName = dataResponse.Table[1].Rows[i][1]?.ToString(),
                                postcode = dataResponse.Table[1].Rows[i][2]?.ToString(),
                                city = dataResponse.Table[1].Rows[i][3]?.ToString(),
                                storeLatitude = storeLatitude,
                                storeLongitude = storeLongitude,
                                distance = distance,
                                salesArea = dataResponse.Table[1].Rows[i][7]?.ToString(),
                                iconType = dataResponse.Table[1].Rows[i][8]?.ToString(),
                                PhotoURL = dataResponse.Table[1].Rows[i][9]?.ToString(),
                                street = dataResponse.Table[1].Rows[i][10]?.ToString(),
                                type = UppercaseWords(dataResponse.Table[1].Rows[i][11]?.ToString())
                            });
                        }
                        catch (Exception ex)
                        {
                             Console.WriteLine(ex.Message);
                        }
                    }
                    CentralDataManager.Instance.ShopsData.SaveRecordNumber(dataResponse.Table[2].TotalRecNumber);
                }
                catch (Exception ex)
                {
                    // Shops added before the failure stay in Model.Shops, but the request is then
                    // reported as failed.
                    Model.ExceptionStatus = "Invalid Shops Data!";
                    Console.WriteLine(ex.Message);
                }
            }
        }

        /// <summary>
        /// Returns an empty string if the URL is empty or the download fails.
        /// </summary>
        public string ConvertImageURLToBase64(string url)
        {
            StringBuilder _sb = new StringBuilder();

            if (!String.IsNullOrEmpty(url))
            {
                Byte[] imageBytes = this.GetImage(url);
                if (imageBytes != null)
                    _sb.Append(Convert.ToBase64String(imageBytes, 0, imageBytes.Length));
            }
            return _sb.ToString();
        }

        private byte[] GetImage(string url)
        {
            Stream stream = null;
            byte[] buf;

            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                HttpWebResponse response = (HttpWebResponse)req.GetResponse();
                stream = response.GetResponseStream();

                using (BinaryReader br = new BinaryReader(stream))
                {
                    // Reads exactly the number of bytes given in ContentLength. Any exception
                    // along the way makes the method return null.
                    int len = (int)(response.ContentLength);
                    buf = br.ReadBytes(len);
                    br.Close();
                }
                stream.Close();
                response.Close();
            }
            catch (Exception)
            {
                buf = null;
            }
            return (buf);
        }

        /// <summary>
        /// Fills defaults in place before the row is read. A null photo becomes "", a null sales
        /// area becomes "No sales area", and an empty or null type becomes "--", so that
        /// UppercaseWords and the legend never see a null.
        /// </summary>
        private static void DataResponseStructure(ShopsResponse dataResponse, int i)
        {
            if (dataResponse.Table[1].Rows[i][9] == null || dataResponse.Table[1].Rows[i][9].ToString() == "")
            {
                dataResponse.Table[1].Rows[i][9] = "";
            }
            if (dataResponse.Table[1].Rows[i][7] == null)
            {
                dataResponse.Table[1].Rows[i][7] = "No sales area";
            }
            if (dataResponse.Table[1].Rows[i][11] == null || dataResponse.Table[1].Rows[i][11].ToString() == "")
            {
                dataResponse.Table[1].Rows[i][11] = "--";
            }
        }

        /// <summary>
        /// Column 6 is divided by 1000 and rounded to two places. For example, 1534 becomes 1.534,
        /// then 1.53, shown as "1.53" in en-US or "1,53" in de-DE. A missing value is shown as 0 in
        /// "N" format.
        /// </summary>
        private static string DistanceCalculation(ShopsResponse dataResponse, int i, CultureInfo cInfo)
        {
            string distance = "";

            if (dataResponse.Table[1].Rows[i][6] != null)
            {
                distance = (Math.Round((Double.Parse(dataResponse.Table[1].Rows[i][6].ToString()) / 1000), 2)).ToString("N", cInfo);
            }
            else
            {
                distance = 0.ToString("N", cInfo);
            }

            return distance;
        }

        private void updateRequestStatus(bool isSuccess)
        {
            // Success and StatusFlg always end with the same value.
            Model.Success = isSuccess;
            if (!isSuccess)
            {
                Model.StatusFlg = false;
            }
            else
            {
                Model.StatusFlg = true;
            }
        }

        private static string UppercaseWords(string value)
        {
            // The value is lowercased and trimmed before capitalising, so "  SUPER market "
            // becomes "Super Market". A null value throws here, so callers pass non-null text.
            value = value.ToLower().Trim();
            char[] array = value.ToCharArray();
            // Handle the first letter in the string.
            if (array.Length >= 1)
            {
                if (char.IsLower(array[0]))
                {
                    array[0] = char.ToUpper(array[0]);
                }
            }
            // Scan through the letters, checking for spaces.
            // ... Uppercase the lowercase letters following spaces.
            for (int i = 1; i < array.Length; i++)
            {
                if (array[i - 1] == ' ')
                {
                    if (char.IsLower(array[i]))
                    {
                        array[i] = char.ToUpper(array[i]);
                    }
                }
            }
            return new string(array);
        }
    }

}
