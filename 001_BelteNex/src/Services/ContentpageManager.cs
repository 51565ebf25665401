using BelteNex.Services.Interfaces;
using Xamarin.Forms;

namespace BelteNex.Services.Implementations
{
    public class ContentpageManager : IContentPageManager
    {
        private readonly IDeviceService _deviceService;

        public ContentpageManager(IDeviceService deviceService)
        {
            _deviceService = deviceService;
        }

        /// <summary>
        /// Asks the pages to load their stores again, as App does when the connection changes.
        /// </summary>
        public void ReloadStores()
        {
            MessagingCenter.Send((App)Application.Current, "RefreshPage");
        }
    }
}
