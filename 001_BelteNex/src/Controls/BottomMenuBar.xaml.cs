/*
 * Runs a bottom menu bar control whose items raise events only while the device reports internet
 * access. Host pages pick the visible section through MenuType and change icons, colours and
 * enabled states through properties that act mainly through their setters. Several of those
 * setters touch the same stacks, so the order of assignment decides the final look. The
 * constructor and every tap handler call App.CheckIfInternet. An online tap enables its stack and
 * raises the matching event, while an offline tap disables the stack and raises nothing. A
 * RefreshPage message from App re-reads connectivity, and the settings' capturePictures flag
 * decides whether the camera item shows.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BelteNex.Services.Data;

namespace BelteNex.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BottomMenuBar : ContentView
    {
        /// <summary>
        /// Backing field for MenuType; it changes only through that setter, which also rebuilds
        /// section visibility.
        /// </summary>
        BottomMenuBarItems menuType;
        /// <summary>
        /// Proxies the near-me label colour directly, so reading returns whatever the label
        /// currently has. The RefreshPage handler overwrites it with white on each refresh.
        /// </summary>
        public Color NearMeBackTextColor
        {
            get
            {
                return lb_NearME.TextColor;
            }
            set
            {
                lb_NearME.TextColor = value;
            }
        }

        /// <summary>
        /// Toggles between two icon variants: true shows the blue near-me icon and hides the white
        /// one, false does the reverse. The getter returns false whatever was last assigned. The
        /// same blue/white swap is used by the other icon visibility properties below.
        /// </summary>
        public bool NearMeIconVisibility
        {
            get
            {
                return false;
            }
            set
            {
                nearmeBlue.IsVisible = value;
                nearmeWhite.IsVisible = !value;
            }
        }
        public Color PrevCheckInTextColor
        {
            get
            {
                return lb_previousCheckin.TextColor;
            }
            set
            {
                lb_previousCheckin.TextColor = value;
            }
        }
        /// <summary>
        /// Reads and writes the main bar's background, which the constructor and RefreshPage also
        /// set to black online and gray offline, so a value set here can be replaced on the next
        /// refresh.
        /// </summary>
        public Color MainBackGroundColor
        {
            get
            {
                return BottomMenubarID.BackgroundColor;
            }
            set
            {
                BottomMenubarID.BackgroundColor = value;
            }
        }
        public bool PrevCheckinIconVisibility
        {
            get
            {
                return false;
            }
            set
            {
                previouscheckinBlue.IsVisible = value;
                previouscheckinWhite.IsVisible = !value;
            }
        }
        public Color SavedQueriesTextColor
        {
            get
            {
                return lb_savedQueries.TextColor;
            }
            set
            {
                lb_savedQueries.TextColor = value;
            }
        }

        public bool SavedQueriesIconVisibility
        {
            get
            {
                return false;
            }
            set
            {
                savedsearchqueriesblue.IsVisible = value;
                savedSearchQueriesWhite.IsVisible = !value;
            }
        }


        /// <summary>
        /// True shows the blue add-fields icon and false the white one.
        /// </summary>
        public bool AddFieldsIconVisibility
        {
            get
            {
                return false;
            }
            set
            {
                addfieldsBlue.IsVisible = value;
                addfieldsWhite.IsVisible = !value;
                // Setting this also restores camera opacity to 1. Assigned after
                // prePageIconVisibility, it brings the camera back to full opacity even while that
                // stack stays disabled.
                cameraStack.Opacity = 1;
                
            }
        }
        public Color AddFieldsTextColor
        {
            get
            {
                return lb_addfields.TextColor;
            }
            set
            {
                lb_addfields.TextColor = value;
            }
        }

        /// <summary>
        /// True shows the blue camera icon and false the white one.
        /// </summary>
        public bool cameraIconVisibility
        {
            get
            {
                return false;
            }
            set
            {
                ic_cameraBlue.IsVisible = value;
                ic_cameraWhite.IsVisible = !value;
                // Restores add-fields opacity to 1, the mirror of AddFieldsIconVisibility, so the
                // order in which these properties are assigned decides the final look.
                AddFieldsstack.Opacity = 1;

            }
        }
        public Color cameraTextColor
        {
            get
            {
                return lb_camera.TextColor;
            }
            set
            {
                lb_camera.TextColor = value;
            }
        }

        /// <summary>
        /// With true, this switches the bar to the previous-values view: it shows previousPageStack
        /// and hides currentpageStack, and disables camera and add-fields. With false, it does the
        /// reverse and enables them.
        /// </summary>
        public bool prePageIconVisibility
        {
            get
            {
                return false;
            }
            set
            {
                // These two assignments ignore value, so the previous-page icon always ends up
                // white after this setter.
                pre_pageblue.IsVisible = false;
                pre_pageWhite.IsVisible = true;

                previousPageStack.IsVisible = value;
                currentpageStack.IsVisible = !value;

                preChangeeblue.IsVisible = value;
                preChangeWhite.IsVisible = !value;
                cameraStack.IsEnabled = !value;
                AddFieldsstack.IsEnabled = !value;
                lb_addfields.IsEnabled = !value;
                lb_camera.IsEnabled = !value;
                preChangeStack1.IsVisible = value;
                pre_pageStack1.IsVisible = !value;
                // Dimming also ignores value. Setting false re-enables camera and add-fields but
                // leaves them at 0.5 opacity until another setter restores 1.
                cameraStack.Opacity = 0.5;
                AddFieldsstack.Opacity = 0.5;

            }
        }

        /// <summary>
        /// Always dims the current-page stack to 0.5, even when value enables it; nothing in this
        /// file restores its opacity.
        /// </summary>
        public bool CurrentAndprePageIconVisibility
        {
            get
            {
                return false;
            }
            set
            {
                currentpageStack.Opacity = 0.5;
                currentpageStack.IsEnabled = value;

            }
        }
        public Color prePageTextColor
        {
            get
            {
                return lbl_PreviousPage.TextColor;
            }
            set
            {
                lbl_PreviousPage.TextColor = value;
            }
        }

        /// <summary>
        /// Works as the inverse of prePageIconVisibility. For value true, the net result is:
        /// current page shown, previous page hidden, blue previous-page icon, both change icons
        /// hidden, camera and add-fields enabled at full opacity. For false, those visibility and
        /// enabled flags flip, but opacity is still reset to 1.
        /// </summary>
        public bool preChangeIconVisibility
        {
            get
            {
                return false;
            }
            set
            {
                pre_pageblue.IsVisible = value;
                pre_pageWhite.IsVisible = false;
                preChangeWhite.IsVisible = !value;
                preChangeeblue.IsVisible = !value;
                currentpageStack.IsVisible = value;
                previousPageStack.IsVisible = !value;
                cameraStack.IsEnabled = value;
                AddFieldsstack.IsEnabled = value;
                lb_addfields.IsEnabled = value;
                lb_camera.IsEnabled = value;
                // Overrides the earlier !value assignment, so preChangeeblue always ends hidden.
                // pre_pageWhite is likewise forced off in every case.
                preChangeeblue.IsVisible = false;
                pre_pageWhite.IsVisible = false;
                // Resetting opacity to 1 undoes the 0.5 dimming that prePageIconVisibility applies.
                cameraStack.Opacity = 1;
                AddFieldsstack.Opacity = 1;

                pre_pageStack1.IsVisible = value;
                preChangeStack1.IsVisible = !value;

            }
        }
        /// <summary>
        /// The getter returns Color.Default rather than the label colour. The setter applies one
        /// colour to both change labels so they stay in step.
        /// </summary>
        public Color preChangeTextColor
        {
            get
            {
                return Color.Default;
            }
            set
            {
                lbl_preChangePage.TextColor = value;
                lbl_preChangePage1.TextColor = value;
            }
        }
        /// <summary>
        /// Last connectivity result; each tap handler and each RefreshPage message overwrites it
        /// before use.
        /// </summary>
        bool hasOnline;
        /// <summary>
        /// Subscribes to RefreshPage before the first connectivity check, so messages sent after
        /// construction reach this instance.
        /// </summary>
        public BottomMenuBar()
        {
            InitializeComponent();
            SetupMessagingHandlers();
            hasOnline = App.CheckIfInternet();

            // With a connection but no settings object, neither branch runs. Camera visibility and
            // background then stay as the XAML declares them until a RefreshPage message arrives.
            if (hasOnline && CentralDataManager.Instance.SettingsData.GetSettings() != null)
            {
                if (CentralDataManager.Instance.SettingsData.GetSettings().capturePictures)
                {
                    cameraStack.IsVisible = true;
                }
                else {
                    cameraStack.IsVisible = false;
                }

                BottomMenubarID.BackgroundColor = Color.Black;
                
            }
            // Offline only greys the bar here; items stay enabled until a tap or a RefreshPage
            // message disables them.
            if (!hasOnline)
            {
                this.BottomMenubarID.BackgroundColor = Color.Gray;

               
            }
        }
        private void SetupMessagingHandlers()
        {
            // Runs for each RefreshPage message sent by App. Online re-enables near-me, check-in,
            // saved-search and criteria items, and add-fields and camera unless the previous
            // values are shown; offline disables and greys them. Label colours are white in both
            // branches. The page stacks are not touched, so once a tap has disabled them this
            // handler does not re-enable them.
            MessagingCenter.Subscribe<App>(this, "RefreshPage", async (sender) =>
            {
                // The connectivity check runs again inside the handler so the result matches the
                // state at the moment of the message.
                hasOnline = App.CheckIfInternet();
                if (hasOnline)
                {
                    nearMeStack.IsEnabled = true;
                    prevCheckStack.IsEnabled = true;
                    savedQueStack.IsEnabled = true;
                    lb_previousCheckin.TextColor = Color.White;
                    lb_NearME.TextColor = Color.White;
                    lb_savedQueries.TextColor = Color.White;
                    BottomMenubarID.BackgroundColor = Color.Black;
                    criteria.BackgroundColor = Color.Black;
                    NotificationBottombar.BackgroundColor = Color.Black;
                    NotificationBottombar.IsEnabled = true;
                    criteria.IsEnabled = true;
                    // A tap made offline disabled these; prePageIconVisibility keeps them off
                    // while the previous values show.
                    AddFieldsstack.IsEnabled = !previousPageStack.IsVisible;
                    cameraStack.IsEnabled = !previousPageStack.IsVisible;

                    // A null settings object leaves camera visibility unchanged, though its
                    // enabled state was already set above.
                    if (CentralDataManager.Instance.SettingsData.GetSettings() != null)
                    {
                        if (CentralDataManager.Instance.SettingsData.GetSettings().capturePictures)
                        {
                            cameraStack.IsVisible = true;
                        }
                        else
                        {
                            cameraStack.IsVisible = false;
                        }
                    }
                       
                }
                else {
                    // The offline branch does not touch camera, add-fields or the page stacks.
                    // Those are disabled only by their own taps or by prePageIconVisibility.
                    nearMeStack.IsEnabled = false;
                    prevCheckStack.IsEnabled = false;
                    savedQueStack.IsEnabled = false;

                    this.NotificationBottombar.IsEnabled = false;
                    this.criteria.IsEnabled = false;

                    this.criteria.BackgroundColor = Color.Gray;
                    this.NotificationBottombar.BackgroundColor = Color.Gray;
                    BottomMenubarID.BackgroundColor = Color.Gray;
                    lb_previousCheckin.TextColor = Color.White;
                    lb_NearME.TextColor = Color.White;
                    lb_savedQueries.TextColor = Color.White;
                }
            });
        }
        /// <summary>
        /// Every assignment, including the same value again, reruns ConfigureMenu.
        /// </summary>
        public BottomMenuBarItems MenuType
        {
            get
            {
                return menuType;
            }
            set
            {
                menuType = value;
                ConfigureMenu();
            }
        }

        /// <summary>
        /// Each case turns its own section on and turns off only some of the others. For example,
        /// SearchCriteria leaves BottomMenubarID as it was, so both can show together. No case
        /// hides ToggleSwitchReadMode. Any enum value not listed changes nothing.
        /// </summary>
        void ConfigureMenu()
        {
            switch (menuType)
            {
                case BottomMenuBarItems.BottomMenuBar:
                    BottomMenubarID.IsVisible = true;
                    NotificationBottombar.IsVisible = false;
                    this.notifications.IsVisible = false;
                    break;
                case BottomMenuBarItems.SearchCriteria:
                    this.criteria.IsVisible = true;
                    NotificationBottombar.IsVisible = false;
                    this.notifications.IsVisible = false;
                    break;
                case BottomMenuBarItems.AddNotification:
                    this.NotificationBottombar.IsVisible = true;
                    criteria.IsVisible = false;
                    BottomMenubarID.IsVisible = false;
                    this.notifications.IsVisible = false;
                    break;
                case BottomMenuBarItems.ToggleSwitch:
                    this.ToggleSwitchReadMode.IsVisible = true;
                    this.NotificationBottombar.IsVisible = false;
                    criteria.IsVisible = false;
                    BottomMenubarID.IsVisible = false;
                    this.notifications.IsVisible = false;
                    break;
                case BottomMenuBarItems.NewNotifications:
                    this.notifications.IsVisible = true;
                    criteria.IsVisible = false;
                    BottomMenubarID.IsVisible = false;
                    NotificationBottombar.IsVisible = false;
                    break;
            }
        }
        /// <summary>
        /// Each event passes the tapped element as sender with a new, empty MainEventArgs.
        /// </summary>
        public event EventHandler<MainEventArgs> OnNearMeClick;
        /// <summary>
        /// The public Raise methods invoke their event with no connectivity check; the
        /// null-conditional makes them do nothing when no handler is attached.
        /// </summary>
        public void RaiseOnNearMe(Element element)
        {
            OnNearMeClick?.Invoke(element, new MainEventArgs());
        }

        public event EventHandler<MainEventArgs> OnPrevCheckinClick;
        public void RaiseOnPrevCheckin(Element element)
        {
            OnPrevCheckinClick?.Invoke(element, new MainEventArgs());
        }

        public event EventHandler<MainEventArgs> OnSavedQueriesClick;
        public void RaiseOnSavedQueries(Element element)
        {
            OnSavedQueriesClick?.Invoke(element, new MainEventArgs());
        }

        public event EventHandler<MainEventArgs> OnSearchCriteriaClick;
        public void OnApplySearchCriteria(Element element)
        {
            OnSearchCriteriaClick?.Invoke(element, new MainEventArgs());
        }

        public event EventHandler<MainEventArgs> addfieldsclick;
        public void RaiseaddfieldsTap(Element element)
        {
            addfieldsclick?.Invoke(element, new MainEventArgs());
        }

        public event EventHandler<MainEventArgs> cameraclick;
        public void RaisecameraTap(Element element)
        {
            cameraclick?.Invoke(element, new MainEventArgs());
        }

        public event EventHandler<MainEventArgs> pre_page_click;
        public void Raisepre_pageTap(Element element)
        {
            pre_page_click?.Invoke(element, new MainEventArgs());
        }

        public event EventHandler<MainEventArgs> preChangesclick;
        public void RaisepreChangeTap(Element element)
        {
            preChangesclick?.Invoke(element, new MainEventArgs());
        }

        public bool DefaultMenu { get; set; }
        /// <summary>
        /// Like the other tap handlers, this casts sender to Element, so it throws
        /// InvalidCastException if a non-Element raises the tap.
        /// </summary>
        void preChangeTap(object sender, EventArgs e)
        {
            hasOnline = App.CheckIfInternet();
            if (hasOnline)
            {
                previousPageStack.IsEnabled = true;
                preChangeStack1.IsEnabled = true;
                RaisepreChangeTap((Element)sender);
            }
            else {
                // Disabling here blocks further taps on these stacks. RefreshPage does not
                // re-enable the page stacks, so they stay disabled until a setter or code outside
                // this class changes them.
                previousPageStack.IsEnabled = false;
                preChangeStack1.IsEnabled = false;
            }
        }

        /// <summary>
        /// Online enables add-fields and raises addfieldsclick; offline disables the stack without
        /// raising. RefreshPage re-enables it only while previousPageStack is hidden.
        /// </summary>
        void addfieldsTap(object sender, EventArgs e)
        {
            hasOnline = App.CheckIfInternet();
            if (hasOnline)
            {
                AddFieldsstack.IsEnabled = true;
                RaiseaddfieldsTap((Element)sender);
            }
            else {
                AddFieldsstack.IsEnabled = false;
            }
        }
        /// <summary>
        /// Online raises cameraclick; offline disables cameraStack. Its visibility, which depends
        /// on capturePictures, is left alone here.
        /// </summary>
        void cameraTap(object sender, EventArgs e)
        {
            hasOnline = App.CheckIfInternet();

            if (hasOnline)
            {
                cameraStack.IsEnabled = true;
                RaisecameraTap((Element)sender);

            }
            else {
                cameraStack.IsEnabled = false;
            }
        }
        
        /// <summary>
        /// Online re-enables both current-page stacks and raises pre_page_click; offline disables
        /// both, and RefreshPage does not restore them.
        /// </summary>
        void pre_pageTap(object sender, EventArgs e)
        {
            hasOnline = App.CheckIfInternet();

            if (hasOnline)
            {
                currentpageStack.IsEnabled = true;
                pre_pageStack1.IsEnabled = true;
                Raisepre_pageTap((Element)sender);
            }
            else {
                currentpageStack.IsEnabled = false;
                pre_pageStack1.IsEnabled = false;
            }
       }

        /// <summary>
        /// Enables or disables both the criteria and notification bars together, though only
        /// criteria taps raise OnSearchCriteriaClick.
        /// </summary>
        void OnApplyCriteriaTap(object sender, EventArgs e)
        {
            hasOnline = App.CheckIfInternet();
            if (hasOnline)
            {
                NotificationBottombar.IsEnabled = true;
                criteria.IsEnabled = true;
                OnApplySearchCriteria((Element)sender);
            }
            else {
                NotificationBottombar.IsEnabled = false;
                criteria.IsEnabled = false;
            }

        }
        
        /// <summary>
        /// Online raises OnNearMeClick; offline disables nearMeStack until an online RefreshPage
        /// message turns it back on.
        /// </summary>
        void OnNearMeTap(object sender, EventArgs e)
        {
            hasOnline = App.CheckIfInternet();
            if (hasOnline)
            {
                nearMeStack.IsEnabled = true;
                RaiseOnNearMe((Element)sender);
            }
            else {
                nearMeStack.IsEnabled = false;
            }
        }

        /// <summary>
        /// Online raises OnPrevCheckinClick; offline disables prevCheckStack until an online
        /// RefreshPage message re-enables it.
        /// </summary>
        void OnPrevCheckInTap(object sender, EventArgs e)
        {
            hasOnline = App.CheckIfInternet();
            if (hasOnline)
            {
                prevCheckStack.IsEnabled = true;
                RaiseOnPrevCheckin((Element)sender);
            }
            else {
                prevCheckStack.IsEnabled = false;
            }
        }
        /// <summary>
        /// Online raises OnSavedQueriesClick; offline disables savedQueStack until an online
        /// RefreshPage message re-enables it.
        /// </summary>
        void OnSavedQueriesTap(object sender, EventArgs e)
        {
            hasOnline = App.CheckIfInternet();
            if (hasOnline)
            {
                savedQueStack.IsEnabled = true;
                RaiseOnSavedQueries((Element)sender);
            }
            else {
                savedQueStack.IsEnabled = false;
            }
        }
    }
}
