/*
 * Holds one name and value pair, both plain strings.
 */
namespace BelteNex.Services.ModelClasses
{
    public class TDCookie
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
