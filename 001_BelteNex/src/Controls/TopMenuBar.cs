/*
 * Builds a header control from ten stacked toolbars, each a Grid of icons and labels. Only the
 * main bar starts visible, and the others are shown or hidden through their IsVisible. Every icon
 * gets a TapGestureRecognizer whose handler passes the tap on to another member of the class, so
 * the public handlers are thin entry points and several of them share a target. Small static
 * helpers keep column layouts, title labels, back buttons and per-platform margins the same across
 * the toolbars.
 */
using System;
using BelteNex.Helpers;
using BelteNex.Services.Implementations;
using BelteNex.Services.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelteNex.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TopMenuBar : ContentView
    {
        private IContentPageManager _contentPageManager;
        private INavigation contNavigation;

        /// <summary>
        /// The whole view tree is built here in code, so every named element exists before any
        /// binding context is set.
        /// </summary>
        public TopMenuBar()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // A new manager is created on every binding context change and replaces the previous
            // one, with IDeviceService resolved again each time.
            _contentPageManager = new ContentpageManager(DependencyService.Get<IDeviceService>());
        }
      
        public void OnReloadIconTap(object sender, EventArgs e)
        {
            // If AppPagesManager has not been set, the null-conditional makes this tap do nothing.
            PageLoader.AppPagesManager?.ReloadStores();
        }
        
        public async void ClearBtn(object sender, EventArgs e)
        {
            Raise(OnLegendClear);
        }
        
        /// <summary>
        /// This handler and OnResetSaveQueryTap both end in the same reset call, so resetting from
        /// the search bar and from the edit bar behaves the same.
        /// </summary>
        public async void ClickResetButton(object sender, EventArgs e)
        {
            btn_TD_Reset_TDT_Query();
        }
        
        public async void ClickSaveQueryButton(object sender, EventArgs e)
        {
            btn_TDT_FilterSave();
        }
        
        public async void ClickSavedQueriesButton(object sender, EventArgs e)
        {
            btn_TDT_SaveQuery();
        }

        public async void OnEditSaveQueryBackPage(object sender, EventArgs e)
        {
            btn_TDSearch_Back();
        }

        public async void OnEditSaveQuery(object sender, EventArgs e)
        {
            btn_TD_EditTapped();
        }

        public async void OnSaveEditedSavedQuery(object sender, EventArgs e)
        {
            btn_TD_Save_TDT_Query();
        }

        public async void OnShowToggleOptionTap(object sender, EventArgs e)
        {
            btn_TD_ShowWithOption();
        }
        
        public async void OnSearchHamburgerIconTap(object sender, EventArgs e)
        {
            btn_TDSearchMenu();
        }
        
        public async void OnResetSaveQueryTap(object sender, EventArgs e)
        {
            btn_TD_Reset_TDT_Query();
        }

        public void OnMapItemClick(object sender, EventArgs e)
        {
            btn_Show_Stores_Map();
        }

        public void RaiseBackButton(object sender, EventArgs e)
        {
            btn_TD_Back_Page();
        }

        /// <summary>
        /// This handler shares its target with ClickSaveQueryButton, so the save icon on the save
        /// bar and the one on the search bar do the same thing.
        /// </summary>
        public void RaiseSave(object sender, EventArgs e)
        {
            btn_TDT_FilterSave();
        }
        
        /// <summary>
        /// These parameterless Raise methods have no tap recognizer in this layout and are reached
        /// only when other code calls them.
        /// </summary>
        public void RaiseContinue()
        {
            btn_Continue();
        }

        public void RaiseShare()
        {
            btn_Share();
        }

        public async void RaiseDownload(object sender, EventArgs e)
        {
            btn_Download();
        }

        public void RaiseAddStoreToHierarchies()
        {
            GetAddedStoreToHierarchies();
        }
        
        public void PushMap()
        {
            OnPushMap();
        }
        
        public void OnShowAllNotification()
        {
            btn_show_all_notification();
        }

        public void OpenStoreHierarchies(object sender, EventArgs e)
        {
            btn_open_hierarchies();
        }
        
        public void OpenBookMarks()
        {
            btn_open_StoreBookmarks();
        }
        
        public void OnMenuIconTap(object sender, EventArgs e)
        {
            btn_open_storeDetailspage();
        }
        
        public void StoreMenuIcon(object sender, EventArgs e)
        {
            Raise(OnStoreMenuClick);
        }

        public void OnSearchIconTap(object sender, EventArgs e)
        {
            btn_StoreDetailSearch();
        }

        public async void OnDropDownButtonTap(object sender, EventArgs e)
        {
            // Subscribers always receive a TappedEventArgs. If the sender passed some other
            // EventArgs, a new one is built with a null parameter.
            OnDropdownButton?.Invoke(this, e as TappedEventArgs ?? new TappedEventArgs(null));
        }
        
        public async void OnBookMarkIconTap(object sender, EventArgs e)
        {
        }

        public void ClickSettingsVarOptionButton(object sender, EventArgs e)
        {
            ToggleOptionSettingMenu();
        }

        public async void OnSearchHierarchyStoreTap(object sender, EventArgs e)
        {
            btn_HOST_SearchStore();
        }

        public async void OnSearchHierarchyStorePage(object sender, EventArgs e)
        {
            btn_TDHM_searchStore();
        }

        public async void OnSearchHierarchyStoreBackPage(object sender, EventArgs e)
        {
            btn_TDHM_BackClick();
        }

        public void RaiseDownloadAsPdf(object sender, EventArgs e)
        {
            btn_downloadAsPdf();
        }

        public void RaiseDownloadAsJpeg(object sender, EventArgs e)
        {
            btn_downloadAsJpeg();
        }

        public void RaiseMenu(object sender, EventArgs e)
        {
            btn_Menu_Create_html();
        }

        public void RaiseAddStoreToHierarchiesCanceled()
        {
            btn_add_store_to_outlet_hierarchies_close();
        }

        public void RaiseNextToHierarchies(object sender, EventArgs e)
        {
            btn_Add_Store_To_Hierarchies();
        }

        public void RaiseCompanyTypeStoreHierarchiesAdd(object sender, EventArgs e)
        {
            btn_show_TDT_Company_Client_Type();
        }

        public void RaiseStoreHierarchies(object sender, EventArgs e)
        {
            btn_Store_Hierarchie();
        }

        public void RaiseHierarchiesAccount(object sender, EventArgs e)
        {
            btn_HM_Account();
        }
        
        public void RaiseHierarchiesLegend(object sender, EventArgs e)
        {
            btn_HM_Legend();
        }

        public void RaiseHierarchiesContinueWith(object sender, EventArgs e)
        {
            btn_HM_Continue_With();
        }
        
        public void RaiseHierarchiesRemove(object sender, EventArgs e)
        {
            btn_TDHM_remove();
        }

        public void RaiseSaveLegend(object sender, EventArgs e)
        {
            btn_TDSettingLegend_Save();
        }
        
        public void MissingBtn(object sender, EventArgs e)
        {
            OnMissingMenu();
        }

        /// <summary>
        /// Bars are added to root in a fixed order. Since root is a StackLayout, hidden bars take
        /// no space, and the visible bar sits at the top. The fields assigned here are the handles
        /// that other members use to toggle visibility and set titles.
        /// </summary>
        private void InitializeComponent()
        {
            var root = new StackLayout();

            // Main menu
            Mainmenu = new StackLayout
            {
                Margin = new Thickness(5),
                HeightRequest = 50,
                Spacing = 0,
                IsVisible = true
            };
            var mainGrid = new Grid();
            AddColumns(mainGrid, GridLength.Auto, Star(6), Star(2), new GridLength(30), new GridLength(40));

            ClientLogoID = new Image { HorizontalOptions = LayoutOptions.End };
            Grid.SetRow(ClientLogoID, 0);
            Grid.SetColumn(ClientLogoID, 0);
            mainGrid.Children.Add(ClientLogoID);

            var addressLayout = new StackLayout();
            Grid.SetColumn(addressLayout, 1);

            DropDownID = new Grid { RowSpacing = 0 };
            DropDownID.RowDefinitions.Add(new RowDefinition { Height = Star(1) });
            DropDownID.RowDefinitions.Add(new RowDefinition { Height = Star(1) });
            AddColumns(DropDownID, Star(9), Star(1));
            AddTapHandler(DropDownID, OnDropDownButtonTap);

            lbladdress = new Label
            {
                FontFamily = "AtrikBold",
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Margin = OnPlatformValue(new Thickness(10, 0, 0, 0), new Thickness(10, 5, 0, 0))
            };
            Grid.SetRow(lbladdress, 0);
            Grid.SetColumn(lbladdress, 0);
            DropDownID.Children.Add(lbladdress);

            btnDropDown = new Image
            {
                Source = "ic_dropdown_white",
                HorizontalOptions = LayoutOptions.End,
                WidthRequest = 25,
                Margin = OnPlatformValue(new Thickness(0, 0, 0, 0), new Thickness(0, 5, 0, 0))
            };
            Grid.SetRow(btnDropDown, 0);
            Grid.SetColumn(btnDropDown, 1);
            DropDownID.Children.Add(btnDropDown);

            lbladdress1 = new Label
            {
                FontFamily = "AtrikRegular",
                TextColor = Color.White,
                LineBreakMode = LineBreakMode.TailTruncation,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                Margin = OnPlatformValue(new Thickness(10, 0, 0, 0), new Thickness(10, 5, 0, 0))
            };
            Grid.SetColumn(lbladdress1, 0);
            Grid.SetColumnSpan(lbladdress1, 2);
            Grid.SetRow(lbladdress1, 1);
            DropDownID.Children.Add(lbladdress1);

            addressLayout.Children.Add(DropDownID);
            mainGrid.Children.Add(addressLayout);

            lblsearch = new Label
            {
                FontFamily = "AtrikBold",
                IsVisible = false,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Text = (string)((IMarkupExtension)new TranslateExtension { Text = "search" }).ProvideValue(null),
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                Margin = OnPlatformValue(new Thickness(0, 5, 0, 0), new Thickness(0, 0, 0, 0))
            };
            Grid.SetColumn(lblsearch, 2);
            AddTapHandler(lblsearch, OnSearchIconTap);
            mainGrid.Children.Add(lblsearch);

            btnSearh = new Image
            {
                HorizontalOptions = LayoutOptions.End,
                Source = "ic_search_white.png",
                WidthRequest = 30,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = OnPlatformValue(new Thickness(0, 0, 0, 0), new Thickness(0, 5, 0, 0))
            };
            Grid.SetColumn(btnSearh, 3);
            Grid.SetRow(btnSearh, 0);
            AddTapHandler(btnSearh, OnSearchIconTap);
            mainGrid.Children.Add(btnSearh);

            btnMenuMain = new Image
            {
                Source = "ic_menu_white.png",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                WidthRequest = 30,
                Margin = OnPlatformValue(new Thickness(0, 0, 0, 0), new Thickness(0, 5, 0, 0))
            };
            Grid.SetColumn(btnMenuMain, 4);
            Grid.SetRow(btnMenuMain, 0);
            AddTapHandler(btnMenuMain, OnMenuIconTap);
            mainGrid.Children.Add(btnMenuMain);

            Mainmenu.Children.Add(mainGrid);
            root.Children.Add(Mainmenu);

            // Save menu
            Savemenu = new StackLayout
            {
                BackgroundColor = Color.Black,
                VerticalOptions = LayoutOptions.Fill,
                Spacing = 0,
                IsVisible = false
            };
            var saveGrid = new Grid();
            AddColumns(saveGrid, Star(1), Star(5), new GridLength(40), new GridLength(40), new GridLength(10));
            saveGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });

            btnBack = CreateBackButton(LayoutOptions.StartAndExpand, LayoutOptions.CenterAndExpand);
            saveGrid.Children.Add(btnBack);

            lblTitle = CreateTitleLabel(LayoutOptions.Start);
            lblTitle.HorizontalTextAlignment = TextAlignment.Start;
            saveGrid.Children.Add(lblTitle);

            lblClear = new Image
            {
                Source = "ic_refresh_white.png",
                IsVisible = false
            };
            Grid.SetColumn(lblClear, 2);
            AddTapHandler(lblClear, ClearBtn);
            saveGrid.Children.Add(lblClear);

            btnOS_Save = new Image
            {
                Source = "ic_save_white.png",
                VerticalOptions = LayoutOptions.Center,
                IsVisible = true,
                WidthRequest = 30,
                Margin = new Thickness(0, 0, 5, 0),
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetColumn(btnOS_Save, 3);
            AddTapHandler(btnOS_Save, RaiseSave);
            saveGrid.Children.Add(btnOS_Save);

            Savemenu.Children.Add(saveGrid);
            root.Children.Add(Savemenu);

            // Search menu
            Searchmenu = new StackLayout
            {
                Spacing = 0,
                HeightRequest = 50,
                BackgroundColor = Color.Black,
                IsVisible = false
            };
            var searchGrid = new Grid();
            AddColumns(searchGrid, Star(1), Star(5), new GridLength(30), new GridLength(40), new GridLength(40));

            SearchbtnBack = CreateBackButton(LayoutOptions.Start, LayoutOptions.CenterAndExpand);
            searchGrid.Children.Add(SearchbtnBack);

            lblTitleSearch = CreateTitleLabel(LayoutOptions.Start);
            searchGrid.Children.Add(lblTitleSearch);

            btnSM_SaveQ = new Image
            {
                Source = "ic_save_white.png",
                WidthRequest = 25,
                HeightRequest = 40
            };
            Grid.SetColumn(btnSM_SaveQ, 2);
            AddTapHandler(btnSM_SaveQ, ClickSaveQueryButton);
            searchGrid.Children.Add(btnSM_SaveQ);

            btnSM_ViewQ = new Image
            {
                Source = "ic_savedqueries.png",
                IsEnabled = true,
                HeightRequest = 50
            };
            Grid.SetColumn(btnSM_ViewQ, 3);
            AddTapHandler(btnSM_ViewQ, ClickSavedQueriesButton);
            searchGrid.Children.Add(btnSM_ViewQ);

            btnSM_Reset = new Image
            {
                Source = "ic_refresh_white.png",
                WidthRequest = 25,
                Margin = new Thickness(0, 0, 5, 0),
                HeightRequest = OnPlatformValue(80d, 50d)
            };
            Grid.SetColumn(btnSM_Reset, 4);
            AddTapHandler(btnSM_Reset, ClickResetButton);
            searchGrid.Children.Add(btnSM_Reset);

            Searchmenu.Children.Add(searchGrid);
            root.Children.Add(Searchmenu);

            // Edit saved queries menu
            EditSavedQueries = new StackLayout
            {
                HeightRequest = 50,
                Spacing = 0,
                BackgroundColor = Color.Black,
                IsVisible = false
            };
            var editGrid = new Grid();
            AddColumns(editGrid, Star(1), Star(7), new GridLength(30), new GridLength(30), new GridLength(40));

            btnEditBack = CreateBackButton(LayoutOptions.Start, LayoutOptions.CenterAndExpand);
            editGrid.Children.Add(btnEditBack);

            lblEditTitle = CreateTitleLabel(LayoutOptions.Start);
            editGrid.Children.Add(lblEditTitle);

            btnEditedSaveQuery = new Image
            {
                Source = "ic_save_white.png",
                HeightRequest = 30,
                WidthRequest = 30,
                IsVisible = false,
                IsEnabled = false
            };
            Grid.SetColumn(btnEditedSaveQuery, 2);
            AddTapHandler(btnEditedSaveQuery, OnSaveEditedSavedQuery);
            editGrid.Children.Add(btnEditedSaveQuery);

            btnEdit = new Image
            {
                Source = "ic_edit.png",
                WidthRequest = 30,
                HeightRequest = 30
            };
            Grid.SetColumn(btnEdit, 3);
            AddTapHandler(btnEdit, OnEditSaveQuery);
            editGrid.Children.Add(btnEdit);

            btnEditReset = new Image
            {
                Source = "ic_refresh_white.png",
                WidthRequest = 40,
                HeightRequest = 50,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 5, 0)
            };
            Grid.SetColumn(btnEditReset, 4);
            AddTapHandler(btnEditReset, OnResetSaveQueryTap);
            editGrid.Children.Add(btnEditReset);

            EditSavedQueries.Children.Add(editGrid);
            root.Children.Add(EditSavedQueries);

            // Store list menu
            StoreListmenu = new StackLayout
            {
                BackgroundColor = Color.Black,
                HeightRequest = 50,
                Spacing = 0,
                IsVisible = false
            };
            var storeListGrid = new Grid();
            AddColumns(storeListGrid, Star(1), Star(6), new GridLength(40), new GridLength(40));
            storeListGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });

            StoreListbtnBack = CreateBackButton(LayoutOptions.Start, LayoutOptions.CenterAndExpand);
            storeListGrid.Children.Add(StoreListbtnBack);

            lblTitleStore = CreateTitleLabel(LayoutOptions.Start);
            storeListGrid.Children.Add(lblTitleStore);

            map = new Image
            {
                Source = "ic_map_blue.png",
                Scale = 0.8,
                WidthRequest = 30
            };
            Grid.SetColumn(map, 2);
            AddTapHandler(map, OnMapItemClick);
            storeListGrid.Children.Add(map);

            download = new Image
            {
                Source = "ic_download_white.png",
                Scale = 0.8,
                WidthRequest = 30,
                Margin = new Thickness(0, 0, 5, 0)
            };
            Grid.SetColumn(download, 3);
            AddTapHandler(download, RaiseDownload);
            storeListGrid.Children.Add(download);

            StoreListmenu.Children.Add(storeListGrid);
            root.Children.Add(StoreListmenu);

            // Hierarchies menu
            Hierachiesmenu = new StackLayout
            {
                Spacing = 0,
                BackgroundColor = Color.Black,
                IsVisible = false
            };
            var hierarchiesGrid = new Grid();
            AddColumns(hierarchiesGrid, Star(1), Star(5), Star(1), Star(1), Star(1));
            hierarchiesGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });

            HierarchiesbtnBack = CreateBackButton(LayoutOptions.Start, LayoutOptions.Center);
            hierarchiesGrid.Children.Add(HierarchiesbtnBack);

            lblTitleHierarchies = CreateTitleLabel(LayoutOptions.Start);
            hierarchiesGrid.Children.Add(lblTitleHierarchies);

            btnHM_SelectType = new Image
            {
                Source = "ic_legendlist_white.png",
                Scale = 0.7
            };
            Grid.SetColumn(btnHM_SelectType, 2);
            AddTapHandler(btnHM_SelectType, RaiseHierarchiesLegend);
            hierarchiesGrid.Children.Add(btnHM_SelectType);

            btnHM_CompanyTypes = new Image
            {
                Source = "ic_company_white.png",
                Scale = 0.7
            };
            Grid.SetColumn(btnHM_CompanyTypes, 3);
            AddTapHandler(btnHM_CompanyTypes, RaiseHierarchiesAccount);
            hierarchiesGrid.Children.Add(btnHM_CompanyTypes);

            btnHM_ContinueW = new Image
            {
                Source = "ic_continue_with.png",
                Margin = new Thickness(0, 0, 5, 0)
            };
            Grid.SetColumn(btnHM_ContinueW, 4);
            AddTapHandler(btnHM_ContinueW, RaiseHierarchiesContinueWith);
            hierarchiesGrid.Children.Add(btnHM_ContinueW);

            Hierachiesmenu.Children.Add(hierarchiesGrid);
            root.Children.Add(Hierachiesmenu);

            // Store detail menu
            storeDetail = new StackLayout
            {
                BackgroundColor = Color.Black,
                Spacing = 0,
                VerticalOptions = LayoutOptions.Fill,
                IsVisible = false
            };
            var storeDetailGrid = new Grid();
            AddColumns(storeDetailGrid, Star(1), Star(6), new GridLength(40), new GridLength(40));
            storeDetailGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });

            StorebtnBack = CreateBackButton(LayoutOptions.Start, LayoutOptions.CenterAndExpand);
            storeDetailGrid.Children.Add(StorebtnBack);

            DetailLblTitle = CreateTitleLabel(LayoutOptions.Start);
            storeDetailGrid.Children.Add(DetailLblTitle);

            btn_hierarchies = new Image
            {
                Source = "ic_hierrachial_white.png",
                WidthRequest = 30,
                IsVisible = true,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetColumn(btn_hierarchies, 2);
            AddTapHandler(btn_hierarchies, RaiseStoreHierarchies);
            storeDetailGrid.Children.Add(btn_hierarchies);

            StoreMenuList = new Image
            {
                Source = "ic_menu_white.png",
                WidthRequest = 30,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 0, 5, 0)
            };
            Grid.SetColumn(StoreMenuList, 3);
            AddTapHandler(StoreMenuList, StoreMenuIcon);
            storeDetailGrid.Children.Add(StoreMenuList);

            storeDetail.Children.Add(storeDetailGrid);
            root.Children.Add(storeDetail);

            // Notification menu
            NotificationMenu = new StackLayout
            {
                BackgroundColor = Color.Black,
                HeightRequest = 50,
                Spacing = 0,
                IsVisible = false
            };
            var notificationGrid = new Grid();
            AddColumns(notificationGrid, Star(1), Star(6), new GridLength(30), new GridLength(50));
            notificationGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });

            NotificationbtnBack = CreateBackButton(LayoutOptions.StartAndExpand, LayoutOptions.CenterAndExpand);
            notificationGrid.Children.Add(NotificationbtnBack);

            NotificationMenuTitle = CreateTitleLabel(LayoutOptions.StartAndExpand);
            notificationGrid.Children.Add(NotificationMenuTitle);

            var notificationHierarchiesIcon = new Image
            {
                Source = "ic_hierrachial_white.png",
                IsVisible = false,
                WidthRequest = 30,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetColumn(notificationHierarchiesIcon, 2);
            notificationGrid.Children.Add(notificationHierarchiesIcon);

            lblmissingStore = new Image
            {
                Source = "ic_missing_store.png",
                WidthRequest = 40,
                IsVisible = true,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 10, 0)
            };
            Grid.SetColumn(lblmissingStore, 3);
            AddTapHandler(lblmissingStore, MissingBtn);
            notificationGrid.Children.Add(lblmissingStore);

            NotificationMenu.Children.Add(notificationGrid);
            root.Children.Add(NotificationMenu);

            // Settings legend menu
            SettingsLegendmenu = new StackLayout
            {
                BackgroundColor = Color.Black,
                VerticalOptions = LayoutOptions.Center,
                Spacing = 0,
                IsVisible = false
            };
            var legendGrid = new Grid();
            AddColumns(legendGrid, Star(1), Star(6), new GridLength(40), new GridLength(40));
            legendGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });

            SettingsLegendbtnBack = CreateBackButton(LayoutOptions.Start, LayoutOptions.CenterAndExpand);
            legendGrid.Children.Add(SettingsLegendbtnBack);

            lblSettingsLegends = CreateTitleLabel(LayoutOptions.Start);
            legendGrid.Children.Add(lblSettingsLegends);

            SettingsLegendsmap = new Image
            {
                Source = "ic_map_blue.png",
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 30
            };
            Grid.SetColumn(SettingsLegendsmap, 2);
            AddTapHandler(SettingsLegendsmap, OnMapItemClick);
            legendGrid.Children.Add(SettingsLegendsmap);

            SettingsLegendSave = new Image
            {
                Source = "ic_done.png",
                WidthRequest = 30,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 0, 5, 0)
            };
            Grid.SetColumn(SettingsLegendSave, 3);
            AddTapHandler(SettingsLegendSave, RaiseSaveLegend);
            legendGrid.Children.Add(SettingsLegendSave);

            SettingsLegendmenu.Children.Add(legendGrid);
            root.Children.Add(SettingsLegendmenu);

            // Empty menu
            NoMenu = new StackLayout
            {
                BackgroundColor = Color.Black,
                Spacing = 0,
                IsVisible = false
            };
            var noMenuGrid = new Grid();
            AddColumns(noMenuGrid, Star(1), Star(6), new GridLength(40), new GridLength(40));
            noMenuGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });

            btnNoMenuBack = CreateBackButton(LayoutOptions.Start, LayoutOptions.Center);
            noMenuGrid.Children.Add(btnNoMenuBack);

            lblNoMenuTitle = CreateTitleLabel(LayoutOptions.StartAndExpand);
            noMenuGrid.Children.Add(lblNoMenuTitle);

            map12 = new Image
            {
                Source = "ic_map_blue.png",
                IsVisible = false
            };
            Grid.SetColumn(map12, 2);
            AddTapHandler(map12, OnMapItemClick);
            noMenuGrid.Children.Add(map12);

            var noMenuStoreMenuIcon = new Image
            {
                Source = "ic_menu_white.png",
                IsVisible = false,
                WidthRequest = 30,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 0, 5, 0)
            };
            Grid.SetColumn(noMenuStoreMenuIcon, 3);
            AddTapHandler(noMenuStoreMenuIcon, StoreMenuIcon);
            noMenuGrid.Children.Add(noMenuStoreMenuIcon);

            NoMenu.Children.Add(noMenuGrid);
            root.Children.Add(NoMenu);

            Content = root;
        }

        /// <summary>
        /// Every back button across the bars is routed to RaiseBackButton, so back behaviour cannot
        /// differ per bar without changing this helper.
        /// </summary>
        private Image CreateBackButton(LayoutOptions horizontalOptions, LayoutOptions verticalOptions)
        {
            var image = new Image
            {
                Source = "ic_back_white.png",
                WidthRequest = 30,
                HorizontalOptions = horizontalOptions,
                VerticalOptions = verticalOptions
            };
            // No row is set, so the button lands in row 0 next to the title in column 1.
            Grid.SetColumn(image, 0);
            AddTapHandler(image, RaiseBackButton);
            return image;
        }

        private static Label CreateTitleLabel(LayoutOptions horizontalOptions)
        {
            var label = new Label
            {
                FontFamily = "AtrikBold",
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = horizontalOptions,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = OnPlatformValue(new Thickness(0, 5, 0, 0), new Thickness(0, 0, 0, 0))
            };
            // Column 1 is the wide star column in every bar's grid, for example Star(5) or Star(6)
            // against Star(1) for the back button.
            Grid.SetColumn(label, 1);
            return label;
        }

        private static void AddTapHandler(View view, EventHandler handler)
        {
            var tap = new TapGestureRecognizer();
            // Each call adds a new recognizer. Calling this twice on the same view would make one
            // tap run the handler twice.
            tap.Tapped += handler;
            view.GestureRecognizers.Add(tap);
        }

        private static void AddColumns(Grid grid, params GridLength[] widths)
        {
            foreach (var width in widths)
            {
                // Widths are added in argument order, so the position of an argument is the column
                // index used by Grid.SetColumn.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = width });
            }
        }

        private static GridLength Star(double value)
        {
            // Star columns split the space left after Auto and fixed columns. In the main bar,
            // Star(6) and Star(2) share that space in a 6:2 ratio once the 30 and 40 unit columns
            // are taken.
            return new GridLength(value, GridUnitType.Star);
        }

        private static T OnPlatformValue<T>(T android, T ios)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    return android;
                case Device.iOS:
                    return ios;
                default:
                    // On any platform other than Android or iOS, the default value is returned: a
                    // zero Thickness for margins, or 0 for the reset icon's HeightRequest.
                    return default(T);
            }
        }
    }
}
