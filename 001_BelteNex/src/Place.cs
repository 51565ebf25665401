using Newtonsoft.Json.Linq;

namespace BelteNex
{
    public class Place
    {
        /// <summary>
        /// Gets and sets the value for the Name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets and sets the value for the Latitude.
        /// </summary>
        public double Latitude { get; set; }

        /// <summary>
        /// Gets and sets the value for the Longitude.
        /// </summary>
        public double Longitude { get; set; }

        /// <summary>
        /// Gets and sets the value for the Raw.
        /// </summary>
        public string Raw { get; set; }

        /// <summary>
        /// Initializes a new instance of the Place class.
        /// </summary>
        /// <param name="jsonObject">as object</param>
        public Place(JObject jsonObject)
        {
            // Expects result.geometry.location with lat and lng; a missing object on this path or
            // a missing coordinate throws, while a missing name leaves Name null.
            Name = (string)jsonObject["result"]["name"];
            Latitude = (double)jsonObject["result"]["geometry"]["location"]["lat"];
            Longitude = (double)jsonObject["result"]["geometry"]["location"]["lng"];
            // Kept as the whole reply in indented JSON text.
            Raw = jsonObject.ToString();
        }
    }
}
