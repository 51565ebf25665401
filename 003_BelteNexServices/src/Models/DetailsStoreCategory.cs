/*
 * One category line: integer ID and sort, a header, a field name and its value.
 */
namespace BelteNex.Services.Models
{
    public class DetailsStoreCategory
    {
        public int ID { get; set; }
        public int sort { get; set; }
        public string CategoryHeader { get; set; }
        public string FieldName { get; set; }
        public string Value { get; set; }
    }
}
