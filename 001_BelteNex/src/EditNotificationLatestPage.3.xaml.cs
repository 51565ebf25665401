using Plugin.InputKit.Shared.Controls;
using System;
using BelteNex.Controls;
using BelteNex.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BelteNex
{
    public partial class EditNotificationLatestPage : ContentPage
    {
        private Label stackToolbarColor;
        private TopMenuBar TopBarInfo;
        private ContentView rotatorCV;
        private CarouselView rotator;
        private IndicatorView MyIndicator;
        private ListView listView;
        private ListView ClonelistView;
        private Frame stackGeocodeandCommentsID;
        private Grid NotifierCommentsID;
        private CustomEditor CommentBox;
        private StackLayout CheckGeoCodeStackID;
        private Plugin.InputKit.Shared.Controls.CheckBox checkboxCheckGeoCodes;
        private RelativeLayout ReviewerCommentGridID;
        private Label ReviewerCommentID;
        private RelativeLayout ModifierCommentGridID;
        private Label lbl_modifiedBy;
        private BottomMenuBar NotificationBottombar;

        public EditNotificationLatestPage()
        {
            InitializeComponent();

            #region Offline Mode
            rotator.PositionChanged += Rotator_IndexChanged;

            ReviewerCommentID.IsVisible = false;
            ReviewerCommentGridID.IsVisible = false;

            lbl_modifiedBy.IsVisible = false;
            ModifierCommentGridID.IsVisible = false;
            #endregion Offline Mode
        }

        /// <summary>
        /// Builds the page in code; the constructor relies on rotator and the comment rows existing
        /// once this returns.
        /// </summary>
        private void InitializeComponent()
        {
            Resources = new ResourceDictionary
            {
                { "GroupHeaderConverter", new GroupHeaderBackgroundColorConverter() },
                { "Base64ToImageConverter", new ConverterBase64ImageSource() }
            };
            BackgroundColor = Color.White;
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this, true);

            stackToolbarColor = new Label
            {
                HeightRequest = 5,
                Margin = new Thickness(0, -2, 0, 0),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            TopBarInfo = new TopMenuBar
            {
                MenuType = TopMenuBarItems.OnlySave,
                HeightRequest = Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android ? 50 : 0
            };
            TopBarInfo.OnSave += OnSave;
            TopBarInfo.OnBackButton += OnBackButton;

            var topBarLayout = new RelativeLayout();
            topBarLayout.Children.Add(TopBarInfo);

            MyIndicator = new IndicatorView
            {
                IndicatorColor = Color.LightGray,
                SelectedIndicatorColor = Color.DarkGray,
                HorizontalOptions = LayoutOptions.Center,
                IndicatorTemplate = new DataTemplate(LoadIndicatorTemplate)
            };

            rotator = new CarouselView
            {
                IndicatorView = MyIndicator,
                HeightRequest = 140,
                VerticalOptions = LayoutOptions.Start,
                ItemTemplate = new DataTemplate(LoadRotatorItemTemplate)
            };

            rotatorCV = new ContentView
            {
                IsVisible = true,
                HeightRequest = 150,
                Content = new StackLayout
                {
                    Children = { rotator, MyIndicator }
                }
            };

            var rotatorGrid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                RowDefinitions = { new RowDefinition { Height = GridLength.Auto } },
                ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) } }
            };
            rotatorGrid.Children.Add(rotatorCV);

            listView = new ListView(ListViewCachingStrategy.RecycleElementAndDataTemplate)
            {
                Margin = new Thickness(0, 5, 0, 0),
                IsGroupingEnabled = true,
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                GroupHeaderTemplate = new DataTemplate(LoadFieldGroupHeaderTemplate),
                ItemTemplate = new DataTemplate(LoadFieldItemTemplate)
            };

            ClonelistView = new ListView
            {
                Margin = new Thickness(0, 5, 0, 0),
                IsVisible = false,
                IsGroupingEnabled = true,
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                GroupHeaderTemplate = new DataTemplate(LoadCloneGroupHeaderTemplate),
                ItemTemplate = new DataTemplate(LoadCloneItemTemplate)
            };
            ClonelistView.ItemTapped += ListView_ItemTapped;

            var commentLabel = new Label
            {
                FontFamily = "AtrikBold",
                Text = Translate("notification_comment"),
                Margin = new Thickness(10, 0, 0, 0),
                VerticalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.WordWrap,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = Color.Black
            };
            Grid.SetColumn(commentLabel, 0);

            CommentBox = new CustomEditor
            {
                BackgroundColor = Color.White,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Editor))
            };
            CommentBox.Unfocused += CommentBox_Unfocused;
            CommentBox.Completed += CommentBox_Completed;

            var commentFrame = new Frame
            {
                Margin = new Thickness(5, 0, 5, 0),
                CornerRadius = 0,
                BorderColor = Color.Black,
                BackgroundColor = Color.White,
                IsClippedToBounds = false,
                HasShadow = false,
                Padding = new Thickness(5),
                Content = CommentBox
            };
            Grid.SetColumn(commentFrame, 1);

            NotifierCommentsID = new Grid
            {
                RowDefinitions = { new RowDefinition { Height = new GridLength(70) } },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) }
                }
            };
            NotifierCommentsID.Children.Add(commentLabel);
            NotifierCommentsID.Children.Add(commentFrame);

            var checkGeoCodesLabel = new Label
            {
                FontFamily = "AtrikBold",
                Text = Translate("lblCheck_GeoCodes"),
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                IsEnabled = false,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                TextColor = Color.Black
            };

            checkboxCheckGeoCodes = new Plugin.InputKit.Shared.Controls.CheckBox
            {
                BorderColor = Color.Black,
                CornerRadius = 0,
                Type = Plugin.InputKit.Shared.Controls.CheckBox.CheckType.Check,
                IsEnabled = false,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 5, 0)
            };

            var checkBoxTap = new TapGestureRecognizer();
            checkBoxTap.Tapped += CheckBoxTapped;

            var checkBoxStack = new StackLayout
            {
                Children = { checkboxCheckGeoCodes }
            };
            checkBoxStack.GestureRecognizers.Add(checkBoxTap);

            var checkBoxLayout = new RelativeLayout
            {
                HorizontalOptions = LayoutOptions.End
            };
            checkBoxLayout.Children.Add(checkBoxStack);

            CheckGeoCodeStackID = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HeightRequest = 40,
                Margin = new Thickness(10, 0, 0, 0),
                Children = { checkGeoCodesLabel, checkBoxLayout }
            };

            var reviewerTitleLabel = new Label
            {
                FontFamily = "AtrikBold",
                Text = Translate("lblReviewer_Comments"),
                Margin = new Thickness(10, 0, 0, 0),
                VerticalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = Color.Black
            };
            Grid.SetRow(reviewerTitleLabel, 0);

            var reviewerSeparatorLabel = new Label
            {
                FontFamily = "AtrikBold",
                Text = ":",
                FontSize = 10,
                VerticalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = Color.Black
            };
            Grid.SetRow(reviewerSeparatorLabel, 0);
            Grid.SetColumn(reviewerSeparatorLabel, 1);

            ReviewerCommentID = new Label
            {
                FontFamily = "AtrikRegular",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = Color.Black
            };
            Grid.SetRow(ReviewerCommentID, 0);
            Grid.SetColumn(ReviewerCommentID, 2);

            var reviewerGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = new GridLength(2) },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            reviewerGrid.Children.Add(reviewerTitleLabel);
            reviewerGrid.Children.Add(reviewerSeparatorLabel);
            reviewerGrid.Children.Add(ReviewerCommentID);

            ReviewerCommentGridID = new RelativeLayout();
            ReviewerCommentGridID.Children.Add(reviewerGrid);

            var modifiedByTitleLabel = new Label
            {
                FontFamily = "AtrikBold",
                Text = Translate("notification_modified_by"),
                Margin = new Thickness(10, 0, 0, 0),
                VerticalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = Color.Black
            };
            Grid.SetRow(modifiedByTitleLabel, 0);

            lbl_modifiedBy = new Label
            {
                FontFamily = "AtrikRegular",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = Color.Black
            };
            Grid.SetRow(lbl_modifiedBy, 0);
            Grid.SetColumn(lbl_modifiedBy, 2);

            var modifierGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = new GridLength(2) },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            modifierGrid.Children.Add(modifiedByTitleLabel);
            modifierGrid.Children.Add(lbl_modifiedBy);

            ModifierCommentGridID = new RelativeLayout();
            ModifierCommentGridID.Children.Add(modifierGrid);

            stackGeocodeandCommentsID = new Frame
            {
                CornerRadius = 0,
                BorderColor = Color.Black,
                BackgroundColor = Color.White,
                IsClippedToBounds = false,
                HasShadow = false,
                Padding = new Thickness(2),
                Content = new StackLayout
                {
                    Margin = new Thickness(0, 5, 0, 0),
                    Orientation = StackOrientation.Vertical,
                    Spacing = 0,
                    Children = { NotifierCommentsID, CheckGeoCodeStackID, ReviewerCommentGridID, ModifierCommentGridID }
                }
            };

            NotificationBottombar = new BottomMenuBar
            {
                VerticalOptions = LayoutOptions.End
            };
            NotificationBottombar.addfieldsclick += addfieldsclick;
            NotificationBottombar.cameraclick += Cameraclick;
            NotificationBottombar.pre_page_click += PrePageClick;
            NotificationBottombar.preChangesclick += PreChangesclick;
            NotificationBottombar.MenuType = BottomMenuBarItems.AddNotification;

            Content = new StackLayout
            {
                Spacing = 0,
                Children =
                {
                    stackToolbarColor,
                    new StackLayout
                    {
                        Spacing = 0,
                        Children = { topBarLayout }
                    },
                    new StackLayout
                    {
                        Spacing = 0,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Children = { rotatorGrid, listView, ClonelistView }
                    },
                    new StackLayout
                    {
                        VerticalOptions = LayoutOptions.EndAndExpand,
                        Children = { stackGeocodeandCommentsID, NotificationBottombar }
                    }
                }
            };
        }

        private static string Translate(string key)
        {
            // ProvideValue is given no service provider, so the translation must work without one.
            return new TranslateExtension { Text = key }.ProvideValue(null) as string;
        }

        #region Offline Mode
        private void Rotator_IndexChanged(object sender, EventArgs e)
        {
            // Dropping opacity to zero first makes every position change replay the 650 ms
            // fade-in, even when a fade is already running.
            rotatorCV.Opacity = 0;
            rotatorCV.FadeTo(1, 650, Easing.CubicIn);
        }
        #endregion Offline Mode
        private void ClonelistView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Throws if the tapped group is not an ItemGroup of FMExpertFieldKeyValuesModel, and
            // fails on a null SelectedItem.
            var item = ((ItemGroup<FMExpertFieldKeyValuesModel>)e.Group).SelectedItem;

            listView.GroupHeaderTemplate = item.HeaderTemplate;
            if (item.FMExpertFieldKeyValues.FromLatLong)
            {
                TopBarInfo.MenuType = TopMenuBarItems.SearchAndSave;
                // Unsubscribing before subscribing keeps one OnSearch handler however many times a
                // lat/long item is tapped.
                TopBarInfo.OnSearch -= TopBarInfo_OnSearch;
                TopBarInfo.OnSearch += TopBarInfo_OnSearch;
            }
            else
            {
                // Only the menu type is reset here; any OnSearch handler added earlier stays
                // attached.
                TopBarInfo.MenuType = TopMenuBarItems.OnlySave;
            }
        }
    }
}
