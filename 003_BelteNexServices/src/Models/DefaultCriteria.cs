using System.Collections.Generic;
using BelteNex.Services.ModelClasses;

namespace BelteNex.Services.Models
{
    /// <summary>
    /// A default search criterion of the data area, joined with the operators of its type.
    /// </summary>
    public class DefaultCriteria
    {
        public string critId { get; set; }
        public string critName { get; set; }
        public string critType { get; set; }
        public bool isDropDown { get; set; }
        public bool isAjax { get; set; }
        public string OperatorValue { get; set; }
        public List<Oplist> oplist { get; set; }
        public Oplist SelectedOperator { get; set; }
    }
}
