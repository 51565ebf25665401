using Plugin.GoogleAnalytics;
using Rg.Plugins.Popup.Pages;
using BelteNex.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelteNex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReadableNotificationByUser : ContentPage
    {
        public ReadableNotificationByUser()
        {
            InitializeComponent();
        }

        private DataTemplate CreateCriteriaTemplate()
        {
            // The factory runs once per realized cell, so every row gets its own grid and labels.
            // ListView templates must return a Cell, so the grid is wrapped in a ViewCell.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Padding = new Thickness(5),
                    VerticalOptions = LayoutOptions.Center
                };
                // The 4 and 30 columns are fixed, and the star columns split the remaining width
                // 2:3. For example, if 200 units remain, the name gets 80 and the value 120.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });

                var nameLabel = new Label
                {
                    FontFamily = "AtrikBold",
                    Margin = new Thickness(10, 0, 0, 0),
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = Color.Black
                };
                // Binding paths must match the item's property names exactly. A mismatch leaves
                // the label blank without throwing.
                nameLabel.SetBinding(Label.TextProperty, "critName");
                Grid.SetRow(nameLabel, 0);
                // Spanning into the 4-unit column lets long names use that gap before the colon.
                Grid.SetColumnSpan(nameLabel, 2);
                grid.Children.Add(nameLabel);

                var separatorLabel = new Label
                {
                    FontFamily = "AtrikBold",
                    Text = ":",
                    Margin = new Thickness(4, 0, 0, 0),
                    FontSize = 10,
                    VerticalOptions = LayoutOptions.Center,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = Color.Black
                };
                Grid.SetRow(separatorLabel, 0);
                Grid.SetColumn(separatorLabel, 1);
                // The colon spans into the value column and overlaps the value label's start, and
                // its 4-unit left margin offsets it there.
                Grid.SetColumnSpan(separatorLabel, 2);
                grid.Children.Add(separatorLabel);

                var valueLabel = new Label
                {
                    FontFamily = "AtrikRegular",
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    TextColor = Color.Black
                };
                valueLabel.SetBinding(Label.TextProperty, "Apinote_Value");
                Grid.SetRow(valueLabel, 0);
                Grid.SetColumn(valueLabel, 2);
                Grid.SetColumnSpan(valueLabel, 5);
                grid.Children.Add(valueLabel);

                return new ViewCell { View = grid };
            });
        }

        private DataTemplate CreateGroupHeaderTemplate()
        {
            return new DataTemplate(() =>
            {
                var stack = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.Black
                };

                var keyLabel = new Label
                {
                    FontFamily = "AtrikRegular",
                    FontSize = 18,
                    TextColor = Color.White,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center,
                    Margin = Device.RuntimePlatform == Device.Android ? new Thickness(0, 5, 0, 0) : new Thickness(0)
                };
                // Group headers bind to the group object's Key, not to a criterion item.
                keyLabel.SetBinding(Label.TextProperty, "Key");
                stack.Children.Add(keyLabel);

                return new ViewCell { View = stack };
            });
        }
    }
}
