/*
 * Shows a store's notification details grouped by category and sends the changes as a new
 * notification. The constructor loads the notification fields first. Their Status change starts
 * GetNotificationDetailsByTDLinxCommand on a NotificationDetailsVM, and that view model's own
 * Status change has DetailsModel_PropertyChanged draw the rows through AddFieldRow. Each editable
 * row records its starting value in originalValues and its edits in newValues, both keyed by
 * criterion id. OnSave sends only the pairs that differ, along with the comment and any photo from
 * OnCamera. Fields added through NotificationAddFields and picklist answers feed the same two
 * dictionaries, and the saving flag lets Model_PropertyChanged tell the save's answer from the
 * field load's.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Rg.Plugins.Popup.Services;
using BelteNex.Controls;
using BelteNex.Popup;
using BelteNex.Services.Data;
using BelteNex.Services.Models;
using BelteNex.Services.Models.CustomerNotificationCriteria;
using BelteNex.Services.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelteNex
{
    /// <summary>
    /// A new notification for a store: the store's notification details, where the fields with a
    /// criterion can be changed, further fields, a comment and a photo. Saved by
    /// UpdateCustomerNotification for the store's TDLinx.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationDetailsPage : ContentPage
    {
        /// <summary>
        /// The store whose details are loaded and under which the save is sent.
        /// </summary>
        private string _tdLinx;
        private NotificationDetailsVM detailsModel;
        /// <summary>
        /// Holds the notification fields, which AddFieldRow reads to choose between a picklist and
        /// an entry, and sends the save; its Status answers both calls.
        /// </summary>
        private CustomerNotificationViewModel model;
        /// <summary>
        /// Starting value per criterion id, written for each editable row before any edit can
        /// happen, so every key OnSave takes from newValues is found here.
        /// </summary>
        private Dictionary<string, string> originalValues = new Dictionary<string, string>();
        /// <summary>
        /// Latest value per criterion id, written on each keystroke or pick.
        /// </summary>
        private Dictionary<string, string> newValues = new Dictionary<string, string>();
        private EditNotificationViewModel addFieldsModel;
        private NotificationAddFields addFieldsPage;
        private NotificationPicklist picklist;
        /// <summary>
        /// Criterion id of the drop-down last tapped, read with pickLabel by the "MissingStore"
        /// handler.
        /// </summary>
        private string pickCritId;
        private Label pickLabel;
        /// <summary>
        /// True from OnSave until the next Status change, which is then taken as the save's answer
        /// rather than the field load's.
        /// </summary>
        private bool saving;

        public NotificationDetailsPage(string tdLinx)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            App.StartCheckifOnline(stackToolbarColor, this);
            MessagingCenter.Subscribe<App>(this, "RefreshPage", sender => stackToolbarColor.BackgroundColor = App.CheckIfInternet() ? Color.FromHex("#00F000") : Color.Red);
            stackToolbarColor.BackgroundColor = App.CheckIfInternet() ? Color.FromHex("#00F000") : Color.Red;
            TopBarInfo.TitleText = AppResources.add_notification;
            // A new notification has no previous values.
            NotificationBottombar.CurrentAndprePageIconVisibility = false;
            _tdLinx = tdLinx;

            // Only the picklist and the field list this page opened are answered.
            MessagingCenter.Subscribe<NotificationPicklist>(this, "MissingStore", (sender) =>
            {
                if (sender != picklist || sender.SearchPickerList == null)
                {
                    return;
                }
                // A pick counts as an edit and goes through the same comparison as typed text in
                // OnSave.
                newValues[pickCritId] = sender.SearchPickerList.picklistValue;
                pickLabel.Text = sender.SearchPickerList.picklistValue;
            });
            MessagingCenter.Subscribe<NotificationAddFields>(this, "Refresh", (sender) =>
            {
                if (sender != addFieldsPage)
                {
                    return;
                }
                foreach (var field in addFieldsModel.SelectedEditNotificationCriterias)
                {
                    // Added fields start from an empty value, so any non-empty entry counts as a
                    // change.
                    AddFieldRow(field.critName, field.critId, string.Empty);
                }
            });

            // The notification fields come first: they tell which criteria take a picklist.
            model = new CustomerNotificationViewModel(null);
            model.PropertyChanged += Model_PropertyChanged;
            // The answer comes as a Status change handled by Model_PropertyChanged.
            model.GetNotificationFieldCommand();
        }

        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!e.PropertyName.Equals("Status"))
            {
                return;
            }
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (saving)
                {
                    saving = false;
                    // The loader is stopped here only when saving or failing; after a successful
                    // field load it keeps running until the details arrive.
                    await NavigationManager.Instance.StopLoader();
                    if (model.Status)
                    {
                        DependencyService.Get<IToastMessage>().ShowLongAlert(AppResources.success_save_msg);
                        await LeavePage();
                    }
                    else
                    {
                        DependencyService.Get<IToastMessage>().ShowLongAlert(AppResources.trylater_err_msg_);
                        TopBarInfo.IsEnabled = true;
                    }
                    return;
                }
                // If the fields fail to load, the details are never requested and the page stays
                // empty.
                if (!model.Status)
                {
                    await NavigationManager.Instance.StopLoader();
                    DependencyService.Get<IToastMessage>().ShowLongAlert(AppResources.trylater_err_msg_);
                    return;
                }
                // Its Status change draws the rows in DetailsModel_PropertyChanged.
                detailsModel = new NotificationDetailsVM();
                detailsModel.PropertyChanged += DetailsModel_PropertyChanged;
                detailsModel.GetNotificationDetailsByTDLinxCommand(_tdLinx);
            });
        }

        private void DetailsModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!e.PropertyName.Equals("Status"))
            {
                return;
            }
            Device.BeginInvokeOnMainThread(async () =>
            {
                // StoreMenuItemPopUp started the loader.
                await NavigationManager.Instance.StopLoader();
                if (!detailsModel.Status)
                {
                    DependencyService.Get<IToastMessage>().ShowLongAlert(AppResources.trylater_err_msg_);
                    return;
                }
                // The legal name is preferred; the plain name is shown when it is empty.
                lblName.Text = string.IsNullOrEmpty(detailsModel.LegalName) ? detailsModel.Name : detailsModel.LegalName;
                // Earlier rows are removed, so a repeated answer redraws the list instead of
                // adding to it.
                stackFields.Children.Clear();
                // Category names come from the saved settings; with no settings or no matching id,
                // the header text is empty.
                var categories = CentralDataManager.Instance.SettingsData.GetSettings()?.Categories;
                // Rows are grouped by category id in the order each id first appears; categories
                // A, B, A give the headers A then B, with both A rows under A.
                foreach (var group in detailsModel.NotificationstoreCategories.GroupBy(C => C.Id))
                {
                    stackFields.Children.Add(new Label
                    {
                        Text = categories?.FirstOrDefault(C => C.Id == group.Key)?.Name ?? string.Empty,
                        FontFamily = "AtrikBold",
                        FontAttributes = FontAttributes.Bold,
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                        TextColor = Color.White,
                        BackgroundColor = Color.FromHex("#333333"),
                        Padding = new Thickness(5)
                    });
                    foreach (var row in group)
                    {
                        // Only rows with ImageVisbility set pass their criterion id and become
                        // editable; the others get a null id and show as plain text.
                        AddFieldRow(row.FieldName, row.ImageVisbility ? row.CritID : null, row.Value);
                    }
                }
            });
        }

        /// <summary>
        /// A field's name and value. A field with a criterion can be changed: through a picklist
        /// for drop-down fields, in an entry otherwise.
        /// </summary>
        private void AddFieldRow(string name, string critId, string value)
        {
            stackFields.Children.Add(new Label
            {
                Text = name,
                FontFamily = "AtrikBold",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = Color.Black
            });
            // Without a criterion id the value is read-only, and nothing is recorded for saving.
            if (string.IsNullOrEmpty(critId))
            {
                stackFields.Children.Add(new Label
                {
                    Text = value,
                    FontFamily = "AtrikRegular",
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    TextColor = Color.Black
                });
                return;
            }
            // A null value is stored as empty, so clearing an entry that started blank counts as
            // no change. A later row with the same id overwrites this starting value and writes to
            // the same newValues key.
            originalValues[critId] = value ?? string.Empty;
            // Without loaded fields or a match the lookup gives null, and the row falls back to a
            // text entry with the default keyboard.
            StoreFields field = model.StoreFields?.FirstOrDefault(F => F.critId == critId);
            if (field != null && field.isDropDown)
            {
                var valueLabel = new Label
                {
                    Text = string.IsNullOrEmpty(value) ? AppResources.please_select : value,
                    FontFamily = "AtrikRegular",
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    TextColor = Color.Black
                };
                var tap = new TapGestureRecognizer();
                // The tap records the criterion and label the answer belongs to; a later tap
                // replaces them, so only the newest popup is answered.
                tap.Tapped += async (s, e) =>
                {
                    pickCritId = critId;
                    pickLabel = valueLabel;
                    picklist = new NotificationPicklist(critId, "MissingStore", field.isAjax);
                    await PopupNavigation.Instance.PushAsync(picklist);
                };
                valueLabel.GestureRecognizers.Add(tap);
                stackFields.Children.Add(valueLabel);
            }
            else
            {
                var entry = new TDBorderedEntry
                {
                    Text = value,
                    TextColor = Color.Black,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Entry)),
                    Keyboard = field?.critType == "number" ? Keyboard.Numeric : Keyboard.Default
                };
                // Each keystroke updates newValues, so the last text typed is what OnSave
                // compares.
                entry.TextChanged += (s, e) => newValues[critId] = e.NewTextValue;
                stackFields.Children.Add(entry);
            }
        }

        protected async void OnAddFields(object sender, BottomMenuBar.MainEventArgs e)
        {
            // Until the fields have loaded there is nothing to offer, so the tap does nothing.
            if (model.StoreFields == null)
            {
                return;
            }
            // NotificationAddFields offers the notification fields the page does not show yet.
            addFieldsModel = new EditNotificationViewModel();
            // Editable rows already on the form have an originalValues entry, which is how they
            // are left out.
            addFieldsModel.EditNotificationCriterias = new ObservableCollection<StoreFields>(model.StoreFields.Where(F => !originalValues.ContainsKey(F.critId)));
            addFieldsPage = new NotificationAddFields(addFieldsModel);
            await NavigationManager.Instance.PushAsync(addFieldsPage);
        }

        protected async void OnCamera(object sender, BottomMenuBar.MainEventArgs e)
        {
            // The phone's camera, as on EditNotificationLatestPage.
            var photoPath = await DependencyService.Get<IPhotoPickerService>().PickPhotoAsync();
            // With no photo taken, an earlier photo stays in place.
            if (string.IsNullOrEmpty(photoPath))
            {
                return;
            }
            // Sent with the save as the notification's picture.
            model.PictureString = Convert.ToBase64String(System.IO.File.ReadAllBytes(photoPath));
            // The same file is shown as a preview on the page.
            imgPhoto.Source = ImageSource.FromFile(photoPath);
            imgPhoto.IsVisible = true;
        }

        protected async void OnSave(object sender, TopMenuBar.TopbarEventArgs e)
        {
            // Only values that differ from the store's are sent.
            var values = new ObservableCollection<UpdateNotificationModle>(
                newValues.Where(V => !V.Value.Equals(originalValues[V.Key])).Select(V => new UpdateNotificationModle(V.Key, V.Value)));
            // For example, a starting value of "5" typed as "7" and then "5" again is not sent,
            // while an added field typed "abc" against "" is. A comment alone or a photo alone is
            // still enough to save.
            if (values.Count == 0 && string.IsNullOrEmpty(CommentBox.Text) && string.IsNullOrEmpty(model.PictureString))
            {
                DependencyService.Get<IToastMessage>().ShowShortAlert(AppResources.no_update_data);
                return;
            }
            // The top bar stays disabled until the answer comes, so a second tap cannot send
            // twice.
            TopBarInfo.IsEnabled = false;
            await NavigationManager.Instance.ShowLoader();
            model.listOfupdateNotification = values;
            model.remark = CommentBox.Text ?? string.Empty;
            model.CheckGeoCodesStatus = "false";
            saving = true;
            // The answer arrives as a Status change, taken as the save's because saving is now
            // set.
            model.UpdateNotificationCommand(_tdLinx);
        }

        private async System.Threading.Tasks.Task LeavePage()
        {
            // Dropping both message subscriptions stops this page from answering popups after it
            // is left.
            MessagingCenter.Unsubscribe<NotificationPicklist>(this, "MissingStore");
            MessagingCenter.Unsubscribe<NotificationAddFields>(this, "Refresh");
            await NavigationManager.Instance.PopAsync();
        }

        protected override bool OnBackButtonPressed()
        {
            // As on the other pages, the top bar's back button is the way off this page.
            return true;
        }

        protected async void OnBackButton(object sender, TopMenuBar.TopbarEventArgs e)
        {
            // Disabled while leaving, so a double tap cannot pop twice.
            TopBarInfo.IsEnabled = false;
            await LeavePage();
            TopBarInfo.IsEnabled = true;
        }
    }
}
