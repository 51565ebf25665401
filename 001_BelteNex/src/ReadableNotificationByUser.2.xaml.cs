using Plugin.InputKit.Shared.Controls;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using BelteNex.Controls;
using BelteNex.Helpers;
using BelteNex.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelteNex
{
    public partial class ReadableNotificationByUser : ContentPage, INotifyPropertyChanged
    {
        public ReadableNotificationByUser()
        {
            // The background follows the "BackgroundColor" resource, so it updates when that
            // resource changes.
            SetDynamicResource(BackgroundColorProperty, "BackgroundColor");
            InitializeComponent();
            listviewByUser.ItemTemplate = new DataTemplate(() =>
            {
                StackLayout st = new StackLayout();
                st.BackgroundColor = Color.Black;

                Label titleLabel = new Label 
                {
                    TextColor = Color.White,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    FontFamily = "AtrikRegular",
                    FontSize = 18,
                    Margin = Device.RuntimePlatform == Device.Android ? new Thickness(0, 5, 0, 0) : new Thickness(0, 0, 0, 0),
                };

                // Each heading row shows the Key of its group, so the items bound to this list
                // must have a Key property.
                titleLabel.SetBinding(Label.TextProperty, "Key");
                st.Orientation = StackOrientation.Vertical;
                st.HorizontalOptions = LayoutOptions.FillAndExpand;
                st.Children.Add(titleLabel);

                ViewCell vc = new ViewCell();
                vc.View = st;
                return vc;
            });

            listviewByUser.FooterTemplate = new DataTemplate(() =>
            {
                Label footerLabel = new Label
                {
                    Text = ".",
                    HeightRequest = 2
                };
                return footerLabel;
            });

            ClonelistviewByUser.ItemTemplate = new DataTemplate(() =>
            {
                StackLayout st = new StackLayout();

                var image = new Image() { WidthRequest = 170 };
                // Each photo item must expose a property named exactly "base64String"; the
                // converter turns that text into the image source.
                image.SetBinding(Image.SourceProperty, new Binding("base64String", converter: new Base64ToImageConverter()));

                var tapGestureRecognizer = new TapGestureRecognizer();
                // A new recognizer is created for every image the template builds, so a tap on any
                // photo calls EnlargeImage for that photo.
                tapGestureRecognizer.Tapped += EnlargeImage;
                image.GestureRecognizers.Add(tapGestureRecognizer);

                image.HorizontalOptions = LayoutOptions.Center;

                st.Children.Add(image);
                return st;
            });

            ClonelistviewByUser.SeparatorVisibility = SeparatorVisibility.None;
            listviewByUser.SeparatorVisibility = SeparatorVisibility.None;
        }
    }
}
