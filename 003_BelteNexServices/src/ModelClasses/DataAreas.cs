/*
 * Holds one data area's id and name as plain strings.
 */
namespace BelteNex.Services.ModelClasses
{
    public class DataAreas
    {
        public string dataAreaId { get; set; }
        public string dataAreaName { get; set; }
    }
}
