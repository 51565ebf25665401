using Xamarin.Forms.Maps;

using BelteNex.Services.ModelClasses;

namespace BelteNex
{
    /// <summary>
    /// A map pin that carries the shop it stands for.
    /// </summary>
    public class BelteNexMapPin : Pin
    {
        public string TDLinx { get; set; }
        public string Url { get; set; }
        public string Info { get; set; }
        public ShopInfo ShopInfo { get; set; }
    }
}
