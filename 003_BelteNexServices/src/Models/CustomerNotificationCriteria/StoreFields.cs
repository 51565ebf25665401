using Newtonsoft.Json;

namespace BelteNex.Services.Models.CustomerNotificationCriteria
{
    /// <summary>
    /// One customer-notification field. Fields with isSelectable false head a group; the others
    /// point to their group through parentCritId.
    /// </summary>
    public class StoreFields
    {
        public string critId { get; set; }
        public string critName { get; set; }
        public string critType { get; set; }
        public string parentCritId { get; set; }
        public bool isDropDown { get; set; }
        public bool isAjax { get; set; }
        public bool isSelectable { get; set; }
        public bool isEnabled { get; set; }
        public int sort { get; set; }
        public string groupID { get; set; }
        public string groupTitle { get; set; }
        public string Value { get; set; }
        public string Apinote_Value { get; set; }

        /// <summary>
        /// Reads and writes critName; it is not a JSON member of its own.
        /// </summary>
        [JsonIgnore]
        public string CritName
        {
            get
            {
                return critName;
            }
            set
            {
                critName = value;
            }
        }
    }
}
