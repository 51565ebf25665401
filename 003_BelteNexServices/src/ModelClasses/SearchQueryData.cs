using System.Collections.Generic;

namespace BelteNex.Services.ModelClasses
{
    /// <summary>
    /// Model class for Data passed from the UI to create a query
    /// </summary>
    public class SearchQueryData
    {
        /// <summary>
        /// Position, radius, paging window and data area for one search run, kept so the same
        /// search can be repeated.
        /// </summary>
        public double latitude { get; set; }
        public double longitude { get; set; }
        public int distance { get; set; }
        public int recordFrom { get; set; }
        public int recordNumber { get; set; }
        public int dataAreaId { get; set; }
        public List<Criterion> criteria { get; set; }
        /// <summary>
        /// Property name is kept as spelled because JSON binding matches on it.
        /// </summary>
        public int qureyId { get; set; }
    }
}
