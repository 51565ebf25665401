using System;
using System.Globalization;
using BelteNex.Services.ModelClasses;
using Xamarin.Forms;

namespace BelteNex.Controls
{
    /// <summary>
    /// One row of EditOwnField: the field's name and an editor for its value, chosen by the field's
    /// type. A "date" field takes a DatePicker and holds the picked DateTime; a "boolean" field
    /// takes a Switch and holds "1" or "0"; any other field takes an Entry and holds its text.
    /// </summary>
    public class OwnFieldCell : ViewCell
    {
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            var field = BindingContext as OwnFieldItem;
            if (field == null)
            {
                View = null;
                return;
            }

            var layout = new StackLayout { Padding = new Thickness(10, 5, 10, 5), Spacing = 2 };
            layout.Children.Add(new Label
            {
                FontFamily = "AtrikBold",
                Text = field.name,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black
            });

            if (field.type == "date")
            {
                var datePicker = new DatePicker { Format = "yyyy-MM-dd", TextColor = Color.Black };
                if (field.value is DateTime date)
                {
                    datePicker.Date = date;
                }
                else if (DateTime.TryParse(field.value?.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                {
                    datePicker.Date = date;
                }
                datePicker.DateSelected += (s, e) => field.value = e.NewDate;
                layout.Children.Add(datePicker);
            }
            else if (field.type == "boolean")
            {
                // The stored "Yes"/"No" is held as "1"/"0", the form the save compares and sends.
                var text = field.value?.ToString();
                if (text == "Yes")
                    field.value = "1";
                else if (text == "No")
                    field.value = "0";
                var toggle = new Switch
                {
                    IsToggled = field.value?.ToString() == "1",
                    HorizontalOptions = LayoutOptions.Start
                };
                toggle.Toggled += (s, e) => field.value = e.Value ? "1" : "0";
                layout.Children.Add(toggle);
            }
            else
            {
                var entry = new TDBorderedEntry
                {
                    FontFamily = "AtrikRegular",
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Entry)),
                    TextColor = Color.Black
                };
                entry.SetBinding(Entry.TextProperty, new Binding(nameof(OwnFieldItem.value), BindingMode.TwoWay));
                layout.Children.Add(entry);
            }

            View = layout;
        }
    }
}
