/*
 * Update payload for a customer notification: a remark, a geocode, a check geocode, a picture and
 * a list of Fields, each a criterion id with a value. UpdateNotificationModle holds the same id
 * and value pair, but takes them through its constructor and formats them in ToString.
 */
using System.Collections.Generic;

namespace BelteNex.Services.Models
{
    public class UpdateCustomerNotificationObject
    {
        public string Remark { get; set; }
        public string Geocode { get; set; }
        public string CheckGeocode { get; set; }
        public string Picture { get; set; }
        public List<Fields> fields { get; set; }
    }

    public class Fields
    {
        public string critId { get; set; }
        public string value { get; set; }
    }


    public class UpdateNotificationModle
    {
        public string critId { get; set; }
        public string value { get; set; }
        public UpdateNotificationModle(string critId, string value)
        {
            this.critId = critId;
            this.value = value;
        }

        public override string ToString()
        {
            // Example: ("c1", "v") gives " critId: c1 value : v", with a leading space.
            return string.Format(" critId: {0} value : {1}", critId, value);
        }
    }
}
