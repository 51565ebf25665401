/*
 * Shows one notification read-only. The notification's field values, photos and comments are
 * fetched by id through EditNotificationViewModel, and the page fills in once that view model
 * reports its Status property. InitializeComponent builds the whole page in code and assigns every
 * control field. The parameterless constructor runs it, and the model-taking constructor chains to
 * that constructor before it touches any control. Two grouped lists show current and previous
 * values, and the bottom toggle bar switches which one is visible. Nested template classes create
 * each list, header and carousel view, and they keep the page in root so tap handlers can reach
 * it.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using BelteNex.Controls;
using BelteNex.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using InputCheckBox = Plugin.InputKit.Shared.Controls.CheckBox;
using BelteNex.Services.Models;
using BelteNex.Services.ViewModels;
using Rg.Plugins.Popup.Services;

namespace BelteNex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReadableNotificationByUser : ContentPage, INotifyPropertyChanged
    {
        #region Data Members
        private Label stackToolbarColor;
        /// <summary>
        /// The top bar's back button is wired to OnBackButton in InitializeComponent. Its title
        /// text is set to the shop name once the model arrives.
        /// </summary>
        private TopMenuBar TopBarInfo;
        private Label lbl_tdLinx;
        private IndicatorView MyIndicator;
        private CarouselView rotator;
        /// <summary>
        /// Wraps the carousel and its indicator at a height of 150. It is hidden until the load
        /// shows whether the notification has any photos.
        /// </summary>
        private ContentView rotatorCV;
        private ListView listviewByUser;
        /// <summary>
        /// Bound to the same groups as listviewByUser but templated on Value instead of
        /// Apinote_Value. Only one of the two lists is visible at a time.
        /// </summary>
        private ListView ClonelistviewByUser;
        private InputCheckBox checkboxCheckGeoCodes;
        private Label lbl_NotifierComment;
        private Label lbl_ReviewerComment;
        private Label lbl_modifiedBy;
        private Frame stackGeocodeandCommentsID;
        /// <summary>
        /// The bottom toggle bar raises pre_page_click and preChangesclick, which swap the visible
        /// list.
        /// </summary>
        private BottomMenuBar ToggleSwitch;
        private NotificationHistoryByUserModel notificationHistoryByUserModel;
        private EditNotificationViewModel editNotificationViewModel;
        /// <summary>
        /// Starts as an empty collection and is replaced by the loaded ImageCollection. The
        /// carousel and the image popup both read whatever this field holds when they run.
        /// </summary>
        private ObservableCollection<NotificationImage> imageNotification;
        #endregion

        /// <summary>
        /// Builds the controls through InitializeComponent, so this constructor must run before any
        /// field such as listviewByUser is used.
        /// </summary>
        public ReadableNotificationByUser()
        {
            SetDynamicResource(BackgroundColorProperty, "BackgroundColor");
            InitializeComponent();
            // The footer template gives every listviewByUser instance a two-unit "." label after
            // its last group.
            listviewByUser.FooterTemplate = new DataTemplate(() =>
            {
                Label footerLabel = new Label
                {
                    Text = ".",
                    HeightRequest = 2
                };
                return footerLabel;
            });

            ClonelistviewByUser.SeparatorVisibility = SeparatorVisibility.None;
            listviewByUser.SeparatorVisibility = SeparatorVisibility.None;
        }

        /// <summary>
        /// The notification's values, photos and comments are loaded by its id; the page shows
        /// them when Status arrives.
        /// </summary>
        public ReadableNotificationByUser(NotificationHistoryByUserModel notificationHistoryByUserModel) : this()
        {
            // The built-in navigation bar is hidden because TopBarInfo supplies the title and the
            // back button.
            NavigationPage.SetHasNavigationBar(this, false);
            // stackToolbarColor is the five-unit strip at the top of the header, which
            // InitializeComponent creates green. It is handed to App.StartCheckifOnline together
            // with this page.
            App.StartCheckifOnline(stackToolbarColor, this);
            this.notificationHistoryByUserModel = notificationHistoryByUserModel;
            TopBarInfo.NoMenuTitleText = notificationHistoryByUserModel.ShopName;
            lbl_tdLinx.Text = "TDLinx: " + notificationHistoryByUserModel.TDLinx;
            // Gives EnlargeImage a non-null, empty collection to pass if a photo is tapped before
            // the load finishes.
            imageNotification = new ObservableCollection<NotificationImage>();
            // The carousel stays hidden until the handler knows the photo count.
            rotatorCV.IsVisible = false;
            editNotificationViewModel = new EditNotificationViewModel(null);
            editNotificationViewModel.TDLlinx = notificationHistoryByUserModel.TDLinx;
            editNotificationViewModel.NotifId = notificationHistoryByUserModel.Id;
            // Subscribing before the request is made means a Status change raised during
            // GetNotificationFieldValuesCommand itself is still seen.
            editNotificationViewModel.PropertyChanged += EditNotificationViewModel_PropertyChanged;
            editNotificationViewModel.GetNotificationFieldValuesCommand(notificationHistoryByUserModel.Id);
        }

        /// <summary>
        /// Both lists group the notification's fields by their group title: listviewByUser shows
        /// the current values (Apinote_Value), ClonelistviewByUser the previous ones (Value).
        /// </summary>
        private async void EditNotificationViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Every other property change is ignored; the page reacts only to Status.
            if (!e.PropertyName.Equals("Status"))
            {
                return;
            }
            // Unsubscribing here means only the first Status change fills the page, and later
            // changes leave it untouched.
            editNotificationViewModel.PropertyChanged -= EditNotificationViewModel_PropertyChanged;
            // If Status is false, the page is popped, a retry-later toast is shown, and the loader
            // is stopped before returning. No list or label is filled in that case.
            if (!editNotificationViewModel.Status)
            {
                await NavigationManager.Instance.PopAsync();
                DependencyService.Get<IToastMessage>().ShowLongAlert(AppResources.trylater_err_msg_);
                await NavigationManager.Instance.StopLoader();
                return;
            }
            // GroupBy is deferred, so both lists share one query. Each list enumerates it on its
            // own over the same NotificationFields, and each group's Key is the groupTitle shown
            // by the header templates.
            var fieldGroups = editNotificationViewModel.NotificationFields.GroupBy(F => F.groupTitle);
            listviewByUser.ItemsSource = fieldGroups;
            ClonelistviewByUser.ItemsSource = fieldGroups;

            // The first entry of NotificationField supplies everything outside the lists: the
            // photos, the geocode flag, both comments and the changed-by name.
            var notification = editNotificationViewModel.NotificationField[0];
            // Replacing the field here is why EnlargeImage, which reads imageNotification when it
            // is tapped, hands the loaded photos to the popup.
            imageNotification = notification.ImageCollection;
            rotator.ItemsSource = imageNotification;
            // For example, zero photos keep the carousel hidden, while three photos show it with
            // three indicator dots.
            rotatorCV.IsVisible = imageNotification.Count > 0;
            // A null or empty CheckGeoCode leaves the box unchecked. Otherwise the text goes
            // through Boolean.Parse, so "True" checks the box and "false" clears it.
            checkboxCheckGeoCodes.IsChecked = !string.IsNullOrEmpty(notification.CheckGeoCode) && Boolean.Parse(notification.CheckGeoCode);
            lbl_NotifierComment.Text = notification.Comment;
            lbl_ReviewerComment.Text = notification.ReviewComment;
            lbl_modifiedBy.Text = notification.ChangedBy;
            // The loader is stopped on both the success and failure paths.
            await NavigationManager.Instance.StopLoader();
        }

        /// <summary>
        /// Handles the top bar's back button by popping the current page through NavigationManager.
        /// </summary>
        protected void OnBackButton(object sender, TopMenuBar.TopbarEventArgs e)
        {
            // The top bar is disabled while the pop is requested and enabled again right after.
            TopBarInfo.IsEnabled = false;
            NavigationManager.Instance.PopAsync();
            TopBarInfo.IsEnabled = true;
        }

        /// <summary>
        /// Both lists share this tap handler. It clears the selection in each list so a tapped row
        /// does not stay highlighted.
        /// </summary>
        private void ClonelistviewByUser_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            listviewByUser.SelectedItem = null;
            ClonelistviewByUser.SelectedItem = null;
        }

        /// <summary>
        /// Shows the previous values.
        /// </summary>
        private void pre_page_click(object sender, BottomMenuBar.MainEventArgs e)
        {
            // This handler and preChangesclick flip IsVisible on the two lists in opposite
            // directions, so exactly one list shows after either runs.
            listviewByUser.IsVisible = false;
            ClonelistviewByUser.IsVisible = true;
            ToggleSwitch.prePageIconVisibility = true;
        }

        /// <summary>
        /// Shows the current values again.
        /// </summary>
        private void preChangesclick(object sender, BottomMenuBar.MainEventArgs e)
        {
            // Restores the starting state that InitializeComponent set up, with listviewByUser
            // visible and the clone hidden.
            ClonelistviewByUser.IsVisible = false;
            listviewByUser.IsVisible = true;
            ToggleSwitch.preChangeIconVisibility = true;
        }

        /// <summary>
        /// The photos open read-only: the popup offers delete only for the user's own open
        /// notifications, which open in EditNotificationLatestPage.
        /// </summary>
        public void EnlargeImage(object sender, EventArgs e)
        {
            PopupNavigation.PushAsync(new NotificationImagePagePopUp(imageNotification, notificationHistoryByUserModel, null, false));
        }

        /// <summary>
        /// Resolves a localization key by creating a TranslateExtension with Text set to the key.
        /// ProvideValue is called with a null service provider, so the extension works outside XAML
        /// parsing.
        /// </summary>
        private static string Translate(string key)
        {
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        /// <summary>
        /// Builds the full visual tree and assigns every control field. The header holds the color
        /// strip, the top bar, the TDLinx title bar and the carousel. Below it sit the two grouped
        /// lists, with only listviewByUser visible at first. The footer is a bordered frame with
        /// the disabled geocode checkbox and three comment rows, placed above the bottom toggle
        /// bar. Each comment row uses Auto, 2 and Auto columns for the title, an optional ":" and
        /// the value.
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
            topBarLayout.Children.Add(TopBarInfo, Constraint.Constant(0), Constraint.Constant(0));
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
            checkBoxLayout.Children.Add(checkBoxHolder, Constraint.Constant(0), Constraint.Constant(0));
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
            notifierLayout.Children.Add(notifierGrid, Constraint.Constant(0), Constraint.Constant(0));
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
            reviewerLayout.Children.Add(reviewerGrid, Constraint.Constant(0), Constraint.Constant(0));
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
            modifiedLayout.Children.Add(modifiedGrid, Constraint.Constant(0), Constraint.Constant(0));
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
            footerLayout.Children.Add(footer, Constraint.Constant(0), Constraint.Constant(0));
            #endregion

            var mainStack = new StackLayout { Spacing = 0 };
            mainStack.Children.Add(header);
            mainStack.Children.Add(listviewByUser);
            mainStack.Children.Add(ClonelistviewByUser);
            mainStack.Children.Add(footerLayout);

            Content = mainStack;
        }

        /// <summary>
        /// Used as the indicator's template: each dot is a two-unit label containing ".".
        /// </summary>
        private sealed class IndicatorItemTemplate
        {
            internal ReadableNotificationByUser root;

            /// <summary>
            /// DataTemplate calls this through a Func&lt;object&gt; each time it needs a view, so
            /// every call returns a new instance.
            /// </summary>
            internal object LoadDataTemplate()
            {
                return new Label
                {
                    Text = ".",
                    HeightRequest = 2
                };
            }
        }

        /// <summary>
        /// Builds one carousel page per NotificationImage, with a centered image 170 units wide.
        /// </summary>
        private sealed class RotatorItemTemplate
        {
            internal ReadableNotificationByUser root;

            internal object LoadDataTemplate()
            {
                StackLayout st = new StackLayout();

                var image = new Image() { WidthRequest = 170 };
                // The image source is bound to the item's base64String through
                // Base64ToImageConverter, so each photo is produced from its own bound item.
                image.SetBinding(Image.SourceProperty, new Binding("base64String", converter: new Base64ToImageConverter()));

                var tapGestureRecognizer = new TapGestureRecognizer();
                // This is why root must be set: every carousel image gets its own tap recognizer
                // that calls the page's EnlargeImage.
                tapGestureRecognizer.Tapped += root.EnlargeImage;
                image.GestureRecognizers.Add(tapGestureRecognizer);

                image.HorizontalOptions = LayoutOptions.Center;

                st.Children.Add(image);
                return st;
            }
        }

        /// <summary>
        /// The group header for listviewByUser is a black bar with the group title centered in
        /// white, at font size 18. On Android the title gets a top margin of 5.
        /// </summary>
        private sealed class UserGroupHeaderTemplate
        {
            internal ReadableNotificationByUser root;

            internal object LoadDataTemplate()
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

                // Key is the IGrouping key, which is the groupTitle from the GroupBy in the Status
                // handler.
                titleLabel.SetBinding(Label.TextProperty, "Key");
                st.Orientation = StackOrientation.Vertical;
                st.HorizontalOptions = LayoutOptions.FillAndExpand;
                st.Children.Add(titleLabel);

                // ListView with grouping enabled expects a Cell, so the stack is wrapped in a
                // ViewCell.
                ViewCell vc = new ViewCell();
                vc.View = st;
                return vc;
            }
        }

        /// <summary>
        /// Current values: the notification's Apinote_Value.
        /// </summary>
        private sealed class UserItemTemplate
        {
            internal ReadableNotificationByUser root;

            internal object LoadDataTemplate()
            {
                var grid = new Grid
                {
                    Padding = new Thickness(5),
                    VerticalOptions = LayoutOptions.Center
                };
                // The columns are 2*, 4, 3* and 30. For a row 300 wide with padding 5 on each
                // side, 290 remains; the fixed 34 leaves 256, which splits 2:3 into about 102.4
                // and 153.6.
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
                // critName is the field's label, shown bold in the left column.
                nameLabel.SetBinding(Label.TextProperty, "critName");
                Grid.SetRow(nameLabel, 0);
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
                Grid.SetColumnSpan(separatorLabel, 2);
                grid.Children.Add(separatorLabel);

                var valueLabel = new Label
                {
                    FontFamily = "AtrikRegular",
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    TextColor = Color.Black
                };
                // The only binding that differs from CloneItemTemplate: this list shows
                // Apinote_Value.
                valueLabel.SetBinding(Label.TextProperty, "Apinote_Value");
                Grid.SetRow(valueLabel, 0);
                Grid.SetColumn(valueLabel, 2);
                Grid.SetColumnSpan(valueLabel, 5);
                grid.Children.Add(valueLabel);

                return new ViewCell { View = grid };
            }
        }

        /// <summary>
        /// Produces the same black header as UserGroupHeaderTemplate, for the previous-values list.
        /// </summary>
        private sealed class CloneGroupHeaderTemplate
        {
            internal ReadableNotificationByUser root;

            internal object LoadDataTemplate()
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
                // Binds the same IGrouping Key, so both lists show identical group titles.
                keyLabel.SetBinding(Label.TextProperty, "Key");
                stack.Children.Add(keyLabel);

                return new ViewCell { View = stack };
            }
        }

        /// <summary>
        /// Previous values: the field's Value.
        /// </summary>
        private sealed class CloneItemTemplate
        {
            internal ReadableNotificationByUser root;

            /// <summary>
            /// Builds the same four-column row as UserItemTemplate, with the name, ":" and value
            /// laid out identically.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var grid = new Grid
                {
                    Padding = new Thickness(5),
                    VerticalOptions = LayoutOptions.Center
                };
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
                nameLabel.SetBinding(Label.TextProperty, "critName");
                Grid.SetRow(nameLabel, 0);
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
                Grid.SetColumnSpan(separatorLabel, 2);
                grid.Children.Add(separatorLabel);

                var valueLabel = new Label
                {
                    FontFamily = "AtrikRegular",
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    TextColor = Color.Black
                };
                // Value is the field the previous-values list shows, in place of Apinote_Value.
                valueLabel.SetBinding(Label.TextProperty, "Value");
                Grid.SetRow(valueLabel, 0);
                Grid.SetColumn(valueLabel, 2);
                Grid.SetColumnSpan(valueLabel, 5);
                grid.Children.Add(valueLabel);

                return new ViewCell { View = grid };
            }
        }
    }
}
