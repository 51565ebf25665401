namespace BelteNex.Services.Interfaces
{
    /// <summary>
    /// Manages the app's content pages; PageLoader holds the one in use.
    /// </summary>
    public interface IContentPageManager
    {
        void ReloadStores();
    }
}
