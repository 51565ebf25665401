/*
 * A plain pair of a picklist id and its value, both strings.
 */
namespace BelteNex.Services.Models
{
    public class CaltaviaSearchPicklist
    {
        public string picklistId { get; set; }
        public string picklistValue { get; set; }
    }
}
