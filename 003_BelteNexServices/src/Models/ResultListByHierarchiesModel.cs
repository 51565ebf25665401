/*
 * Request values for one page of a hierarchy result list: a position, a group id, a start record,
 * a record count and a TDLinx. One constructor sets all of them.
 */
namespace BelteNex.Services.Models
{
    public class ResultListByHierarchiesModel
    {
        public double latitude { get; set; }
        public double longitude { get; set; }
        public int resultGroupId { get; set; }
        public int recordfrom { get; set; }
        public int recordnumber { get; set; }
        public string tdLinx { get; set; }

        public ResultListByHierarchiesModel(double lat, double lon, int resultGroupId, int recordfrom, int recordnumber, string tdLinx)
        {
            latitude = lat;
            longitude = lon;
            this.resultGroupId = resultGroupId;
            this.recordfrom = recordfrom;
            this.recordnumber = recordnumber;
            this.tdLinx = tdLinx;
        }

        public override string ToString()
        {
            // Example: (1.5, 2.5, 7, 0, 20, "T") gives "latitude : 1.5,longitude:
            // 2.5,resultGroupId:7,recordFrom:0,recordNumber:20,tdLinx:T". The doubles are
            // formatted with the current culture.
            return string.Format("latitude : {0},longitude: {1},resultGroupId:{2},recordFrom:{3},recordNumber:{4},tdLinx:{5}", latitude, longitude, resultGroupId, recordfrom, recordnumber,tdLinx);
        }
    }
}
