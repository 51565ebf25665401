namespace BelteNex
{
    /// <summary>
    /// Opens the phone's location settings, so the user can switch the location on.
    /// </summary>
    public interface ILocationSettingsService
    {
        void OpenSettings();
    }
}
