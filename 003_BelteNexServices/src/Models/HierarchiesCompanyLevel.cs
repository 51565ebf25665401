/*
 * Nests two types: CompanyLevelItem, which holds a level id, name and icon, and CompanyLevelList,
 * an observable collection of those items.
 */
using System.Collections.ObjectModel;

namespace BelteNex.Services.Models
{
    public class HierarchiesCompanyLevel
    {
        public class CompanyLevelItem
        {
            public int LevelId { get; set; }
            public string LevelName { get; set; }
            public string LevelIcon { get; set; }
        }

        public class CompanyLevelList
        {
            public ObservableCollection<CompanyLevelItem> Items { get; set; }
        }
    }
}
