using System;

namespace BelteNex.Services.Models
{
    /// <summary>
    /// One row of a check-in history, by store or by user. checkinDate is the server's time;
    /// LocalDatetime is the text shown, set by the history services.
    /// </summary>
    public class CheckInHistoryUserModel
    {
        public string TDLinx { get; set; }
        public string UserName { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string City { get; set; }
        public string Street { get; set; }
        public string Comments { get; set; }
        public DateTime checkinDate { get; set; }
        public string LocalDatetime { get; set; }
    }
}
