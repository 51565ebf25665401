/*
 * Runs a search from SearchQueryData without returning results, and exposes a settable
 * ResultListViewModel alongside it.
 */
using BelteNex.Services.ModelClasses;
using BelteNex.Services.ViewModels;

namespace BelteNex.Services
{
    public  interface IResultListService
    {
        void GetResultListByQuery(SearchQueryData obj);
        ResultListViewModel Model { get; set; }
    }
}
