/*
 * Holds one string property, cooke, which callers set and read.
 */
namespace BelteNex.Services.ModelClasses
{
    public class Sessions
    {
        public string cooke { get; set; }
    }
}
