/*
 * Contract for search-field picklists and the criteria tree, whose two view model properties are
 * write-only, so callers can inject them but cannot read them back.
 */
using BelteNex.Services.ViewModels;
using BelteNex.ViewModels;

namespace BelteNex.Services
{
    public interface ISearchFieldPickerService
    {
        void GetStoresListByCriteriaID(string criteriaID, string dataAreaID, bool isDynamicPickList);
        void GetMorePickList(string criteriaID, string searchstr, int start, int limit, string dataAreaID);
        CriteriaViewModel Model { set; }
        SearchFieldsViewModel model { set; }
        void RetrieveCriteriaTree();
    }
}
