using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BelteNex
{
    /// <summary>
    /// The kind of place the autocomplete suggests; All sets no filter.
    /// </summary>
    public enum PlaceType
    {
        All,
        Cities
    }

    /// <summary>
    /// Place autocomplete and place details, asked of the places service at BELTENEX_PLACES_URL
    /// (Google's Places API when the variable is not set).
    /// </summary>
    public static class Places
    {
        const string DefaultPlacesUrl = "https://maps.googleapis.com/maps/api";
        static readonly HttpClient client = new HttpClient();

        static string BaseUrl
        {
            get
            {
                var url = Environment.GetEnvironmentVariable("BELTENEX_PLACES_URL");
                return (string.IsNullOrEmpty(url) ? DefaultPlacesUrl : url).TrimEnd('/');
            }
        }

        /// <summary>
        /// The suggestions for the text; an empty list when the service cannot be reached.
        /// </summary>
        public static async Task<AutoCompleteResult> GetPlaces(string input, string apiKey, PlaceType type)
        {
            var url = BaseUrl + "/place/autocomplete/json?input=" + WebUtility.UrlEncode(input) + "&key=" + WebUtility.UrlEncode(apiKey);
            if (type == PlaceType.Cities)
            {
                url += "&types=(cities)";
            }
            try
            {
                var json = await client.GetStringAsync(url);
                return JsonConvert.DeserializeObject<AutoCompleteResult>(json);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return new AutoCompleteResult { Status = "UNKNOWN_ERROR", AutoCompletePlaces = new List<AutoCompletePrediction>() };
            }
        }

        /// <summary>
        /// The place's name and coordinates, or null when it cannot be had.
        /// </summary>
        public static async Task<Place> GetPlace(string placeId, string apiKey)
        {
            var url = BaseUrl + "/place/details/json?placeid=" + WebUtility.UrlEncode(placeId) + "&key=" + WebUtility.UrlEncode(apiKey);
            try
            {
                var json = JObject.Parse(await client.GetStringAsync(url));
                if ((string)json["status"] != "OK")
                {
                    return null;
                }
                return new Place(json);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return null;
            }
        }
    }
}
