using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelteNex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditNotificationLatestPage : ContentPage
    {
        public EditNotificationLatestPage()
        {
            InitializeComponent();
        }

        private sealed class FieldCellTemplate
        {
            internal object LoadDataTemplate()
            {
                var grid = new Grid
                {
                    Padding = new Thickness(5),
                    VerticalOptions = LayoutOptions.Center
                };
                // Columns 0 and 2 share the width left after the fixed 2 + 30 + 10 = 42 units in a
                // 3:4 ratio; for a 352-wide row less 5 padding per side, (342 - 42) splits into
                // about 128.6 and 171.4.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });

                var fieldNameLabel = new Label
                {
                    FontFamily = "AtrikBold",
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = Color.Black,
                    Margin = GetPlatformMargin()
                };
                // Field name and value are bound by property name, so the row's binding context
                // needs FieldName and Value properties; a missing one leaves that label empty.
                fieldNameLabel.SetBinding(Label.TextProperty, "FieldName");
                Grid.SetRow(fieldNameLabel, 0);
                Grid.SetColumn(fieldNameLabel, 0);
                Grid.SetColumnSpan(fieldNameLabel, 2);
                grid.Children.Add(fieldNameLabel);

                // The separator text is fixed and not bound, so it shows the same in every row.
                var separatorLabel = new Label
                {
                    FontFamily = "AtrikBold",
                    Text = ":",
                    FontSize = 10,
                    VerticalOptions = LayoutOptions.Center,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = Color.Black,
                    Margin = new Thickness(5, 0, 5, 0)
                };
                Grid.SetRow(separatorLabel, 0);
                Grid.SetColumn(separatorLabel, 1);
                Grid.SetColumnSpan(separatorLabel, 2);
                grid.Children.Add(separatorLabel);

                var valueLabel = new Label
                {
                    FontFamily = "AtrikRegular",
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    TextColor = Color.Black,
                    Margin = GetPlatformMargin()
                };
                valueLabel.SetBinding(Label.TextProperty, "Value");
                Grid.SetRow(valueLabel, 0);
                Grid.SetColumn(valueLabel, 2);
                Grid.SetColumnSpan(valueLabel, 4);
                grid.Children.Add(valueLabel);

                // The edit icon is created hidden; a hidden child does not take part in the grid's
                // layout, so the two text columns keep their share.
                var editImage = new Image
                {
                    Source = "ic_edit_field",
                    IsVisible = false,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 30,
                    HeightRequest = 30,
                    HorizontalOptions = LayoutOptions.End
                };
                Grid.SetRow(editImage, 0);
                Grid.SetColumn(editImage, 3);
                Grid.SetColumnSpan(editImage, 4);
                grid.Children.Add(editImage);

                // The row is returned as object in a ViewCell, matching the Func<object> a
                // DataTemplate takes, so each call builds a fresh, independent row.
                return new ViewCell { View = grid };
            }

            /// <summary>
            /// Android labels get a 5-unit top margin and every other platform gets none, so the
            /// field name and value sit slightly lower on Android only.
            /// </summary>
            private static Thickness GetPlatformMargin()
            {
                return Device.RuntimePlatform == Device.Android
                    ? new Thickness(0, 5, 0, 0)
                    : new Thickness(0);
            }
        }
    }
}
