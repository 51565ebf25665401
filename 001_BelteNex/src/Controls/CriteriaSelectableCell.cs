/*
 * A list cell that lays out a Switch to the left of a name label. The Switch's toggle state and
 * enabled state are bound to the row item's Selected and IsEnabled members. The label text comes
 * from critName, which is copied across only when the binding context changes.
 */
using Xamarin.Forms;

namespace BelteNex.Controls
{
    public class CriteriaSelectableCell : ViewCell
    {
        readonly Label lbName;

        public static readonly BindableProperty NameProperty =
            BindableProperty.Create("critName", typeof(string), typeof(CriteriaSelectableCell), null, BindingMode.TwoWay);

        public string critName
        {
            get { return (string)GetValue(NameProperty); }
            set { SetValue(NameProperty, value); }
        }

        public CriteriaSelectableCell()
        {
            lbName = new Label() { HorizontalOptions = LayoutOptions.StartAndExpand };

            Grid nameGrid = new Grid() { ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) } }, HorizontalOptions = LayoutOptions.FillAndExpand };

            nameGrid.Children.Add(lbName, 0, 0);

            // Combine the Grid and its Children into a ViewCell
            Grid rowGrid = new Grid()
            {
                Padding = 10,
                ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) } }
            };
            var switchdata = new Switch();
            // These paths resolve against the cell's binding context, which is the list item, so
            // that item must expose Selected and IsEnabled.
            switchdata.SetBinding(Switch.IsToggledProperty, "Selected");            
            switchdata.SetBinding(Switch.IsEnabledProperty, "IsEnabled");
            rowGrid.Children.Add(switchdata, 0, 0);
            rowGrid.Children.Add(nameGrid, 1, 0);

            View = rowGrid;
        }

        /// <summary>
        /// The label is written only here, and only when the context is not null. Later changes to
        /// critName alone do not reach lbName.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (BindingContext != null)
            {
                lbName.Text = this.critName;
            }
        }
    }
}
