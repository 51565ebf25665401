/*
 * Holds one picklist entry: its id and its value, both text.
 */
namespace BelteNex.Services.Models
{
    public class PickListRecord
    {
        public string picklistId { get; set; }
        public string picklistValue { get; set; }
    }
}
