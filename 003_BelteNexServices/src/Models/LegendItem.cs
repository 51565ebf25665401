namespace BelteNex.Services.Models
{
    /// <summary>
    /// Empty and internal, so it is not usable outside this assembly.
    /// </summary>
    class LegendItem
    {
    }
}
