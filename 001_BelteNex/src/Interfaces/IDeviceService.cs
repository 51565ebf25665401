namespace BelteNex.Services.Interfaces
{
    /// <summary>
    /// The phone the app runs on, as the platform part registers it.
    /// </summary>
    public interface IDeviceService : BelteNex.Services.IPlatformServices
    {
    }
}
