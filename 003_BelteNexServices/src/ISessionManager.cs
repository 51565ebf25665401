namespace BelteNex.Services
{
    /// <summary>
    /// This interface will be used to save session on (android/ios)
    /// </summary>
    public interface ISessionManager
    {
        string Token { get; set; }
    }
}
