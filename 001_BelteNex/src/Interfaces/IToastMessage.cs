namespace BelteNex
{
    /// <summary>
    /// A short text shown by the platform over the current screen.
    /// </summary>
    public interface IToastMessage
    {
        void ShowLongAlert(string message);
        void ShowShortAlert(string message);
    }
}
