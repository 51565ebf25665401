/*
 * Holds TopMenuBar's state and public surface: the named views, a bindable MenuType that shows one
 * strip and hides the rest, text and image properties that pass straight through to labels and the
 * logo, and the events pages subscribe to. Each tap handler at the bottom forwards to one event
 * through Raise, and several handlers share an event; for example, three different back handlers
 * all raise OnBackButton. Setting MenuType runs ConfigureMenu through the property-changed
 * callback, which uses the views directly, so MenuType must be set only after InitializeComponent
 * has assigned them.
 */
using System;
using Xamarin.Forms;

namespace BelteNex.Controls
{
    /// <summary>
    /// The other half of TopMenuBar: the views its InitializeComponent builds, the strip chosen by
    /// MenuType, the texts pages set, and the events its taps raise.
    /// </summary>
    public partial class TopMenuBar
    {
        /// <summary>
        /// Assigned by InitializeComponent; ConfigureMenu and the properties below use them with no
        /// null checks.
        /// </summary>
        private StackLayout Mainmenu, Savemenu, Searchmenu, EditSavedQueries, StoreListmenu, Hierachiesmenu, storeDetail, NotificationMenu, SettingsLegendmenu, NoMenu;
        private Grid DropDownID;
        private Label lbladdress, lbladdress1, lblsearch, lblTitle, lblTitleSearch, lblEditTitle, lblTitleStore, lblTitleHierarchies, DetailLblTitle, NotificationMenuTitle, lblSettingsLegends, lblNoMenuTitle;
        private Image ClientLogoID, btnDropDown, btnSearh, btnMenuMain, btnBack, lblClear, btnOS_Save, SearchbtnBack, btnSM_SaveQ, btnSM_ViewQ, btnSM_Reset, btnEditBack, btnEditedSaveQuery, btnEdit, btnEditReset, StoreListbtnBack, map, download, HierarchiesbtnBack, btnHM_SelectType, btnHM_CompanyTypes, btnHM_ContinueW, StorebtnBack, btn_hierarchies, StoreMenuList, NotificationbtnBack, lblmissingStore, SettingsLegendbtnBack, SettingsLegendsmap, SettingsLegendSave, btnNoMenuBack, map12;

        public class TopbarEventArgs : EventArgs
        {
        }

        /// <summary>
        /// The callback fires only when the value changes, so setting MainMenu on a new bar runs no
        /// ConfigureMenu and keeps the layout InitializeComponent built.
        /// </summary>
        public static readonly BindableProperty MenuTypeProperty =
            BindableProperty.Create(nameof(MenuType), typeof(TopMenuBarItems), typeof(TopMenuBar), TopMenuBarItems.MainMenu,
                propertyChanged: (bindable, oldValue, newValue) => ((TopMenuBar)bindable).ConfigureMenu());

        /// <summary>
        /// Chooses the one visible strip; MainMenu, the default, is the one InitializeComponent
        /// leaves visible.
        /// </summary>
        public TopMenuBarItems MenuType
        {
            get { return (TopMenuBarItems)GetValue(MenuTypeProperty); }
            set { SetValue(MenuTypeProperty, value); }
        }

        void ConfigureMenu()
        {
            // Every strip's visibility is recomputed each time, so switching type hides the old
            // strip. Some strips serve two types: Savemenu shows for OnlySave and
            // SettingLegendMenu, with lblClear only for the latter, and Searchmenu shows for
            // SearchMenu and SearchAndSave. A value matching none of these hides every strip.
            var menuType = MenuType;
            Mainmenu.IsVisible = menuType == TopMenuBarItems.MainMenu;
            Savemenu.IsVisible = menuType == TopMenuBarItems.OnlySave || menuType == TopMenuBarItems.SettingLegendMenu;
            lblClear.IsVisible = menuType == TopMenuBarItems.SettingLegendMenu;
            Searchmenu.IsVisible = menuType == TopMenuBarItems.SearchMenu || menuType == TopMenuBarItems.SearchAndSave;
            EditSavedQueries.IsVisible = menuType == TopMenuBarItems.EditSavedQueries;
            StoreListmenu.IsVisible = menuType == TopMenuBarItems.StoreListMenu;
            Hierachiesmenu.IsVisible = menuType == TopMenuBarItems.HierarchiesMenu;
            storeDetail.IsVisible = menuType == TopMenuBarItems.StoreDetailMenu;
            NotificationMenu.IsVisible = menuType == TopMenuBarItems.NotificationMenu;
            SettingsLegendmenu.IsVisible = menuType == TopMenuBarItems.SettingsIconPage;
            NoMenu.IsVisible = menuType == TopMenuBarItems.NoMenu;
        }

