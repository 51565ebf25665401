// Stand-in for Xamarin.Forms.Maps' Geocoder (package Xamarin.Forms.Maps): reverse geocoding is
// asked of the places service named by the environment variable BELTENEX_PLACES_URL.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Xamarin.Forms.Maps
{
    public class Geocoder
    {
        static readonly HttpClient client = new HttpClient();

        // The addresses found for the position, best first; none when the service is not set,
        // cannot be reached or finds nothing.
        public async Task<IEnumerable<string>> GetAddressesForPositionAsync(Position position)
        {
            var baseUrl = Environment.GetEnvironmentVariable("BELTENEX_PLACES_URL");
            if (string.IsNullOrEmpty(baseUrl))
                return Enumerable.Empty<string>();
            try
            {
                var url = string.Format(CultureInfo.InvariantCulture, "{0}/geocode/json?latlng={1},{2}",
                    baseUrl.TrimEnd('/'), position.Latitude, position.Longitude);
                var json = JObject.Parse(await client.GetStringAsync(url).ConfigureAwait(false));
                if ((string)json["status"] != "OK" || !(json["results"] is JArray results))
                    return Enumerable.Empty<string>();
                return results.Select(r => (string)r["formatted_address"]).Where(a => !string.IsNullOrEmpty(a)).ToList();
            }
            catch (Exception)
            {
                return Enumerable.Empty<string>();
            }
        }
    }
}
