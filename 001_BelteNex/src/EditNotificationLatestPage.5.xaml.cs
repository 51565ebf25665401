using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using Xamarin.Forms.Maps;
using RestSharp;
using BelteNex.Helpers;
using BelteNex.Services;

namespace BelteNex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditNotificationLatestPage : ContentPage
    {
        // Header cell for grouped list sections, showing the group key.
        private DataTemplate GroupHeaderTemplate => new DataTemplate(CreateGroupHeaderCell);

        /// <summary>
        /// Runs once per header, giving each its own views; one view cannot sit in two cells.
        /// </summary>
        private static object CreateGroupHeaderCell()
        {
            var keyLabel = new Label
            {
                FontFamily = "AtrikBold",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = Device.RuntimePlatform == Device.Android
                    ? new Thickness(0, 5, 0, 0)
                    : new Thickness(0, 0, 0, 0)
            };
            // Resolved against each group; a group without a Key property leaves the caption blank
            // instead of throwing.
            keyLabel.SetBinding(Label.TextProperty, "Key");

            var layout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Black
            };
            layout.Children.Add(keyLabel);

            // List headers must be cells, hence the ViewCell wrapper.
            return new ViewCell { View = layout };
        }
    }
}
