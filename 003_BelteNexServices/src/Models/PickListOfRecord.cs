/*
 * A picklist option with an id, display value and icon; its auto-properties never call
 * OnPropertyChanged, so any notification must be raised by callers.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BelteNex.Services.Models
{
    public class PickListOfRecord : INotifyPropertyChanged
    {
        public int id { get; set; }
        public string picklistValue { get; set; }
        public string MappingIcon { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged([CallerMemberName] string propName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }
}
