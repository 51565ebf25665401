namespace BelteNex.Controls
{
    /// <summary>
    /// The panel a BottomMenuBar shows; see BottomMenuBar.ConfigureMenu.
    /// </summary>
    public enum BottomMenuBarItems
    {
        BottomMenuBar,
        SearchCriteria,
        AddNotification,
        ToggleSwitch,
        NewNotifications
    }
}
