namespace BelteNex.Services.Models
{
    /// <summary>
    /// One row of the map legend: a field value, its pin icon and how many shown shops have it.
    /// </summary>
    public class LegendItem
    {
        public string Value { get; set; }
        public string Icon { get; set; }
        public int ItemsCount { get; set; }
    }
}
