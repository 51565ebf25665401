/*
 * Exposes a read-only device identifier and connectivity state to shared code.
 */
namespace BelteNex.Services
{
    public interface IPlatformServices
    {
        string DeviceId { get; }
        bool IsOnline { get; }
    }
}
