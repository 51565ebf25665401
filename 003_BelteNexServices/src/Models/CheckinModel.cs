using System;

namespace BelteNex.Services.Models
{
    /// <summary>
    /// A check-in as posted to the server and as kept in the offline files. The constructor's
    /// parameter names match the properties, so the JSON is read back through it.
    /// </summary>
    public class CheckinModel
    {
        public CheckinModel(string tdLinx, string comment, double latitude, double longitude, string timeZone, DateTime checkinDateTime)
        {
            TDLinx = tdLinx;
            Comment = comment;
            Latitude = latitude;
            Longitude = longitude;
            TimeZone = timeZone;
            CheckinDateTime = checkinDateTime;
        }

        public string TDLinx { get; set; }
        public string Comment { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string TimeZone { get; set; }
        public DateTime CheckinDateTime { get; set; }
    }
}
