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
using BelteNex.Services.Data.CentralDataManager.ModelClasses;
using BelteNex.Services.ViewModels;
using Color = Xamarin.Forms.Color;
using BelteNex.Services.Data.CentralDataManager;
using System.Collections.ObjectModel;
using BelteNex.Popup;
using Rg.Plugins.Popup.Services;
using BelteNex.Services.HttpClientRequest;
using Plugin.Media.Abstractions;
using Plugin.Media;
using Plugin.Permissions.Abstractions;
using Plugin.Permissions;
using Rg.Plugins.Popup.Pages;
using System.Threading.Tasks;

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
        /// Read at construction and refreshed on each RefreshPage message. Handlers skip populating
        /// the list while it is false.
        /// </summary>
        bool isOnline;
        EditNotificationViewModel editNotificationViewModel;
        string base64PictureString = string.Empty;
        ObservableCollection<DetailsCategory> storeNotificationFields;
        /// <summary>
        /// The list bound to listView, grouped by CategoryName.
        /// </summary>
        ObservableCollection<DetailsCategory> copyofstoreNotificationFields;
		ObservableCollection<DetailsCategory> NotificationFields;
        NotificationHistoryByUserModel notificationHistoryByUserModel;
        ObservableCollection<DetailsCategory> tempstoreNotificationlist;
        bool checkedStatus;
        bool deleteImageFlag;
        bool hasChanged;
        ObservableCollection<BelteNex.Services.Models.NotificationImage> imageNotification;
        /// <summary>
        /// Image copy used by the cancel action.
        /// </summary>
        ObservableCollection<BelteNex.Services.Models.NotificationImage> CloneimageNotification;
        List<BelteNex.Services.Models.NotificationImage> myList = new List<BelteNex.Services.Models.NotificationImage>();
        BelteNex.Services.ViewModels.NotificationDetailsVM model;
        private string NotifierID;
        private ObservableCollection<DetailsCategory> tempListItems;


        #endregion
        #region Constructor

        /// <summary>
        /// constructor definition for AddNotificationPage
        /// </summary>
        public EditNotificationLatestPage(NotificationHistoryByUserModel notificationHistoryByUserModel,StoreDetailsViewModel storeDetailsViewModel, bool isNew = false, bool isEdit = false)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            isOnline = App.CheckIfInternet();
            editNotificationViewModel = new EditNotificationViewModel(null);
            editNotificationViewModel.TDLlinx = notificationHistoryByUserModel.TDLinx;
            TopBarInfo.TitleText = notificationHistoryByUserModel.ShopName;
            editNotificationViewModel.Fields = string.Empty;
            model = new NotificationDetailsVM();
            model.CloneNotificationstoreCategoriesList = new ObservableCollection<BelteNex.Services.Models.DetailsCategory>();
            editNotificationViewModel.NotifId = string.Empty;
            NotifierID = notificationHistoryByUserModel.Id;
            storeNotificationFields = new ObservableCollection<DetailsCategory>();
            NotificationFields = new ObservableCollection<DetailsCategory>();
            copyofstoreNotificationFields = new ObservableCollection<DetailsCategory>();
            tempstoreNotificationlist = new ObservableCollection<DetailsCategory>();
            imageNotification = new ObservableCollection<BelteNex.Services.Models.NotificationImage>();
            tempListItems = new ObservableCollection<DetailsCategory>();
            CloneimageNotification = new ObservableCollection<BelteNex.Services.Models.NotificationImage>();
            this.notificationHistoryByUserModel = notificationHistoryByUserModel;
            // An all-zero TDLinx skips the store-details request: notification values are fetched
            // straight away and handled by MissingStore_PropertyChanged. Any other TDLinx loads
            // the store's categories first, and DetailsVMModel_PropertyChanged fetches the
            // notification values only after they arrive.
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
            this.BindEvents();
            // Must exist before PopulateFieldsList or PrepareTempList add to it.
            editNotificationViewModel.OriginaFieldValue = new ObservableCollection<Services.Models.DetailsCategory>();
            SetToolBarColor();
            // Re-reads connectivity whenever the app broadcasts RefreshPage, so the toolbar color
            // follows the network state.
            MessagingCenter.Subscribe<App>(this, "RefreshPage", (sender) =>
            {
                this.isOnline = App.CheckIfInternet();
                this.SetToolBarColor();
            });

            MessagingCenter.Subscribe<NotificationImagePagePopUp>(this, "RefreshMainPage", async (sender) =>
            {
                rotatorCV.IsVisible = false;
            });
            MessagingCenter.Subscribe<BelteNex.Controls.DetailsContentVIew>(this, "MakingCommentBoxStackInvisble", (sender) =>
            {
                // The comment/geocode stack and the image rotator are hidden and shown again only
                // on iOS. Other platforms ignore these messages.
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
                    // The rotator comes back only when there are images, and its source is rebound
                    // to the current collection.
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
            MessagingCenter.Subscribe<NotificationImagePagePopUp>(this, "ImageEnableTrue", (sender) =>
            {
                rotator.IsEnabled = true;
            });
            if (editNotificationViewModel.TDLlinx == "00000000")
            {
                // The current/previous page icons are hidden for an all-zero TDLinx.
                NotificationBottombar.CurrentAndprePageIconVisibility = false;
            }
            listView.ItemTapped += ListView_ItemTapped;
            CommentBox.Unfocus();
        }

        private void SetToolBarColor()
        {

            if (isOnline)
            {
                // Green toolbar when online, red when offline.
                this.stackToolbarColor.BackgroundColor = Color.FromHex("#00F000");
            }
            else
            {
                this.stackToolbarColor.BackgroundColor = Color.Red;
            }
        }
        private async void DetailsVMModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            if (e.PropertyName.Equals("Status")
                            && model.Status)
            {
                List<BelteNex.Services.ModelClasses.Category> categoriesList = null;

                // With no configured categories the page stops here and never requests the
                // notification values.
                categoriesList = CentralDataManager.Instance.SettingsData.GetSettings().Categories;
                if (categoriesList == null)
                    return;

                // Inner join: store categories whose Id matches no configured category are
                // dropped. The final OrderBy is numeric, so Ids "2" and "10" come out 2 then 10,
                // where the string orderby gives 10 then 2. A non-numeric Id throws
                // FormatException.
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
                    // Snapshot of the store values taken before CloneFields merges notification
                    // values into it. ImageVisbility is not copied, so it keeps its default.
                    model.CloneNotificationstoreCategoriesList.Add(new BelteNex.Services.Models.DetailsCategory()
                    {
                        Id = item.Id,
                        CategoryName = UppercaseWords(item.CategoryName),
                        FieldName = item.FieldName,
                        Value = item.Value,
                        CritID = item.CritID,
                    });
                }

                // Requested only now because PrepareTempList and CloneFields match against
                // model.NotificationstoreCategories, which is filled just above.
                editNotificationViewModel.GetNotificationFieldValuesCommand(NotifierID);
                editNotificationViewModel.PropertyChanged += this.EditNotificationViewModel_PropertyChanged;
            }
            else if (e.PropertyName.Equals("Status")
                          && !model.Status)
            {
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
                // Clearing the selection keeps a tapped row from staying highlighted. Taps on
                // listView also clear ClonelistView.
                listView.SelectedItem = null;
                ClonelistView.SelectedItem = null;
            }

        }
        /// <summary>
        /// Any edit to the comment hides the reviewer comment, the geocode check and the modifier
        /// comment.
        /// </summary>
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
            MessagingCenter.Subscribe<NotificationAddFields>(this, "Refresh", async (sender) =>
            {
                try
                {
                    this.listView.ItemsSource = null;
                    if (this.editNotificationViewModel == null)
                    {
                        return;
                    }

                    // Each Refresh message appends its batch. storeNotificationFields is never
                    // cleared here. tempstoreNotificationlist is cleared at the end, so each
                    // message copies only its own batch into copyofstoreNotificationFields.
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
                    foreach (var itemss in tempstoreNotificationlist)
                    {
                        copyofstoreNotificationFields.Add(itemss);
                    }

                    // GroupBy keeps categories in the order they first appear in the list.
                    listView.ItemsSource = copyofstoreNotificationFields.GroupBy(xe => xe.CategoryName);
                    // Fixed 80 units per field row, ignoring group headers: 12 fields give a
                    // height of 960.
                    listView.HeightRequest = 80 * copyofstoreNotificationFields.Count;
                    tempstoreNotificationlist.Clear();
                }
                catch (Exception ex)
                {
                    await NavigationManager.Instance.StopLoader();
                    Console.WriteLine(ex.Message);
                }

            });
            MessagingCenter.Subscribe<App>(this, "RefreshPage", async (sender) =>
            {
                this.isOnline = App.CheckIfInternet();
                this.SetToolBarColor();
            });
        }

        private async void EditNotificationViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName.Equals("Status"))
                {
                    // A failed load shows the retry message and pops the page. When offline,
                    // nothing is populated.
                    if (!editNotificationViewModel.Status)
                    {
                        await ShowMessage(AppResources.trylater_err_msg_);
                        return;
                    }
                    if (!isOnline)
                        return;
                    // Fields with this critId are left out of every list built below.
                    var NotificationFieldNotAPI = editNotificationViewModel.NotificationFields.Where(F => F.critId != "1|1409|1");
                    // Order matters: PopulateFieldsList fills tempListItems, PrepareTempList
                    // consumes the entries that match store fields, and FinalizeStoreFieldsCopy
                    // appends the rest. Swapping the last two would list matched fields twice.
                    this.PopulateFieldsList(NotificationFieldNotAPI);

                    this.PrepareTempList();
                    this.FinalizeStoreFieldsCopy();
                    listView.ItemsSource = copyofstoreNotificationFields.GroupBy(xe => xe.CategoryName);

                    #region Selected Fields Check
                    CloneFields();
                    SetUIProperties();
                    rotator.ItemsSource = imageNotification;
                    #endregion
                    listView.HeightRequest = 80 * copyofstoreNotificationFields.Count;
                    await NavigationManager.Instance.StopLoader();
                }
            }
            catch (Exception ex)
            {
                await NavigationManager.Instance.StopLoader();
                Console.WriteLine(ex.Message);
            }

        }

        /// <summary>
        /// Builds the clone list as store values, minus fields the notification holds with a blank
        /// apinote_Value, plus notification fields with a non-blank apinote_Value. Each lookup
        /// removes only the first item with that CritID. A null CritID in the searched list throws.
        /// </summary>
        private void CloneFields()
        {
            #region SubtractRemovingFields
            // Notification fields that match a store field and carry a non-blank apinote_Value are
            // dropped from NotificationFields before the merge below.
            foreach (var AddedFields in model.NotificationstoreCategories)
            {
                BelteNex.Services.Models.DetailsCategory detailsCategory1 = NotificationFields.FirstOrDefault(O => O.CritID.Equals(AddedFields.CritID));
                if ((detailsCategory1 != null) && (!string.IsNullOrWhiteSpace(detailsCategory1.apinote_Value)))
                {
                    NotificationFields.Remove(detailsCategory1);
                }
            }

            #endregion
            #region Addings
            foreach (var access in NotificationFields)
            {
                BelteNex.Services.Models.DetailsCategory detailsCategory = model.CloneNotificationstoreCategoriesList.FirstOrDefault(O => O.CritID.Equals(access.CritID));

                if ((detailsCategory != null) && (string.IsNullOrWhiteSpace(access.apinote_Value)))
                {
                    model.CloneNotificationstoreCategoriesList.Remove(detailsCategory);
                }

                if (!string.IsNullOrWhiteSpace(access.apinote_Value))
                {
                    model.CloneNotificationstoreCategoriesList.Add(new BelteNex.Services.Models.DetailsCategory()
                    {
                        Id = access.Id,
                        CategoryName = UppercaseWords(access.CategoryName),
                        FieldName = access.FieldName,
                        Value = access.Value,
                        EntryEnabling = false,
                        ImageVisbility = false,
                        CritID = access.CritID,
                        entryTextChangeFlag = false

                    });
                }


            }

            #endregion
        }

        private void SetUIProperties()
        {
            // Every pass overwrites the same controls, so the last item in NotificationField wins.
            // The checks read SelectedFields, but the displayed values come from
            // notificationHistoryByUserModel.
            foreach (var SelectedFields in editNotificationViewModel.NotificationField)
            {

                #region Image Section
                // Replaces the collection rather than filling it, so rotator.ItemsSource has to be
                // set again after this method returns.
                imageNotification = SelectedFields.ImageCollection;
                rotatorCV.IsVisible = imageNotification.Count > 0;
                MyIndicator.IsVisible = true;
                #endregion

                #region GeoCode
                checkedStatus = checkboxCheckGeoCodes.IsChecked = ((SelectedFields.CheckGeoCode != null) && (SelectedFields.CheckGeoCode != ""));
                if (!string.IsNullOrEmpty(SelectedFields.CheckGeoCode))
                {
                    // Boolean.Parse accepts only "True" or "False" in any case, so any other value
                    // throws. The caller's catch then skips the rest of the setup, including the
                    // rotator source and the list height.
                    checkboxCheckGeoCodes.IsChecked = Boolean.Parse(notificationHistoryByUserModel.CheckGeoCode);
                    checkedStatus = checkboxCheckGeoCodes.IsChecked;
                }
                #endregion

                #region Comment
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
            // Copy of the images for the cancel action. It is appended to, not cleared, on each
            // call.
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
        /// Leftovers are notification fields with no matching store field. They are shown read-only
        /// but flagged as changed (entryTextChangeFlag true). Blank values are skipped.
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
        /// For each store field, a matching notification value that isn't blank becomes an editable
        /// entry and is removed from tempListItems, so FinalizeStoreFieldsCopy won't add it again.
        /// A match with a blank value adds nothing and stays in tempListItems, where
        /// FinalizeStoreFieldsCopy drops it, so that field disappears from the list. Unmatched
        /// fields are read-only with the store value.
        /// </summary>
        private void PrepareTempList()
        {
            foreach (var defaultItem in model.NotificationstoreCategories)
            {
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
            // The page is popped before the message appears, so any load failure also leaves the
            // page.
            if (pop)
            {
                await NavigationManager.Instance.PopAsync();
            }
            
            // On iOS a popup shows for one second, then PopAllAsync removes every open popup, not
            // only this one. The toast below is shown on all platforms, iOS included.
            if (Xamarin.Forms.Device.RuntimePlatform == Device.iOS)
            {
                await PopupNavigation.PushAsync(new iOSAlertPopup(message), true);
                await Task.Delay(1000);
                await PopupNavigation.PopAllAsync(true);
            }
            DependencyService.Get<IToastMessage>().ShowLongAlert(message);
            // The loader is stopped last, after the message has been shown.
            await NavigationManager.Instance.StopLoader();
        }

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

                // Records the notification's apinote value as the field's original value,
                // alongside the store values PrepareTempList adds.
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

        private async void MissingStore_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Only "Status" changes are handled. The catch here logs and does not stop the
                // loader.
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
        #endregion
    }
}
