/*
 * Request shape for a picklist: a criterion id, a dynamic flag, a position, a distance, a data
 * area and a list of CriterionDynamic filters. Each filter holds an id, an operator string, and
 * from and to values kept as strings.
 */
using System.Collections.Generic;

namespace BelteNex.Services.Models
{
    public class DynamicPicklist
    {
        public string criterId { get; set; } //id of criteria
        public bool isDynamic { get; set; }
        public double latitude { get; set; }
        public double longitude { get; set; }
        public int distance { get; set; }
        public int dataAreaId { get; set; }
        public List<CriterionDynamic> criteria { get; set; }
    }

    public class CriterionDynamic
    {
        public string id { get; set; }
        public string Operator { get; set; }
        public string valFrom { get; set; }
        public string valTo { get; set; }
    }
}
