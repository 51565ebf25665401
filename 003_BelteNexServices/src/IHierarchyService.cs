/*
 * Contract for browsing company hierarchies by company type, hierarchy type and TDLinx, including
 * node, sub-node and result-list queries.
 */
using BelteNex.Services.Models;
using BelteNex.ViewModels;

namespace BelteNex.Services
{
    public interface IHierarchyService
    {
        HierarchiesViewModel Model { get; set; }
        /// <summary>
        /// The only member that returns its HierarchiesViewModel directly, while every other method
        /// returns nothing.
        /// </summary>
        HierarchiesViewModel GetHierarchyCompanyNodes(string tdLinx, int hierarchyTypeId);
        void GetCompanyTypeByHierarchy();
        void GetCompanySubNodes(string tdLinx, int hierarchyTypeId);
        void GetHierarchiesContinueWith(int hierarchyTypeId);
        void ResultListByHierarchies(ResultListByHierarchiesModel resultListByHierarchiesModel);
        void GetCompanyLevelHierarchies(int CompanyTypeId);
    }
}
