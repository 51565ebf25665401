using System.Linq;

namespace BelteNex.Services.ModelClasses
{
    /// <summary>
    /// Request item pairing a criterion id with an operator and a value range; all fields are
    /// strings so the API receives the values as entered.
    /// </summary>
    public class CriteriaWithOperator
    {
        /// <summary>
        /// CritID of the criteria
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// Gets or sets the selected operator.
        /// </summary>
        public string Operator { get; set; }

        /// <summary>
        /// Gets or sets the value from.
        /// </summary>
        public string valFrom { get; set; }

        /// <summary>
        /// Gets or sets the value to.
        /// </summary>
        public string valTo { get; set; }
    }
}
