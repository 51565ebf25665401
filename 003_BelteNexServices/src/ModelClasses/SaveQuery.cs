/*
 * Holds a named query for one data area, with its id, distance and criteria, each carrying an
 * operator and a value range.
 */
using System.Collections.Generic;

namespace BelteNex.Services.ModelClasses
{
    public class SaveQuery
    {
        public int dataAreaId { get; set; }
        public int queryID { get; set; }
        public string name { get; set; }
        public int distance { get; set; }
        public List<CriteriaWithOperator> criteriaWithOperators { get; set; }
    }
}
