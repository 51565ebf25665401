using System.Collections.Generic;

namespace BelteNex.Services.ModelClasses
{
    /// <summary>
    /// Model class for Data passed from the UI to create a query
    /// </summary>
    public class SearchQueryInput
    {
        /// <summary>
        /// Search input from the UI; recordFrom and recordNumber select the page of results to
        /// fetch.
        /// </summary>
        public double latitude { get; set; }
        public double longitude { get; set; }
        public int distance { get; set; }
        public int recordFrom { get; set; }
        public int recordNumber { get; set; }
        public int dataAreaId { get; set; }
        public string name { get; set; }

        /// <summary>
        /// Gets or sets List of Crieria selected and valued added.
        /// </summary>
        public List<Criterion> criteria { get; set; }

        /// <summary>
        /// Gets the Failed.
        /// </summary>
        public bool Failed { get; internal set; }

        /// <summary>
        /// Gets the Success.
        /// </summary>
        public bool Success { get; internal set; }
    }

    /// <summary>
    /// One selected criterion; valFrom and valTo are strings, and which of them the operator uses
    /// is decided by the API.
    /// </summary>
    public class Criterion
    {
        /// <summary>
        /// Gets or sets the CritId for the criteria selected.
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// Gets or sets the Operator of the criteria selected.
        /// </summary>
        public string Operator { get; set; }

        /// <summary>
        /// Gets or sets the minimum value.
        /// </summary>
        public string valFrom { get; set; }

        /// <summary>
        /// Gets or sets the maximum value.
        /// </summary>
        public string valTo { get; set; }
    }
}
