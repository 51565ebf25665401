using BelteNex.Controls;
using BelteNex.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using InputCheckBox = Plugin.InputKit.Shared.Controls.CheckBox;

namespace BelteNex
{
    public partial class ReadableNotificationByUser : ContentPage
    {
        /// <summary>
        /// Resolves a translation key in code by running TranslateExtension directly with no
        /// service provider.
        /// </summary>
        private static string Translate(string key)
        {
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        /// <summary>
        /// Builds the whole page in code; fields it assigns must exist before handlers or templates
        /// use them.
        /// </summary>
        private void InitializeComponent()
        {
            Resources = new ResourceDictionary
            {
                { "GroupHeaderConverter", new GroupHeaderBackgroundColorConverter() },
                { "Base64ToImageConverter", new ConverterBase64ImageSource() }
            };
            BackgroundColor = Color.White;
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);

            #region Header
            var header = new StackLayout { Spacing = 0 };

            stackToolbarColor = new Label
            {
                BackgroundColor = Color.FromRgb(0, 240, 0),
                HeightRequest = 5,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            header.Children.Add(stackToolbarColor);

            TopBarInfo = new TopMenuBar { MenuType = TopMenuBarItems.NoMenu };
            TopBarInfo.OnBackButton += OnBackButton;
            var topBarLayout = new RelativeLayout();
            topBarLayout.Children.Add(TopBarInfo);
            header.Children.Add(topBarLayout);

            var titleBar = new StackLayout
            {
                HeightRequest = 30,
                BackgroundColor = Color.FromRgb(0, 143, 144),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            lbl_tdLinx = new Label
            {
                FontFamily = "AtrikBold",
                Margin = new Thickness(10, 0, 0, 0),
                VerticalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = Color.White
            };
            titleBar.Children.Add(lbl_tdLinx);
            header.Children.Add(titleBar);

            var rotatorGrid = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
            rotatorGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rotatorGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            MyIndicator = new IndicatorView
            {
                IndicatorColor = Color.LightGray,
                SelectedIndicatorColor = Color.DarkGray,
                HorizontalOptions = LayoutOptions.Center,
                IndicatorTemplate = new DataTemplate(new IndicatorItemTemplate { root = this }.LoadDataTemplate)
            };
            rotator = new CarouselView
            {
                IndicatorView = MyIndicator,
                VerticalOptions = LayoutOptions.Start,
                IsSwipeEnabled = true,
                ItemTemplate = new DataTemplate(new RotatorItemTemplate { root = this }.LoadDataTemplate)
            };
            var rotatorStack = new StackLayout();
            rotatorStack.Children.Add(rotator);
            rotatorStack.Children.Add(MyIndicator);

            rotatorCV = new ContentView
            {
                IsVisible = true,
                HeightRequest = 150,
                Content = rotatorStack
            };
            rotatorGrid.Children.Add(rotatorCV);
            header.Children.Add(rotatorGrid);
            #endregion

            #region Lists
            listviewByUser = new ListView
            {
                IsVisible = true,
                Margin = new Thickness(0, 5, 0, 0),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                IsGroupingEnabled = true,
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                GroupHeaderTemplate = new DataTemplate(new UserGroupHeaderTemplate { root = this }.LoadDataTemplate),
                ItemTemplate = new DataTemplate(new UserItemTemplate { root = this }.LoadDataTemplate)
            };
            listviewByUser.ItemTapped += ClonelistviewByUser_ItemTapped;

            ClonelistviewByUser = new ListView
            {
                Margin = new Thickness(0, 7, 0, 0),
                IsVisible = false,
                IsGroupingEnabled = true,
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                GroupHeaderTemplate = new DataTemplate(new CloneGroupHeaderTemplate { root = this }.LoadDataTemplate),
                ItemTemplate = new DataTemplate(new CloneItemTemplate { root = this }.LoadDataTemplate)
            };
            ClonelistviewByUser.ItemTapped += ClonelistviewByUser_ItemTapped;
            #endregion

            #region Geocodes and comments
            Grid CommentGrid()
            {
                var grid = new Grid { Margin = new Thickness(0, 5, 5, 5) };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                return grid;
            }

            Label TitleLabel(string key)
            {
                return new Label
                {
                    FontFamily = "AtrikBold",
                    Text = Translate(key),
                    Margin = new Thickness(10, 0, 0, 0),
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = Color.Black
                };
            }

            var details = new StackLayout
            {
                Margin = new Thickness(0, 5, 0, 0),
                Orientation = StackOrientation.Vertical,
                Spacing = 0
            };

            var checkRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HeightRequest = 40,
                Margin = new Thickness(10, 0, 0, 0)
            };
            checkRow.Children.Add(new Label
            {
                FontFamily = "AtrikBold",
                Text = Translate("lblCheck_GeoCodes"),
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                IsEnabled = false,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                TextColor = Color.Black
            });
            checkboxCheckGeoCodes = new InputCheckBox
            {
                BorderColor = Color.Black,
                CornerRadius = 0,
                Type = InputCheckBox.CheckType.Check,
                IsEnabled = false,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 5, 0)
            };
            var checkBoxHolder = new StackLayout();
            checkBoxHolder.Children.Add(checkboxCheckGeoCodes);
            var checkBoxLayout = new RelativeLayout { HorizontalOptions = LayoutOptions.End };
            checkBoxLayout.Children.Add(checkBoxHolder);
            checkRow.Children.Add(checkBoxLayout);
            details.Children.Add(checkRow);

            var notifierGrid = CommentGrid();
            notifierGrid.Children.Add(TitleLabel("notification_notifier_comments"));
            lbl_NotifierComment = new Label
            {
                FontFamily = "AtrikRegular",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = Color.Black
            };
            notifierGrid.Children.Add(lbl_NotifierComment);
            Grid.SetColumn(lbl_NotifierComment, 2);
            var notifierLayout = new RelativeLayout();
            notifierLayout.Children.Add(notifierGrid);
            details.Children.Add(notifierLayout);

            var reviewerGrid = CommentGrid();
            reviewerGrid.Children.Add(TitleLabel("lblReviewer_Comments"));
            var reviewerSeparator = new Label
            {
                FontFamily = "AtrikBold",
                Text = ":",
                FontSize = 10,
                VerticalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = Color.Black
            };
            reviewerGrid.Children.Add(reviewerSeparator);
            Grid.SetColumn(reviewerSeparator, 1);
            lbl_ReviewerComment = new Label
            {
                FontFamily = "AtrikBold",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = Color.Black
            };
            reviewerGrid.Children.Add(lbl_ReviewerComment);
            Grid.SetColumn(lbl_ReviewerComment, 2);
            var reviewerLayout = new RelativeLayout();
            reviewerLayout.Children.Add(reviewerGrid);
            details.Children.Add(reviewerLayout);

            var modifiedGrid = CommentGrid();
            modifiedGrid.Children.Add(TitleLabel("notification_modified_by"));
            lbl_modifiedBy = new Label
            {
                FontFamily = "AtrikRegular",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = Color.Black
            };
            modifiedGrid.Children.Add(lbl_modifiedBy);
            Grid.SetColumn(lbl_modifiedBy, 2);
            var modifiedLayout = new RelativeLayout();
            modifiedLayout.Children.Add(modifiedGrid);
            details.Children.Add(modifiedLayout);

            stackGeocodeandCommentsID = new Frame
            {
                CornerRadius = 0,
                BorderColor = Color.Black,
                BackgroundColor = Color.White,
                IsClippedToBounds = false,
                HasShadow = false,
                Padding = new Thickness(2),
                Content = details
            };
            #endregion

            #region Footer
            ToggleSwitch = new BottomMenuBar
            {
                VerticalOptions = LayoutOptions.End,
                MenuType = BottomMenuBarItems.ToggleSwitch
            };
            ToggleSwitch.pre_page_click += pre_page_click;
            ToggleSwitch.preChangesclick += preChangesclick;

            var footer = new StackLayout { VerticalOptions = LayoutOptions.End };
            footer.Children.Add(stackGeocodeandCommentsID);
            footer.Children.Add(ToggleSwitch);
            var footerLayout = new RelativeLayout { VerticalOptions = LayoutOptions.End };
            footerLayout.Children.Add(footer);
            #endregion

            var mainStack = new StackLayout { Spacing = 0 };
            mainStack.Children.Add(header);
            mainStack.Children.Add(listviewByUser);
            mainStack.Children.Add(ClonelistviewByUser);
            mainStack.Children.Add(footerLayout);

            Content = mainStack;
        }
    }
}
