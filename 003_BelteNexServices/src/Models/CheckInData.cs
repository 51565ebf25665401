/*
 * One check-in record: the user, the TDLinx, the time, a remark, the store's address parts, and
 * store and user coordinates. The time is held twice, as the DateTime checkinDate and as the
 * string chkinLocaldatetime, and nothing here keeps the two in step.
 */
using System;

namespace BelteNex.Services.Models
{
    public class CheckInData
    {
        public string User { get; set; }
        public string TDLinx { get; set; }
        public DateTime checkinDate { get; set; }
        public string Remark { get; set; }
        public string Address { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string Postcode { get; set; }
        public string City { get; set; }
        public string Street { get; set; }
        public string chkinLocaldatetime { get; set; }
        public double storeLatitude { get; set; }
        public double storeLongitude { get; set; }
        public double userLatitude { get; set; }
        public double userLongitude { get; set; }
    }
}
