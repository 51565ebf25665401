namespace BelteNex.Controls
{
    /// <summary>
    /// The strip a TopMenuBar shows. MainMenu, the map page's strip, is the default.
    /// </summary>
    public enum TopMenuBarItems
    {
        MainMenu,
        OnlySave,
        NoMenu,
        SettingsIconPage,
        SettingLegendMenu,
        HierarchiesMenu,
        NotificationMenu,
        SearchAndSave,
        SearchMenu,
        EditSavedQueries,
        StoreListMenu,
        StoreDetailMenu
    }
}
