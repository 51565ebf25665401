/*
 * Contract for managing saved queries: listing them, loading one query's criteria, deleting and
 * updating, with separate view models for the list and for the criteria.
 */
using System;
using BelteNex.Services.ModelClasses;
using BelteNex.ViewModels;
using BelteNex.Services.ViewModels;

namespace BelteNex.Services
{
    public interface ISavedQueryService
    {
        void GetSavedQueriesList();
        void GetSavedQueryCriterias(string queryID, bool isMobile);
        void DeleteQuery(String queryID);
        SavedQueriesViewModel Model { get; set; }
        CriteriaViewModel criteriaViewModel { get; set; }
        void UpdateEditedSaveQuery(SaveQuery saveQuery);
    }
}
