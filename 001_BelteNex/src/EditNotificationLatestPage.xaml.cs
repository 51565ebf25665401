/*
 * Page for editing a notification's field values. It loads the values, shows them as grouped rows
 * with photos, a comment box, a geocode check and reviewer details, and on save posts only the
 * rows that changed. When the TDLinx is "00000000", only the notification's values are loaded and
 * each one becomes an editable row. Otherwise the store's details load first, the notification's
 * values are merged over them, and a copy of the store's values backs the previous-page view. View
 * models report back through PropertyChanged, and other pages report through MessagingCenter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BelteNex.Controls;
using BelteNex.Services.Data;
using BelteNex.Services.Models.CustomerNotificationCriteria;
using BelteNex.Services.Models;
using BelteNex.Services.ModelClasses;
using BelteNex.Services.ViewModels;
using Color = Xamarin.Forms.Color;
using System.Collections.ObjectModel;
using BelteNex.Popup;
using Rg.Plugins.Popup.Services;
using Plugin.Permissions.Abstractions;
using Plugin.Permissions;
using Rg.Plugins.Popup.Pages;
using System.Threading.Tasks;
using System.IO;
using BelteNex.Helpers;
using BelteNex.Services;

namespace BelteNex
{
    /// <summary>
    /// This class is responsible to show EditNotificationsLatestPage screen.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class EditNotificationLatestPage : ContentPage
    {
        #region Data Members
        /// <summary>
        /// True when App.CheckIfInternet found a connection. It is set in the constructor and again
        /// on each RefreshPage message, and it decides the strip color and whether loaded values
        /// are shown.
        /// </summary>
        bool isOnline;
        EditNotificationViewModel editNotificationViewModel;
        /// <summary>
        /// Base64 text of the unsaved camera photo. OnSave sends it only while an image with id
        /// "-1" is still in imageNotification; otherwise OnSave clears it first.
        /// </summary>
        string base64PictureString = string.Empty;
        ObservableCollection<DetailsCategory> storeNotificationFields;
        /// <summary>
        /// The rows the main list shows, grouped by CategoryName. OnSave posts from it, and
        /// OpenAddFields leaves its CritIDs out of the criteria it offers.
        /// </summary>
        ObservableCollection<DetailsCategory> copyofstoreNotificationFields;
		/// <summary>
		/// The notification's fields, holding both apinote_Value and Value. CloneFields reads this
		/// list and removes rows from it.
		/// </summary>
		ObservableCollection<DetailsCategory> NotificationFields;
        NotificationHistoryByUserModel notificationHistoryByUserModel;
        /// <summary>
        /// Staging list for the Refresh message from NotificationAddFields. It is emptied at the
        /// end of each message.
        /// </summary>
        ObservableCollection<DetailsCategory> tempstoreNotificationlist;
        /// <summary>
        /// The geocode check value that OnSave sends. SetUIProperties and CheckBoxTapped keep it
        /// equal to the checkbox.
        /// </summary>
        bool checkedStatus;
        bool deleteImageFlag;
        bool hasChanged;
        /// <summary>
        /// Images shown in the carousel. After SetUIProperties this field refers to the loaded
        /// collection itself, and Cameraclick adds the unsaved photo to it with id "-1".
        /// </summary>
        ObservableCollection<BelteNex.Services.Models.NotificationImage> imageNotification;
        /// <summary>
        /// Copies of the loaded images, made by SetUIProperties. EnlargeImage hands them to the
        /// image popup when deleteImageFlag is set.
        /// </summary>
        ObservableCollection<BelteNex.Services.Models.NotificationImage> CloneimageNotification;
        List<BelteNex.Services.Models.NotificationImage> myList = new List<BelteNex.Services.Models.NotificationImage>();
        /// <summary>
        /// Store details view model. Its category lists feed the merge in PrepareTempList and the
        /// previous-page clone.
        /// </summary>
        BelteNex.Services.ViewModels.NotificationDetailsVM model;
        private string NotifierID;
        /// <summary>
        /// The picklist popup opened most recently. The BindEvents handler applies only this
        /// popup's choice, and it writes that choice to pickRow.
        /// </summary>
        private NotificationPicklist picklist;
        private DetailsCategory pickRow;
        /// <summary>
        /// Staged notification values from PopulateFieldsList. PrepareTempList takes out the values
        /// it merges into store rows, and FinalizeStoreFieldsCopy shows the non-blank ones that are
        /// left.
        /// </summary>
        private ObservableCollection<DetailsCategory> tempListItems;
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


        #endregion
        #region Constructor

        /// <summary>
        /// Builds the controls in code and hides the reviewer and modifier rows. The data
        /// constructor runs this one first and then starts the loads.
        /// </summary>
        public EditNotificationLatestPage()
        {
            InitializeComponent();

            #region Offline Mode
            // Each swipe of the carousel fades the image container in again through
            // Rotator_IndexChanged.
            rotator.PositionChanged += Rotator_IndexChanged;

            // The reviewer and modifier grids start hidden. The comment box's Completed and
            // Unfocused handlers make the grids visible again.
            ReviewerCommentID.IsVisible = false;
            ReviewerCommentGridID.IsVisible = false;

            lbl_modifiedBy.IsVisible = false;
            ModifierCommentGridID.IsVisible = false;
            #endregion Offline Mode
        }

        /// <summary>
        /// constructor definition for AddNotificationPage
        /// </summary>
        public EditNotificationLatestPage(NotificationHistoryByUserModel notificationHistoryByUserModel,StoreDetailsViewModel storeDetailsViewModel, bool isNew = false, bool isEdit = false) : this()
        {
            // The page draws its own TopMenuBar, so the platform navigation bar is hidden.
            NavigationPage.SetHasNavigationBar(this, false);
            isOnline = App.CheckIfInternet();
            editNotificationViewModel = new EditNotificationViewModel(null);
            editNotificationViewModel.TDLlinx = notificationHistoryByUserModel.TDLinx;
            TopBarInfo.TitleText = notificationHistoryByUserModel.ShopName;
            editNotificationViewModel.Fields = string.Empty;
            model = new NotificationDetailsVM();
            model.CloneNotificationstoreCategoriesList = new ObservableCollection<BelteNex.Services.Models.DetailsCategory>();
            editNotificationViewModel.NotifId = notificationHistoryByUserModel.Id;
            NotifierID = notificationHistoryByUserModel.Id;
            storeNotificationFields = new ObservableCollection<DetailsCategory>();
            NotificationFields = new ObservableCollection<DetailsCategory>();
            copyofstoreNotificationFields = new ObservableCollection<DetailsCategory>();
            tempstoreNotificationlist = new ObservableCollection<DetailsCategory>();
            imageNotification = new ObservableCollection<BelteNex.Services.Models.NotificationImage>();
            tempListItems = new ObservableCollection<DetailsCategory>();
            CloneimageNotification = new ObservableCollection<BelteNex.Services.Models.NotificationImage>();
            this.notificationHistoryByUserModel = notificationHistoryByUserModel;
            // With the TDLinx "00000000", only the notification's values are requested, and
            // MissingStore_PropertyChanged builds the rows. Otherwise the store's details are
            // requested first. DetailsVMModel_PropertyChanged then requests the notification's
            // values, because the merge needs the store categories already in model.
            if (editNotificationViewModel.TDLlinx == "00000000")
            {
                editNotificationViewModel.GetNotificationFieldValuesCommand(notificationHistoryByUserModel.Id);
                editNotificationViewModel.PropertyChanged += this.MissingStore_PropertyChanged;
            }
            else
            {
                model.GetNotificationDetailsByTDLinxCommand(notificationHistoryByUserModel.TDLinx);
                model.PropertyChanged += this.DetailsVMModel_PropertyChanged;
            }
            // The picklist and NotificationAddFields handlers are registered here, before the user
            // can open either page from this one.
            this.BindEvents();
            // The fields tell which rows take their value from a value list.
            editNotificationViewModel.GetEditNotificationFieldsCommand(editNotificationViewModel.TDLlinx == "00000000");
            // OriginaFieldValue holds the baseline values that OnSave compares each row against.
            // PopulateFieldsList and PrepareTempList fill it.
            editNotificationViewModel.OriginaFieldValue = new ObservableCollection<Services.Models.DetailsCategory>();
            SetToolBarColor();
            // A connection change reported by the App recolors the status strip.
            MessagingCenter.Subscribe<App>(this, "RefreshPage", (sender) =>
            {
                this.isOnline = App.CheckIfInternet();
                this.SetToolBarColor();
            });

            // The image popup sends this message, and the image container is hidden.
            MessagingCenter.Subscribe<NotificationImagePagePopUp>(this, "RefreshMainPage", async (sender) =>
            {
                rotatorCV.IsVisible = false;
            });
            // On iOS a DetailsContentVIew row can hide the comments frame, the images and the
            // indicator. The next message shows them again.
            MessagingCenter.Subscribe<BelteNex.Controls.DetailsContentVIew>(this, "MakingCommentBoxStackInvisble", (sender) =>
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    stackGeocodeandCommentsID.IsVisible = false;
                    rotatorCV.IsVisible = false;
                    MyIndicator.IsVisible = false;
                }
            });

            MessagingCenter.Subscribe<BelteNex.Controls.DetailsContentVIew>(this, "MakingCommentBoxStackVisbleAgain", (sender) =>
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    stackGeocodeandCommentsID.IsVisible = true;
                    // The images come back only if there are any. ItemsSource is set again so the
                    // carousel shows the current collection, including a new photo.
                    if (imageNotification.Count > 0)
                    {
                        rotatorCV.IsVisible = true;
                        MyIndicator.IsVisible = true;
                        rotator.ItemsSource = imageNotification;
                    }
                    else
                    {
                        rotatorCV.IsVisible = false;
                        MyIndicator.IsVisible = false;
                    }
                }
            });
            // EnlargeImage disables the carousel before opening the popup, and this message from
            // the popup enables it again.
            MessagingCenter.Subscribe<NotificationImagePagePopUp>(this, "ImageEnableTrue", (sender) =>
            {
                rotator.IsEnabled = true;
            });
            // The "00000000" path never fills the clone list that the previous-page view shows, so
            // the bottom bar hides the previous and current page icons.
            if (editNotificationViewModel.TDLlinx == "00000000")
            {
                NotificationBottombar.CurrentAndprePageIconVisibility = false;
            }
            // A tap on a row only clears the selection; editing starts from the row's pencil
            // instead.
            listView.ItemTapped += ListView_ItemTapped;
            CommentBox.Unfocus();
        }

        /// <summary>
        /// Colors the 5-high strip above the top bar: green while online, red while offline.
        /// </summary>
        private void SetToolBarColor()
        {

            if (isOnline)
            {
                this.stackToolbarColor.BackgroundColor = Color.FromHex("#00F000");
            }
            else
            {
                this.stackToolbarColor.BackgroundColor = Color.Red;
            }
        }
        /// <summary>
        /// Handles the store details load. On success, the store categories are joined with the
        /// categories from settings, title-cased and sorted. A copy is kept for the previous-page
        /// view, and then the notification's values are requested. On failure, the retry message is
        /// shown and the page is popped.
        /// </summary>
        private async void DetailsVMModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            if (e.PropertyName.Equals("Status")
                            && model.Status)
            {
                // Without settings categories nothing is merged, and the notification's values are
                // never requested, so the list stays empty.
                List<BelteNex.Services.ModelClasses.Category> categoriesList = CentralDataManager.Instance.SettingsData.GetSettings().Categories;
                if (categoriesList == null)
                    return;

                // Only store rows whose Id matches a settings category survive the join, and the
                // category name comes from settings. The final OrderBy parses Id as an int, so the
                // order is numeric: Ids "10" and "9" come out as "9", "10". An Id that is not a
                // number throws here.
                model.NotificationstoreCategories = new ObservableCollection<BelteNex.Services.Models.DetailsCategory>(
                    (from M in categoriesList
                     join C in model.NotificationstoreCategories on M.Id equals C.Id
                     orderby M.Id
                     select new BelteNex.Services.Models.DetailsCategory()
                     {
                         Id = M.Id,
                         CategoryName = UppercaseWords(M.Name),
                         FieldName = C.FieldName,
                         Value = C.Value,
                         CritID = C.CritID,
                         ImageVisbility = C.ImageVisbility
                     }).OrderBy(x => int.Parse(x.Id)).ToList());
                // For Clone
                foreach (var item in model.NotificationstoreCategories)
                {
                    // Each clone row is a new object, so edits to the displayed rows do not reach
                    // the previous-page view. ImageVisbility is left at its default.
                    model.CloneNotificationstoreCategoriesList.Add(new BelteNex.Services.Models.DetailsCategory()
                    {
                        Id = item.Id,
                        CategoryName = UppercaseWords(item.CategoryName),
                        FieldName = item.FieldName,
                        Value = item.Value,
                        CritID = item.CritID,
                    });
                }

                // The notification's values are requested only now. PrepareTempList and
                // CloneFields read the merged store categories, which must already be in model.
                editNotificationViewModel.GetNotificationFieldValuesCommand(NotifierID);
                editNotificationViewModel.PropertyChanged += this.EditNotificationViewModel_PropertyChanged;
            }
            else if (e.PropertyName.Equals("Status")
                          && !model.Status)
            {
                // ShowMessage pops this page by default, so a failed store load leaves the page.
                await ShowMessage(AppResources.trylater_err_msg_);
            }
        }

        /// <summary>
        /// This method will execute when item get clicked, 
        /// </summary>
        /// <param name="sender"> sender that sent this request to </param>
       
        /// <param name="e">event arguments</param>
        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            {
                // Clearing the selection in both lists keeps no row highlighted after a tap.
                listView.SelectedItem = null;
                ClonelistView.SelectedItem = null;
            }

        }
        private void CommentBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            CommentBox.Focus();
            ReviewerCommentGridID.IsVisible = false;
            CheckGeoCodeStackID.IsVisible = false;
            ModifierCommentGridID.IsVisible = false;
        }
        /// <summary>
        /// This method is responsible to bind events with actions.
        /// </summary>
        private void BindEvents()
        {
            // Only the picklist this page opened is answered; the choice becomes the row's value.
            MessagingCenter.Subscribe<NotificationPicklist>(this, "EditNotification", (sender) =>
            {
                // A message from an older picklist is ignored, and so is one whose
                // SearchPickerList is null; the row keeps its value.
                if (sender != picklist || sender.SearchPickerList == null)
                {
                    return;
                }
                // The flag makes OnSave post this row even when the chosen value equals the
                // original. Raising Value updates the cell.
                pickRow.Value = sender.SearchPickerList.picklistValue;
                pickRow.entryTextChangeFlag = true;
                pickRow.RaisedOnPropertyChanged("Value");
            });
            // NotificationAddFields reports the criteria chosen there. The list's ItemsSource is
            // cleared first and set again below to the new grouping.
            MessagingCenter.Subscribe<NotificationAddFields>(this, "Refresh", async (sender) =>
            {
                try
                {
                    this.listView.ItemsSource = null;
                    if (this.editNotificationViewModel == null)
                    {
                        return;
                    }

                    // Every selected criterion is appended each time the message arrives. None is
                    // editable until its pencil is tapped.
                    foreach (var item in editNotificationViewModel.SelectedEditNotificationCriterias)
                    {
                        storeNotificationFields.Add(new DetailsCategory()
                        {
                            Id = item.groupID,
                            CategoryName = UppercaseWords(item.groupTitle),
                            FieldName = item.CritName,
                            Value = item.Value,
                            EntryEnabling = false,
                            CritID = item.critId
                        });
                        tempstoreNotificationlist.Add(new DetailsCategory()
                        {
                            Id = item.groupID,
                            CategoryName = UppercaseWords(item.groupTitle),
                            FieldName = item.CritName,
                            Value = item.Value,
                            EntryEnabling = false,
                            CritID = item.critId
                        });
                    }
                    // These rows are not flagged here. OnSave posts one only when its value
                    // differs from the baseline. An added criterion has no baseline, so a value
                    // such as "Yes" is compared with "" and posted, while an empty value is not.
                    foreach (var item in tempstoreNotificationlist)
                    {
                        copyofstoreNotificationFields.Add(item);
                    }

                    // Grouping by CategoryName gives each category a header, and the group's Key
                    // feeds the header templates.
                    listView.ItemsSource = copyofstoreNotificationFields.GroupBy(xe => xe.CategoryName);
                    // The list is sized at 80 per row, with headers not counted: 12 rows request a
                    // height of 960.
                    listView.HeightRequest = 80 * copyofstoreNotificationFields.Count;
                    tempstoreNotificationlist.Clear();
                }
                catch (Exception ex)
                {
                    // A failure stops any running loader and is only logged; the list may stay
                    // empty because ItemsSource was cleared.
                    await NavigationManager.Instance.StopLoader();
                    Console.WriteLine(ex.Message);
                }

            });
            // Repeats the constructor's RefreshPage subscription for the status strip.
            MessagingCenter.Subscribe<App>(this, "RefreshPage", async (sender) =>
            {
                this.isOnline = App.CheckIfInternet();
                this.SetToolBarColor();
            });
        }

        /// <summary>
        /// Handles the notification values load on the store path. It builds the rows in a fixed
        /// order. PopulateFieldsList stages the values, PrepareTempList merges them into the store
        /// rows and FinalizeStoreFieldsCopy appends the rest. CloneFields then updates the
        /// previous-page list, and SetUIProperties fills the comment, check and images.
        /// </summary>
        private async void EditNotificationViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName.Equals("Status"))
                {
                    // A failed load shows the retry message and pops the page. When offline,
                    // nothing is populated, but the loader is still stopped.
                    if (!editNotificationViewModel.Status)
                    {
                        await ShowMessage(AppResources.trylater_err_msg_);
                        return;
                    }
                    if (!isOnline)
                    {
                        await NavigationManager.Instance.StopLoader();
                        return;
                    }
                    // The field with critId "1|1409|1" is kept out of all the lists built below,
                    // so it is neither shown nor posted.
                    var NotificationFieldNotAPI = editNotificationViewModel.NotificationFields.Where(F => F.critId != "1|1409|1");
                    this.PopulateFieldsList(NotificationFieldNotAPI);

                    this.PrepareTempList();
                    this.FinalizeStoreFieldsCopy();
                    // The grouping is bound only after both merge steps, so rows from the store
                    // and rows from the notification share category headers.
                    listView.ItemsSource = copyofstoreNotificationFields.GroupBy(xe => xe.CategoryName);

                    #region Selected Fields Check
                    // CloneFields must run after PopulateFieldsList, because it reads
                    // NotificationFields.
                    CloneFields();
                    SetUIProperties();
                    rotator.ItemsSource = imageNotification;
                    #endregion
                    // Same sizing as elsewhere: 80 per row, headers not counted.
                    listView.HeightRequest = 80 * copyofstoreNotificationFields.Count;
                    await NavigationManager.Instance.StopLoader();
                }
            }
            catch (Exception ex)
            {
                // A failure stops the loader and is only logged. Rows already built stay in their
                // lists.
                await NavigationManager.Instance.StopLoader();
                Console.WriteLine(ex.Message);
            }

        }

        /// <summary>
        /// Brings the previous-page list in line with the notification. Example: the store has rows
        /// A and B, and the notification has A (apinote_Value "x"), B (blank) and C ("y"). The
        /// first pass drops A from NotificationFields. The second pass removes B from the clone and
        /// appends C with C's Value, so the clone holds A and C.
        /// </summary>
        private void CloneFields()
        {
            #region SubtractRemovingFields
            foreach (var storeField in model.NotificationstoreCategories)
            {
                // Matching is by CritID, and only the first notification row with that CritID is
                // removed.
                BelteNex.Services.Models.DetailsCategory notificationField = NotificationFields.FirstOrDefault(O => O.CritID.Equals(storeField.CritID));
                if ((notificationField != null) && (!string.IsNullOrWhiteSpace(notificationField.apinote_Value)))
                {
                    NotificationFields.Remove(notificationField);
                }
            }

            #endregion
            #region Addings
            foreach (var notificationField in NotificationFields)
            {
                BelteNex.Services.Models.DetailsCategory cloneField = model.CloneNotificationstoreCategoriesList.FirstOrDefault(O => O.CritID.Equals(notificationField.CritID));

                // A clone row whose notification counterpart has a blank apinote_Value is removed
                // from the previous-page list.
                if ((cloneField != null) && (string.IsNullOrWhiteSpace(notificationField.apinote_Value)))
                {
                    model.CloneNotificationstoreCategoriesList.Remove(cloneField);
                }

                // Rows still carrying a non-blank apinote_Value are appended to the clone. The
                // clone row takes the field's Value, not its apinote_Value.
                if (!string.IsNullOrWhiteSpace(notificationField.apinote_Value))
                {
                    model.CloneNotificationstoreCategoriesList.Add(new BelteNex.Services.Models.DetailsCategory()
                    {
                        Id = notificationField.Id,
                        CategoryName = UppercaseWords(notificationField.CategoryName),
                        FieldName = notificationField.FieldName,
                        Value = notificationField.Value,
                        EntryEnabling = false,
                        ImageVisbility = false,
                        CritID = notificationField.CritID,
                        entryTextChangeFlag = false

                    });
                }


            }

            #endregion
        }

        /// <summary>
        /// Fills the images, geocode check, comment, reviewer comment and modifier from the loaded
        /// values. It then keeps a copy of each image in CloneimageNotification.
        /// </summary>
        private void SetUIProperties()
        {
            // Every pass overwrites the same controls, so the last item in NotificationField wins.
            // The checks read SelectedFields, but the displayed texts come from
            // notificationHistoryByUserModel.
            foreach (var SelectedFields in editNotificationViewModel.NotificationField)
            {

                #region Image Section
                // imageNotification now refers to the loaded collection itself, so later camera
                // photos change that collection. A null collection throws at Count, and the
                // caller's catch handles it.
                imageNotification = SelectedFields.ImageCollection;
                rotatorCV.IsVisible = imageNotification.Count > 0;
                // The indicator is shown even when there are no images.
                MyIndicator.IsVisible = true;
                #endregion

                #region GeoCode
                // The check starts as true for any non-empty loaded CheckGeoCode. Example: a
                // loaded value "x" with a history value "false" ends unchecked. An empty loaded
                // value leaves the box unchecked whatever the history says.
                checkedStatus = checkboxCheckGeoCodes.IsChecked = ((SelectedFields.CheckGeoCode != null) && (SelectedFields.CheckGeoCode != ""));
                // Boolean.TryParse accepts only "True" or "False" in any case; any other value of
                // the history model leaves the check as the loaded value set it.
                if (!string.IsNullOrEmpty(SelectedFields.CheckGeoCode) && Boolean.TryParse(notificationHistoryByUserModel.CheckGeoCode, out bool checkGeoCode))
                {
                    checkboxCheckGeoCodes.IsChecked = checkGeoCode;
                    checkedStatus = checkboxCheckGeoCodes.IsChecked;
                }
                #endregion

                #region Comment
                // Each text is set only when the loaded value is non-empty. An empty loaded value
                // keeps the earlier text.
                if (!string.IsNullOrEmpty(SelectedFields.Comment))
                {
                    CommentBox.Text = notificationHistoryByUserModel.Comment;
                }
                #endregion

                #region ReviewerComment
                if (!string.IsNullOrEmpty(SelectedFields.ReviewComment))
                {
                    ReviewerCommentID.Text = notificationHistoryByUserModel.ReviewComment;
                }
                #endregion

                #region ModifiedBy
                if (!string.IsNullOrEmpty(SelectedFields.ChangedBy))
                {
                    lbl_modifiedBy.Text = notificationHistoryByUserModel.ChangedBy;
                }
                #endregion

            }
            #region For Cancel Function
            // The copies are new objects with the same id and base64String, so removing an image
            // from imageNotification leaves its copy here.
            foreach (var listImages in imageNotification)
            {
                CloneimageNotification.Add(new BelteNex.Services.Models.NotificationImage()
                {
                    base64String = listImages.base64String,
                    id = listImages.id
                });
            }
            #endregion
        }

        /// <summary>
        /// Appends the staged values that PrepareTempList did not merge into a store row. Only
        /// non-blank values are shown. They are read-only but flagged, so OnSave posts every one of
        /// them.
        /// </summary>
        private void FinalizeStoreFieldsCopy()
        {
            foreach (var itemsLeft in tempListItems)
            {
                if (!string.IsNullOrWhiteSpace(itemsLeft.Value))
                {
                    copyofstoreNotificationFields.Add(new DetailsCategory()
                    {
                        Id = itemsLeft.Id,
                        CategoryName = UppercaseWords(itemsLeft.CategoryName),
                        FieldName = itemsLeft.FieldName,
                        Value = itemsLeft.Value,
                        EntryEnabling = false,
                        ImageVisbility = true,
                        CritID = itemsLeft.CritID,
                        entryTextChangeFlag = true
                    });
                }
            }
        }
        /// <summary>
        /// Decides what the list shows for each store row. A non-blank notification value with the
        /// same CritID replaces the store value in an editable, flagged row, and leaves
        /// tempListItems. A blank one leaves that store row out entirely. With no notification
        /// value, a row with a CritID is shown read-only and joins OriginaFieldValue as its
        /// baseline. A row with an empty CritID is shown read-only without its image and is never
        /// posted.
        /// </summary>
        private void PrepareTempList()
        {
            foreach (var defaultItem in model.NotificationstoreCategories)
            {
                // When several staged rows share a CritID, the first one is used.
                var foundTemp = tempListItems.FirstOrDefault(O => O.CritID.Equals(defaultItem.CritID));

                if (foundTemp != null)
                {
                    if (!string.IsNullOrWhiteSpace(foundTemp.Value))
                    {
                        //Editable Entry
                        copyofstoreNotificationFields.Add(new DetailsCategory()
                        {
                            Id = foundTemp.Id,
                            CategoryName = UppercaseWords(foundTemp.CategoryName),
                            FieldName = foundTemp.FieldName,
                            Value = foundTemp.Value,
                            EntryEnabling = true,
                            ImageVisbility = true,
                            CritID = foundTemp.CritID,
                            entryTextChangeFlag = true
                        });
                        // Removing the merged row keeps FinalizeStoreFieldsCopy from showing the
                        // same value a second time.
                        tempListItems.Remove(foundTemp);
                    }
                }
                else if (defaultItem.CritID != "")
                {
                    copyofstoreNotificationFields.Add(new DetailsCategory()
                    {
                        Id = defaultItem.Id,
                        CategoryName = UppercaseWords(defaultItem.CategoryName),
                        FieldName = defaultItem.FieldName,
                        Value = defaultItem.Value,
                        EntryEnabling = false,
                        ImageVisbility = true,
                        CritID = defaultItem.CritID,
                        entryTextChangeFlag = false
                    });
                    editNotificationViewModel.OriginaFieldValue.Add(new DetailsCategory()
                    {
                        Id = defaultItem.Id,
                        CategoryName = UppercaseWords(defaultItem.CategoryName),
                        FieldName = defaultItem.FieldName,
                        Value = defaultItem.Value,
                        EntryEnabling = false,
                        ImageVisbility = true,
                        CritID = defaultItem.CritID,
                    });
                }
                else
                {
                    copyofstoreNotificationFields.Add(new DetailsCategory()
                    {
                        Id = defaultItem.Id,
                        CategoryName = UppercaseWords(defaultItem.CategoryName),
                        FieldName = defaultItem.FieldName,
                        Value = defaultItem.Value,
                        EntryEnabling = false,
                        ImageVisbility = false,
                        CritID = defaultItem.CritID,
                        entryTextChangeFlag = false
                    });


                }
            }
        }

        /// <summary>
        /// This method is responsible to show toast message for given string 
        /// </summary>
        /// <param name="message">Message text</param>
        /// <param name="pop">If set to <c>true</c> pop.</param>
        private static async Task ShowMessage(string message, bool pop = true)
        {
            // The page is popped before the message appears, so the message shows over the
            // previous page.
            if (pop)
            {
                await NavigationManager.Instance.PopAsync();
            }
            
            // On iOS an alert popup shows for one second, and then every open popup is closed. The
            // toast follows on every platform.
            if (Xamarin.Forms.Device.RuntimePlatform == Device.iOS)
            {
                await PopupNavigation.PushAsync(new iOSAlertPopup(message), true);
                await Task.Delay(1000);
                await PopupNavigation.PopAllAsync(true);
            }
            DependencyService.Get<IToastMessage>().ShowLongAlert(message);
            // The loader is stopped in every case, so failure paths that call ShowMessage need no
            // separate StopLoader.
            await NavigationManager.Instance.StopLoader();
        }

        /// <summary>
        /// Stages each notification field three ways. tempListItems and OriginaFieldValue take
        /// apinote_Value as Value, so a staged row starts equal to its baseline. NotificationFields
        /// keeps both apinote_Value and Value for CloneFields. All three lists are appended to, not
        /// cleared.
        /// </summary>
        private void PopulateFieldsList(IEnumerable<StoreFields> fieldsCriterias)
        {
            foreach (var item in fieldsCriterias)
            {
                tempListItems.Add(new DetailsCategory()
                {
                    Id = item.groupID,
                    CategoryName = UppercaseWords(item.groupTitle),
                    FieldName = item.CritName,
                    Value = item.Apinote_Value,
                    EntryEnabling = false,
                    ImageVisbility= false,
                    CritID = item.critId,
                });
                NotificationFields.Add(new DetailsCategory()
                {
                    Id = item.groupID,
                    CategoryName = UppercaseWords(item.groupTitle),
                    FieldName = item.CritName,
                    apinote_Value = item.Apinote_Value,
                    Value = item.Value,
                    EntryEnabling = false,
                    CritID = item.critId,
                });

                editNotificationViewModel.OriginaFieldValue.Add(new BelteNex.Services.Models.DetailsCategory()
                {
                    Id = item.groupID,
                    CategoryName = UppercaseWords(item.groupTitle),
                    FieldName = item.CritName,
                    Value = item.Apinote_Value,
                    EntryEnabling = false,
                    ImageVisbility = true,
                    CritID = item.critId,
                });
            }
        }

        /// <summary>
        /// Handles the load on the "00000000" path. On success while online, the rows are built and
        /// sized. On success offline, only the loader stops. On failure, the retry message pops the
        /// page. Exceptions are only logged.
        /// </summary>
        private async void MissingStore_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName.Equals("Status")
                    && editNotificationViewModel.Status)
                {
                    if (isOnline)
                    {
                        ExtractnotificationFieldsCollectionData();
                        listView.HeightRequest = 80 * copyofstoreNotificationFields.Count;
                        await NavigationManager.Instance.StopLoader();
                        return;
                    }
                    await NavigationManager.Instance.StopLoader();
                }
                else if (e.PropertyName.Equals("Status")
                             && !editNotificationViewModel.Status)
                {
                    await ShowMessage(AppResources.trylater_err_msg_);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// Opens the image popup when a carousel image is tapped. The carousel stays disabled until
        /// the popup sends ImageEnableTrue. With deleteImageFlag set, the copied images go without
        /// the history model. Otherwise the live collection and the history model go, with the last
        /// argument true.
        /// </summary>
        public void EnlargeImage(object sender, EventArgs e)
        {
            if (deleteImageFlag)
            {
                rotator.IsEnabled = false;
                PopupNavigation.PushAsync(new NotificationImagePagePopUp(CloneimageNotification, null, null, false));
            }
            else
            {
                rotator.IsEnabled = false;
                PopupNavigation.PushAsync(new NotificationImagePagePopUp(imageNotification, notificationHistoryByUserModel, null, true));
            }
        }
        private void InternetMessagingCenter()
        {
            MessagingCenter.Subscribe<App>(this, "RefreshPage", async (sender) =>
            {
                isOnline = App.CheckIfInternet();
                SetToolBarColor();
            });
        }
        /// <summary>
        /// Reads the whole file and returns its Base64 text. Any failure, such as a missing or
        /// unreadable file, gives an empty string, which Cameraclick treats as no photo.
        /// </summary>
        private string base64Conversion(string imageUrl)
        {
            string base64 = string.Empty;
            try
            {
                 base64 = Convert.ToBase64String(File.ReadAllBytes(imageUrl));
            }
             catch(Exception)
            {
                base64 = string.Empty;
            }
           
            return base64;
        }
        /// <summary>
        /// When editing ends, the reviewer, geocode and modifier rows hidden while typing are shown
        /// again.
        /// </summary>
        private void CommentBox_Completed(object sender, EventArgs e)
        {
            CommentBox.Unfocus();
            ReviewerCommentGridID.IsVisible = true;
            CheckGeoCodeStackID.IsVisible = true;
            ModifierCommentGridID.IsVisible = true;
        }
        private void CommentBox_Focused(object sender, FocusEventArgs e)
        {
            CommentBox.Focus();
            ReviewerCommentGridID.IsVisible = false;
            CheckGeoCodeStackID.IsVisible = false;
            ModifierCommentGridID.IsVisible = false;
            rotatorCV.HeightRequest = 10;
        }
        /// <summary>
        /// Shows the three rows again and restores the image container to its height of 150.
        /// </summary>
        private void CommentBox_Unfocused(object sender, FocusEventArgs e)
        {
            CommentBox.Unfocus();
            ReviewerCommentGridID.IsVisible = true;
            CheckGeoCodeStackID.IsVisible = true;
            ModifierCommentGridID.IsVisible = true;
            rotatorCV.HeightRequest = 150;
        }
        /// <summary>
        /// Removes this page's RefreshPage subscription, so App messages no longer recolor the
        /// strip. The picklist, Refresh and popup subscriptions stay registered.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<EditNotificationLatestPage>(this, "RefreshEditNotificationPage");
            MessagingCenter.Unsubscribe<App>(this, "RefreshPage");
        }

        /// <summary>
        /// Builds the whole page in code, from top to bottom: the status strip, the top bar with
        /// save and back, the image carousel with its indicator, the grouped field list and its
        /// hidden read-only clone, the frame with comment, geocode check, reviewer and modifier
        /// rows, and the bottom bar. The converters go into Resources so the templates can find
        /// them through FindResource. The geocode checkbox itself is disabled, and a tap on its
        /// wrapping stack toggles it through CheckBoxTapped.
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
            topBarLayout.Children.Add(TopBarInfo, Constraint.Constant(0), Constraint.Constant(0));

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
            checkBoxLayout.Children.Add(checkBoxStack, Constraint.Constant(0), Constraint.Constant(0));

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
            ReviewerCommentGridID.Children.Add(reviewerGrid, Constraint.Constant(0), Constraint.Constant(0));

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
            ModifierCommentGridID.Children.Add(modifierGrid, Constraint.Constant(0), Constraint.Constant(0));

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

        /// <summary>
        /// Resolves a localized text by key through TranslateExtension, passing no service
        /// provider.
        /// </summary>
        private static string Translate(string key)
        {
            return new TranslateExtension { Text = key }.ProvideValue(null) as string;
        }

        #region Offline Mode
        /// <summary>
        /// On each position change the container is made transparent and fades back to full opacity
        /// over 650 ms with a cubic ease-in.
        /// </summary>
        private void Rotator_IndexChanged(object sender, EventArgs e)
        {
            rotatorCV.Opacity = 0;
            rotatorCV.FadeTo(1, 650, Easing.CubicIn);
        }
        #endregion Offline Mode

        /// <summary>
        /// Carousel cell. The image binds base64String through Base64ToImageConverter, and a tap
        /// calls EnlargeImage.
        /// </summary>
        private object LoadRotatorItemTemplate()
        {
            var image = new Image
            {
                WidthRequest = 170d,
                HorizontalOptions = LayoutOptions.Center
            };
            // FindResource looks in the page's resources first. A missing key gives a null
            // converter.
            image.SetBinding(Image.SourceProperty, new Binding("base64String", converter: FindResource("Base64ToImageConverter") as IValueConverter));

            var tap = new TapGestureRecognizer();
            tap.Tapped += EnlargeImage;
            image.GestureRecognizers.Add(tap);

            var stack = new StackLayout();
            stack.Children.Add(image);
            return stack;
        }

        /// <summary>
        /// Each indicator dot is a label showing ".".
        /// </summary>
        private object LoadIndicatorTemplate()
        {
            return new Label
            {
                Text = ".",
                HeightRequest = 2d
            };
        }

        /// <summary>
        /// Group header for the clone list. Key is the CategoryName its group was made by, and
        /// Android adds a top margin of 5.
        /// </summary>
        private object LoadCloneGroupHeaderTemplate()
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
            label.SetBinding(Label.TextProperty, new Binding("Key"));

            var stack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Black
            };
            stack.Children.Add(label);

            return new ViewCell { View = stack };
        }

        /// <summary>
        /// Rows of the main list are DetailsContentVIew cells. A pencil tap goes to
        /// DetailsContentVIew_EditTapped.
        /// </summary>
        private object LoadFieldItemTemplate()
        {
            var details = new DetailsContentVIew
            {
                StyleId = "MyCustomDetails"
            };
            details.EditTapped += DetailsContentVIew_EditTapped;

            return new ViewCell { View = details };
        }

        /// <summary>
        /// Looks a key up in the page's resources, then in the application's, and returns null when
        /// neither has it.
        /// </summary>
        private object FindResource(string key)
        {
            object value;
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

        /// <summary>
        /// Group header for the main list, built the same way as the clone header.
        /// </summary>
        private static object LoadFieldGroupHeaderTemplate()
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
            keyLabel.SetBinding(Label.TextProperty, "Key");

            var layout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Black
            };
            layout.Children.Add(keyLabel);

            return new ViewCell { View = layout };
        }

        /// <summary>
        /// Rows of the previous-page list use the read-only cell defined below.
        /// </summary>
        private object LoadCloneItemTemplate()
        {
            return new FieldCellTemplate().LoadDataTemplate();
        }

        /// <summary>
        /// Builds a read-only cell with the field name, a colon and the value. The edit image is
        /// created hidden, so previous-page rows offer no editing.
        /// </summary>
        private sealed class FieldCellTemplate
        {
            internal object LoadDataTemplate()
            {
                var grid = new Grid
                {
                    Padding = new Thickness(5),
                    VerticalOptions = LayoutOptions.Center
                };
                // Columns, from left to right: name at 3 stars, 2 fixed, value at 4 stars, 30 for
                // the image, 10 at the end.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });

                var fieldNameLabel = new Label
                {
                    FontFamily = "AtrikBold",
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = Color.Black,
                    Margin = GetPlatformMargin()
                };
                fieldNameLabel.SetBinding(Label.TextProperty, "FieldName");
                Grid.SetRow(fieldNameLabel, 0);
                Grid.SetColumn(fieldNameLabel, 0);
                Grid.SetColumnSpan(fieldNameLabel, 2);
                grid.Children.Add(fieldNameLabel);

                var separatorLabel = new Label
                {
                    FontFamily = "AtrikBold",
                    Text = ":",
                    FontSize = 10,
                    VerticalOptions = LayoutOptions.Center,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = Color.Black,
                    Margin = new Thickness(5, 0, 5, 0)
                };
                Grid.SetRow(separatorLabel, 0);
                Grid.SetColumn(separatorLabel, 1);
                Grid.SetColumnSpan(separatorLabel, 2);
                grid.Children.Add(separatorLabel);

                var valueLabel = new Label
                {
                    FontFamily = "AtrikRegular",
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    TextColor = Color.Black,
                    Margin = GetPlatformMargin()
                };
                valueLabel.SetBinding(Label.TextProperty, "Value");
                Grid.SetRow(valueLabel, 0);
                Grid.SetColumn(valueLabel, 2);
                Grid.SetColumnSpan(valueLabel, 4);
                grid.Children.Add(valueLabel);

                var editImage = new Image
                {
                    Source = "ic_edit_field",
                    IsVisible = false,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 30,
                    HeightRequest = 30,
                    HorizontalOptions = LayoutOptions.End
                };
                Grid.SetRow(editImage, 0);
                Grid.SetColumn(editImage, 3);
                Grid.SetColumnSpan(editImage, 4);
                grid.Children.Add(editImage);

                return new ViewCell { View = grid };
            }

            /// <summary>
            /// Android rows get a top margin of 5, and other platforms get none.
            /// </summary>
            private static Thickness GetPlatformMargin()
            {
                return Device.RuntimePlatform == Device.Android
                    ? new Thickness(0, 5, 0, 0)
                    : new Thickness(0);
            }
        }

        #region Handlers
        /// <summary>
        /// PopAsync is not awaited, so the bar is enabled again as soon as the call returns.
        /// </summary>
        protected void OnBackButton(object sender, TopMenuBar.TopbarEventArgs e)
        {
            TopBarInfo.IsEnabled = false;
            NavigationManager.Instance.PopAsync();
            TopBarInfo.IsEnabled = true;
        }

        /// <summary>
        /// Posts the rows that are flagged or differ from their original value, the comment, the
        /// geocode check and the new photo if it is still in the list. The outcome arrives through
        /// PostApiStatus.
        /// </summary>
        protected async void OnSave(object sender, TopMenuBar.TopbarEventArgs e)
        {
            // The bar stays disabled until PostApiStatus_PropertyChanged receives the result.
            TopBarInfo.IsEnabled = false;
            var listofUpdateData = new List<Fields>();
            // Rows with an empty CritID are skipped. Example: a row with CritID "5" and baseline
            // "A" that is edited to "B" differs, so it is posted. Left at "A" and unflagged, it is
            // not posted. A missing baseline or a null value counts as "".
            foreach (var field in copyofstoreNotificationFields.Where(F => !string.IsNullOrEmpty(F.CritID)))
            {
                var original = editNotificationViewModel.OriginaFieldValue.FirstOrDefault(O => O.CritID == field.CritID);
                if (field.entryTextChangeFlag || (original?.Value ?? string.Empty) != (field.Value ?? string.Empty))
                {
                    listofUpdateData.Add(new Fields { critId = field.CritID, value = field.Value });
                }
            }
            // A new photo deleted in the image popup is not sent.
            if (!imageNotification.Any(I => I.id == "-1"))
            {
                base64PictureString = string.Empty;
            }
            await NavigationManager.Instance.ShowLoader();
            // Detaching before attaching keeps exactly one handler when save is tapped again after
            // a failure.
            editNotificationViewModel.PropertyChanged -= PostApiStatus_PropertyChanged;
            editNotificationViewModel.PropertyChanged += PostApiStatus_PropertyChanged;
            // The geocode comes from the history model, and the check is sent as "True" or
            // "False".
            editNotificationViewModel.UpdateNotificationCommand(CommentBox.Text, listofUpdateData, notificationHistoryByUserModel.GeoCode, checkedStatus.ToString(), base64PictureString);
        }

        /// <summary>
        /// After a successful save the histories are told to reload and the page is left.
        /// </summary>
        private async void PostApiStatus_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!e.PropertyName.Equals("PostApiStatus"))
            {
                return;
            }
            // The handler detaches itself first, so a later PostApiStatus change is not handled by
            // this save.
            editNotificationViewModel.PropertyChanged -= PostApiStatus_PropertyChanged;
            TopBarInfo.IsEnabled = true;
            if (editNotificationViewModel.PostApiStatus)
            {
                MessagingCenter.Send<EditNotificationLatestPage>(this, "RefreshEditNotificationPage");
                await ShowMessage(AppResources.success_save_msg);
            }
            else
            {
                // A failed save keeps the page open with the retry message, and the edits stay on
                // screen.
                await ShowMessage(AppResources.trylater_err_msg_, false);
            }
        }

        private void CheckBoxTapped(object sender, EventArgs e)
        {
            // checkedStatus follows the checkbox on every tap, and OnSave sends it.
            checkboxCheckGeoCodes.IsChecked = !checkboxCheckGeoCodes.IsChecked;
            checkedStatus = checkboxCheckGeoCodes.IsChecked;
        }

        /// <summary>
        /// The criteria are loaded when the page opens: NotificationAddFields removes the chosen
        /// ones from the list, and the fields the page shows are left out, so neither is offered again.
        /// </summary>
        private async void addfieldsclick(object sender, BottomMenuBar.MainEventArgs e)
        {
            // When FinalStatus is already true, the loaded criteria are used right away. Otherwise
            // they are requested again, and FinalStatus_PropertyChanged opens the page once the
            // result arrives.
            if (editNotificationViewModel.FinalStatus)
            {
                await OpenAddFields();
                return;
            }
            await NavigationManager.Instance.ShowLoader();
            // Detaching before attaching keeps exactly one handler across repeated taps.
            editNotificationViewModel.PropertyChanged -= FinalStatus_PropertyChanged;
            editNotificationViewModel.PropertyChanged += FinalStatus_PropertyChanged;
            editNotificationViewModel.GetEditNotificationFieldsCommand(editNotificationViewModel.TDLlinx == "00000000");
        }

        private async void FinalStatus_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!e.PropertyName.Equals("FinalStatus"))
            {
                return;
            }
            // The handler detaches itself, so one request opens at most one page.
            editNotificationViewModel.PropertyChanged -= FinalStatus_PropertyChanged;
            if (editNotificationViewModel.FinalStatus)
            {
                await NavigationManager.Instance.StopLoader();
                await OpenAddFields();
            }
            else
            {
                // On failure the retry message shows and this page stays open.
                await ShowMessage(AppResources.trylater_err_msg_, false);
            }
        }

        private async Task OpenAddFields()
        {
            // Example: rows with CritIDs "3" and "7" are shown, and the criteria are 3, 5 and 7,
            // so only 5 is offered. The filtered collection replaces the view model's list, which
            // NotificationAddFields receives.
            editNotificationViewModel.EditNotificationCriterias = new ObservableCollection<StoreFields>(
                editNotificationViewModel.EditNotificationCriterias.Where(F => !copyofstoreNotificationFields.Any(C => C.CritID == F.critId)));
            await Navigation.PushAsync(new NotificationAddFields(editNotificationViewModel));
        }

        /// <summary>
        /// The phone's photo joins the images with id "-1" (not saved yet) and goes with the next
        /// save as Picture. Only one new photo is kept: a second one replaces the first.
        /// </summary>
        private async void Cameraclick(object sender, BottomMenuBar.MainEventArgs e)
        {
            var photoPath = await DependencyService.Get<IPhotoPickerService>().PickPhotoAsync();
            // An empty path means no photo was picked, and nothing changes.
            if (string.IsNullOrEmpty(photoPath))
            {
                return;
            }
            base64PictureString = base64Conversion(photoPath);
            // A file that could not be read leaves the images unchanged.
            if (string.IsNullOrEmpty(base64PictureString))
            {
                return;
            }
            var earlierPhoto = imageNotification.FirstOrDefault(I => I.id == "-1");
            if (earlierPhoto != null)
            {
                imageNotification.Remove(earlierPhoto);
            }
            imageNotification.Add(new BelteNex.Services.Models.NotificationImage { id = "-1", base64String = base64PictureString });
            // ItemsSource is set again and the container is shown, so the photo appears even when
            // the carousel started hidden.
            rotator.ItemsSource = imageNotification;
            rotatorCV.IsVisible = true;
            MyIndicator.IsVisible = true;
        }

        /// <summary>
        /// Shows the store's values from before the notification. Camera and add fields are
        /// disabled until the current values are shown again.
        /// </summary>
        private void PrePageClick(object sender, BottomMenuBar.MainEventArgs e)
        {
            // The grouped clone list is rebuilt on each click and sized at 80 per row, with
            // headers not counted.
            ClonelistView.ItemsSource = model.CloneNotificationstoreCategoriesList.GroupBy(xe => xe.CategoryName);
            ClonelistView.HeightRequest = 80 * model.CloneNotificationstoreCategoriesList.Count;
            listView.IsVisible = false;
            ClonelistView.IsVisible = true;
            NotificationBottombar.prePageIconVisibility = true;
        }

        private void PreChangesclick(object sender, BottomMenuBar.MainEventArgs e)
        {
            // Shows the current rows again in place of the previous-page list.
            ClonelistView.IsVisible = false;
            listView.IsVisible = true;
            NotificationBottombar.preChangeIconVisibility = true;
        }

        /// <summary>
        /// The pencil makes its row editable, so DetailsContentVIew flags the row's edits.
        /// </summary>
        private async void DetailsContentVIew_EditTapped(object sender, DetailsContentVIew.DetailsContentEventArgs e)
        {
            e.NotificationDetails.EntryEnabling = true;
            // A field with a value list takes its value from NotificationPicklist.
            var field = editNotificationViewModel.StoreFields?.FirstOrDefault(F => F.critId == e.NotificationDetails.CritID && F.isDropDown);
            if (field != null)
            {
                // pickRow and picklist are kept so the BindEvents handler writes the choice into
                // this row and ignores other picklists.
                pickRow = e.NotificationDetails;
                picklist = new NotificationPicklist(field.critId, "EditNotification", field.isAjax);
                await PopupNavigation.PushAsync(picklist);
            }
        }

        /// <summary>
        /// A notification without a store: all its values are editable rows.
        /// </summary>
        private void ExtractnotificationFieldsCollectionData()
        {
            // PopulateFieldsList stages the values. With no store rows to merge, every staged row,
            // blank ones included, is shown editable and flagged, so OnSave posts them all.
            this.PopulateFieldsList(editNotificationViewModel.NotificationFields);
            foreach (var item in tempListItems)
            {
                copyofstoreNotificationFields.Add(new DetailsCategory()
                {
                    Id = item.Id,
                    CategoryName = item.CategoryName,
                    FieldName = item.FieldName,
                    Value = item.Value,
                    EntryEnabling = true,
                    ImageVisbility = true,
                    CritID = item.CritID,
                    entryTextChangeFlag = true
                });
            }
            listView.ItemsSource = copyofstoreNotificationFields.GroupBy(xe => xe.CategoryName);
            // SetUIProperties then fills the comment, check and images as it does on the store
            // path.
            SetUIProperties();
            rotator.ItemsSource = imageNotification;
        }

        /// <summary>
        /// Upper-cases the first letter and any letter that follows a space. A null value throws.
        /// </summary>
        private static string UppercaseWords(string value)
        {
            // Example: "store details" gives "Store Details". Letters that are already upper case
            // stay as they are, and an empty string comes back empty.
            char[] array = value.ToCharArray();
            if (array.Length >= 1)
            {
                if (char.IsLower(array[0]))
                    array[0] = char.ToUpper(array[0]);
            }
            // Only a space starts a word. In "a-b" the "b" stays lower case, and a letter after a
            // tab is not changed.
            for (int i = 1; i < array.Length; i++)
            {
                if (array[i - 1] == ' ')
                    if (char.IsLower(array[i]))
                        array[i] = char.ToUpper(array[i]);
            }
            return new string(array);
        }
        #endregion
        #endregion
    }
}
