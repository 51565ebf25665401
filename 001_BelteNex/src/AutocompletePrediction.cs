/*
 * Holds one place prediction read by Newtonsoft.Json; each JsonProperty attribute maps a property
 * to its lowercase or snake_case JSON key.
 */
using Newtonsoft.Json;

namespace BelteNex
{
    public class AutoCompletePrediction
    {
        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("id")]
        public string ID { get; set; }
        [JsonProperty("place_id")]
        public string Place_ID { get; set; }
        [JsonProperty("reference")]
        public string Reference { get; set; }
    }
}