        /// <summary>
        /// This and the other text properties below are plain CLR properties, not bindable ones: a
        /// XAML binding cannot target them, and each get or set goes straight to its label.
        /// </summary>
        public string TitleText
        {
            get { return lblTitle.Text; }
            set { lblTitle.Text = value; }
        }

        public string NoMenuTitleText
        {
            get { return lblNoMenuTitle.Text; }
            set { lblNoMenuTitle.Text = value; }
        }

        public string TitleTextHierarchies
        {
            get { return lblTitleHierarchies.Text; }
            set { lblTitleHierarchies.Text = value; }
        }

        public string SettingsLegendsTitle
        {
            get { return lblSettingsLegends.Text; }
            set { lblSettingsLegends.Text = value; }
        }

        public string NotificationTitle
        {
            get { return NotificationMenuTitle.Text; }
            set { NotificationMenuTitle.Text = value; }
        }

        public string Address
        {
            get { return lbladdress.Text; }
            set { lbladdress.Text = value; }
        }

        public string Address1
        {
            get { return lbladdress1.Text; }
            set { lbladdress1.Text = value; }
        }

        public ImageSource ClientLogo
        {
            get { return ClientLogoID.Source; }
            set { ClientLogoID.Source = value; }
        }

        public Color SearchlblTextColor
        {
            get { return lblsearch.TextColor; }
            set { lblsearch.TextColor = value; }
        }

        // Every strip
        public event EventHandler<TopbarEventArgs> OnBackButton;
        /// <summary>
        /// Raised by both btn_TDT_FilterSave and btn_TDSettingLegend_Save.
        /// </summary>
        public event EventHandler<TopbarEventArgs> OnSave;

        // Main strip
        public event EventHandler<TappedEventArgs> OnDropdownButton;
        /// <summary>
        /// Raised by btn_StoreDetailSearch.
        /// </summary>
        public event EventHandler<TopbarEventArgs> OnAdvancedSearch;
        /// <summary>
        /// Raised by both btn_TDSearchMenu and btn_open_storeDetailspage.
        /// </summary>
        public event EventHandler<TopbarEventArgs> OnMenuClicked;
        public event EventHandler<TopbarEventArgs> OnBookMarkClick;

        // Search and edit-query strips
        public event EventHandler<TopbarEventArgs> OnSearch;
        public event EventHandler<TopbarEventArgs> OnReset;
        public event EventHandler<TopbarEventArgs> OnEditQuery;
        public event EventHandler<TopbarEventArgs> OnSaveEditedQuery;
        public event EventHandler<TopbarEventArgs> OnShowWithOption;
        public event EventHandler<TopbarEventArgs> OnSettingsMenuClick;

        // Store-list and legend strips
        public event EventHandler<TopbarEventArgs> OnStoreListMapClick;
        public event EventHandler<TopbarEventArgs> OnDownload;
        public event EventHandler<TopbarEventArgs> OnDownloadAsPdf;
        public event EventHandler<TopbarEventArgs> OnDownloadAsJpeg;
        public event EventHandler<TopbarEventArgs> OnMenuCreateHtml;
        public event EventHandler<TopbarEventArgs> OnContinue;
        public event EventHandler<TopbarEventArgs> OnShare;
        public event EventHandler<TopbarEventArgs> OnLegendClear;

        // Store-detail strip
        public event EventHandler<TopbarEventArgs> OnStoreHierarchies;
        public event EventHandler<TopbarEventArgs> OnStoreMenuClick;
        public event EventHandler<TopbarEventArgs> OnAddStoreToHierarchies;
        public event EventHandler<TopbarEventArgs> OnAddStoreToHierarchiesCanceled;
        public event EventHandler<TopbarEventArgs> OnNextToHierarchies;
        public event EventHandler<TopbarEventArgs> OnCompanyTypeClick;

        // Hierarchies strip
        public event EventHandler<TopbarEventArgs> OnHierarchiesLegend;
        public event EventHandler<TopbarEventArgs> OnHierarchiesAccount;
        public event EventHandler<TopbarEventArgs> OnHierarchiesContinueWith;
        public event EventHandler<TopbarEventArgs> OnHierarchiesRemove;
        /// <summary>
        /// Raised by both btn_HOST_SearchStore and btn_TDHM_searchStore.
        /// </summary>
        public event EventHandler<TopbarEventArgs> OnHierarchyStoreSearch;

