/*
 * Two named groups that are themselves observable collections, one of selectable criteria trees
 * and one of store fields. Each constructor fills the collection from the given items and stores
 * the name, and ToString returns that name, so any text display of a group shows its name.
 */
using System.Collections.ObjectModel;
using BelteNex.ModelClasses;
using BelteNex.Services.ModelClasses;

namespace BelteNex.Services.ModelClasses
{
    public class CriteriasGroup : ObservableCollection<SelectableItemWrapper<CriteriaTree>>
    {
        public string GroupName { get; private set; }

        /// <summary>
        /// The base constructor copies the items into this collection. Later adds to or removals
        /// from criterias do not reach this group.
        /// </summary>
        public CriteriasGroup(string name, ObservableCollection<SelectableItemWrapper<CriteriaTree>> criterias)
            : base(criterias)
        {
            GroupName = name;
        }

        public override string ToString()
        {
            return GroupName;
        }
    }

    public class NotificationsGroup : ObservableCollection<BelteNex.Services.Models.CustomerNotificationCriteria.StoreFields>
    {
        public string GroupName { get; private set; }

        public NotificationsGroup(string name, ObservableCollection<BelteNex.Services.Models.CustomerNotificationCriteria.StoreFields> criterias)
            : base(criterias)
        {
            GroupName = name;
        }

        public override string ToString()
        {
            return GroupName;
        }
    }
}
