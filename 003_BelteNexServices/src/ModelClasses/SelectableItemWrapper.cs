/*
 * Pairs a list item of any type with a ShowDelete flag. Setting either property raises
 * PropertyChanged, even when the new value equals the old one, so bound rows update whenever the
 * item or its flag is assigned.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BelteNex.ModelClasses
{
    /// <summary>
    /// Wraps an item shown in a selectable list; ShowDelete shows the row's remove icon.
    /// </summary>
    public class SelectableItemWrapper<T> : INotifyPropertyChanged
    {
        private T _data;
        private bool _showDelete;

        public T Data
        {
            get
            {
                return _data;
            }
            set
            {
                _data = value;
                OnPropertyChanged("Data");
            }
        }

        public bool ShowDelete
        {
            get
            {
                return _showDelete;
            }
            set
            {
                _showDelete = value;
                OnPropertyChanged("ShowDelete");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The setters pass their names explicitly; CallerMemberName supplies the name only when a
        /// caller leaves the argument out.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }
}
