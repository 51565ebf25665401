/*
 * Models an autocomplete response: the JSON predictions array deserializes into
 * AutoCompletePlaces, beside the status string.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BelteNex
{
    public class AutoCompleteResult
    {
        [JsonProperty("status")]
        public string Status { get; set; }
        [JsonProperty("predictions")]
        public List<AutoCompletePrediction> AutoCompletePlaces { get; set; }
    }
}
