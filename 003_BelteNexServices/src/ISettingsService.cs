/*
 * Contract for user settings: loading and posting country, language and nearby-shop distance,
 * choosing a legend field, and loading, saving and clearing icon mappings for a criterion.
 */
using System;
using System.Collections.Generic;
using BelteNex.Services.Models;
using BelteNex.Services.ViewModels;

namespace BelteNex.Services
{
    public interface ISettingsService
    {
        SettingsViewModel Model { get; set; }
        void LoadSettings(Action onLoaded = null);
        void PostSetting(string country, string language, int distance4ShopsNearMe);

        void GetLegendField(string dataAreaId);
        void PostLegendField(string critId);
        void GetPickList(string CriterId, string DataAreaId);
        void SaveFieldsAndIconsMapping(string criteriaId, List<SetIconModel> mappingIconList);
        void GetIconForCriteria(string criteriaId);
        void ClearIconForCriteria(string criteriaId);
    /// <summary>
    /// Has the same parameter types as the picklist paging calls in the search field picker and new
    /// customer notification contracts.
    /// </summary>
    void GetMorePickList(string criteriaID, string searchstr, int start, int limit, string dataAreaID);
}
}
