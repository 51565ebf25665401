using System.Collections.Generic;

namespace BelteNex.Services.Models
{
    /// <summary>
    /// The hierarchy types the user may browse; one of them is the default.
    /// </summary>
    public class HierarchiesType
    {
        public List<CompanyType> Items { get; set; }
    }

    public class CompanyType
    {
        public int TypeId { get; set; }
        public string TypeName { get; set; }
        public bool isDefault { get; set; }
    }
}
