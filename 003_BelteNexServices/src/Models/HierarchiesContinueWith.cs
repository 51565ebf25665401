/*
 * Holds a list of ContinueWithItem entries, each an integer group id and a group name.
 */
using System.Collections.Generic;

namespace BelteNex.Services.Models
{
    public class ContinueWithItem
    {
        public int groupId { get; set; }
        public string groupName { get; set; }
    }

    public class HierarchiesContinueWith
    {
        public List<ContinueWithItem> items { get; set; }
    }
}
