using BelteNex.Services.Interfaces;

namespace BelteNex.Controls
{
    public static class PageLoader
    {
        /// <summary>
        /// Stays null until a page manager is assigned.
        /// </summary>
        public static IContentPageManager AppPagesManager { get; set; }
    }
}
