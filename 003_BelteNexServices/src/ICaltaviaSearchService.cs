/*
 * Requests a picklist by project and search string, with the limit passed as a string.
 */
namespace BelteNex.Services
{
    public interface ICaltaviaSearchService
    {
        void GetCaltaviaSearchPicklist(string project,string searchString,string limit);
    }
}
