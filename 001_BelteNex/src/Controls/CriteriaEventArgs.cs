using System;
using BelteNex.ModelClasses;
using BelteNex.Services.ModelClasses;

namespace BelteNex.Controls
{
    /// <summary>
    /// The criterion of the CriteriaField that raised the event.
    /// </summary>
    public class CriteriaEventArgs : EventArgs
    {
        public SelectableItemWrapper<CriteriaTree> CriteriaTree { get; set; }
    }
}
