/*
 * Enumerates page identifiers whose values are implicit, so inserting or reordering members shifts
 * the number of every later member.
 */
namespace BelteNex.Services.Data
{
    public enum TDPageNames
    {

        AdvancedSearch,
        CheckInHistory,
        EditOwnData,
        Hierarchies,
        Home,
        LengendFieldSelection,
        LegendIconsMapping,
        NewCheickIn,
        OfflineList,
        Settings,
        ShopsNearMe,
        SignIn,
        StoresList,
        StoreDetails,
        SignInPage,
        MainPage,
        SavedQueries
    }
}
