using System.ComponentModel;

namespace BelteNex.Services.Models
{
    /// <summary>
    /// A selectable picklist option; Selected changes are not announced, since PropertyChanged is
    /// never raised here.
    /// </summary>
    public class SearchFieldPicklist : INotifyPropertyChanged
    {
        public string picklistId { get; set; }
        public string picklistValue { get; set; }
        public bool Selected { get; set; } = false;

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