        // Notification strip
        public event EventHandler<TopbarEventArgs> OnNotificationMissingBtnClick;
        public event EventHandler<TopbarEventArgs> OnAllNotificationClick;

        /// <summary>
        /// Handlers receive this control as sender. With no subscriber the call does nothing.
        /// </summary>
        void Raise(EventHandler<TopbarEventArgs> handler)
        {
            // A fresh args object each time; it carries no data, so a subscriber can tell taps
            // apart only by which event fired.
            handler?.Invoke(this, new TopbarEventArgs());
        }

        /// <summary>
        /// Each handler below raises exactly one event; where two handlers share an event,
        /// subscribers cannot tell which tap it was.
        /// </summary>
        void btn_TDT_SaveQuery() { Raise(OnSearch); }
        void btn_TDSearch_Back() { Raise(OnBackButton); }
        /// <summary>
        /// Editing a saved query brings out the icon that saves the edit.
        /// </summary>
        void btn_TD_EditTapped()
        {
            // The save-edit icon is made visible and enabled before OnEditQuery is raised, so it
            // is ready when the page handles the edit; nothing in this half hides it again.
            btnEditedSaveQuery.IsVisible = true;
            btnEditedSaveQuery.IsEnabled = true;
            Raise(OnEditQuery);
        }
        void btn_TD_Save_TDT_Query() { Raise(OnSaveEditedQuery); }
        void btn_TD_ShowWithOption() { Raise(OnShowWithOption); }
        void btn_TDSearchMenu() { Raise(OnMenuClicked); }
        void btn_TD_Reset_TDT_Query() { Raise(OnReset); }
        void btn_Show_Stores_Map() { Raise(OnStoreListMapClick); }
        void btn_TD_Back_Page() { Raise(OnBackButton); }
        void btn_TDT_FilterSave() { Raise(OnSave); }
        void btn_Continue() { Raise(OnContinue); }
        void btn_Share() { Raise(OnShare); }
        void btn_Download() { Raise(OnDownload); }
        void GetAddedStoreToHierarchies() { Raise(OnAddStoreToHierarchies); }
        void OnPushMap() { Raise(OnStoreListMapClick); }
        void btn_show_all_notification() { Raise(OnAllNotificationClick); }
        void btn_open_hierarchies() { Raise(OnStoreHierarchies); }
        void btn_open_StoreBookmarks() { Raise(OnBookMarkClick); }
        void btn_open_storeDetailspage() { Raise(OnMenuClicked); }
        void btn_StoreDetailSearch() { Raise(OnAdvancedSearch); }
        /// <summary>
        /// Raises OnSettingsMenuClick.
        /// </summary>
        void ToggleOptionSettingMenu() { Raise(OnSettingsMenuClick); }
        void btn_HOST_SearchStore() { Raise(OnHierarchyStoreSearch); }
        void btn_TDHM_searchStore() { Raise(OnHierarchyStoreSearch); }
        void btn_TDHM_BackClick() { Raise(OnBackButton); }
        void btn_downloadAsPdf() { Raise(OnDownloadAsPdf); }
        void btn_downloadAsJpeg() { Raise(OnDownloadAsJpeg); }
        void btn_Menu_Create_html() { Raise(OnMenuCreateHtml); }
        void btn_add_store_to_outlet_hierarchies_close() { Raise(OnAddStoreToHierarchiesCanceled); }
        void btn_Add_Store_To_Hierarchies() { Raise(OnNextToHierarchies); }
        void btn_show_TDT_Company_Client_Type() { Raise(OnCompanyTypeClick); }
        void btn_Store_Hierarchie() { Raise(OnStoreHierarchies); }
        void btn_HM_Account() { Raise(OnHierarchiesAccount); }
        void btn_HM_Legend() { Raise(OnHierarchiesLegend); }
        void btn_HM_Continue_With() { Raise(OnHierarchiesContinueWith); }
        void btn_TDHM_remove() { Raise(OnHierarchiesRemove); }
        void btn_TDSettingLegend_Save() { Raise(OnSave); }
        void OnMissingMenu() { Raise(OnNotificationMissingBtnClick); }
    }
}
