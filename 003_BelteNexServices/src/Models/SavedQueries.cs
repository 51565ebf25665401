/*
 * Groups the types for saved queries: a list of named entries, each marked mobile or desktop, and
 * the serializable details that rebuild a query from CriteriaTree rows plus text-only criteria.
 * The PropertyChanged event is declared but is not raised here.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using BelteNex.Services.ModelClasses;

namespace BelteNex.Services.Models
{
    public class SavedQueries : INotifyPropertyChanged
    {
        public class SavedItems
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public bool IsMobile { get; set; }
            /// <summary>
            /// Always the opposite of IsMobile, so each entry counts as exactly one of the two.
            /// </summary>
            public bool IsDesktop => !IsMobile;
        }

        [Serializable]
        public class SavedQueryDetails
        {
            public bool isEditable { get; set; }
            public List<CriteriaTree> Criterias { get; set; }
            /// <summary>
            /// These entries carry only a description string, next to the structured Criterias
            /// list.
            /// </summary>
            public List<NECriteria> NECriterias { get; set; }
            public int QueryId { get; set; }
        }

        [Serializable]
        public class NECriteria
        {
            public string critDescription { get; set; }
        }

        public List<SavedItems> Items { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
