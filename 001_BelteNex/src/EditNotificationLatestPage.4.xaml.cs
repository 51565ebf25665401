namespace BelteNex
{
    using BelteNex.Controls;
    using Xamarin.Forms;

    public partial class EditNotificationLatestPage
    {
        /// <summary>
        /// Returns a plain View rather than a Cell, unlike the group header and details templates.
        /// </summary>
        private DataTemplate CreateImageItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var image = new Image
                {
                    WidthRequest = 170d,
                    HorizontalOptions = LayoutOptions.Center
                };
                // If the converter key is not found, the `as` cast yields null and the raw
                // base64String value is bound without conversion.
                image.SetBinding(Image.SourceProperty, new Binding("base64String", converter: FindResource("Base64ToImageConverter") as IValueConverter));

                var tap = new TapGestureRecognizer();
                // The factory runs once per realized item, so every image gets its own recognizer,
                // and EnlargeImage receives that Image as sender.
                tap.Tapped += EnlargeImage;
                image.GestureRecognizers.Add(tap);

                var stack = new StackLayout();
                stack.Children.Add(image);
                return stack;
            });
        }

        private DataTemplate CreateSeparatorTemplate()
        {
            return new DataTemplate(() => new Label
            {
                Text = ".",
                HeightRequest = 2d
            });
        }

        private DataTemplate CreateGroupHeaderTemplate()
        {
            return new DataTemplate(() =>
            {
                var label = new Label
                {
                    FontFamily = "AtrikBold",
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    TextColor = Color.White,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalTextAlignment = TextAlignment.Center,
                    Margin = Device.RuntimePlatform == Device.Android
                        ? new Thickness(0, 5, 0, 0)
                        : new Thickness(0, 0, 0, 0)
                };
                // Binds to the group's Key, so the items source must be grouped.
                label.SetBinding(Label.TextProperty, new Binding("Key"));

                var stack = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.Black
                };
                stack.Children.Add(label);

                return new ViewCell { View = stack };
            });
        }

        private DataTemplate CreateDetailsItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var details = new DetailsContentVIew
                {
                    StyleId = "MyCustomDetails"
                };
                details.EditTapped += DetailsContentVIew_EditTapped;

                return new ViewCell { View = details };
            });
        }

        private object FindResource(string key)
        {
            object value;
            // Page resources are checked before application resources, so a page-level key shadows
            // an app-level one. Returns null if neither holds the key.
            if (Resources != null && Resources.TryGetValue(key, out value))
            {
                return value;
            }
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }
            return null;
        }
    }
}
