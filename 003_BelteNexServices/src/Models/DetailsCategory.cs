/*
 * Holds one field row of a details view: its category, field name, value and criterion id, with
 * bindable flags for entry enabling, image visibility and a text-changed marker that recolors the
 * value. Only entryTextChangeFlag, ImageVisbility and EntryEnabling raise notifications; the plain
 * string properties do not.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BelteNex.Services.Models
{
    public class DetailsCategory : INotifyPropertyChanged
    {
        private bool _entryEnable = false;

        private bool _entryTextChange = false;

        private bool _imageVisbile = true;

        public string Id { get; set; }

        public string CategoryName { get; set; }

        public string FieldName { get; set; }

        public string Value { get; set; }

        public string apinote_Value { get; set; }

        public string CritID { get; set; }

        /// <summary>
        /// Setting this raises "colorValue" rather than its own name, so bindings on the color
        /// refresh while bindings on the flag itself are not told.
        /// </summary>
        public bool entryTextChangeFlag
        {
            get { return _entryTextChange; }
            set
            {
                _entryTextChange = value;

                OnPropertyChanged("colorValue");
            }
        }

        public string colorValue
        {
            get
            {
                // Example: once the flag is set true, a bound label switches from "#000000" to
                // "#B21DAC".
                if (entryTextChangeFlag)
                {
                    return "#B21DAC";
                }
                else
                {
                    return "#000000";
                }
            }
        }

        public bool ImageVisbility
        {
            get { return _imageVisbile; }
            set
            {
                _imageVisbile = value;
                OnPropertyChanged("ImageVisbility");
            }
        }

        public bool EntryEnabling
        {
            get { return _entryEnable; }
            set
            {
                _entryEnable = value;
                OnPropertyChanged("EntryEnabling");
            }
        }

        public void RaisedOnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string nameOfProperty = null)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(nameOfProperty));
        }
    }
}
