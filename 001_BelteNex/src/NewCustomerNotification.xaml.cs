/*
 * Lets the user add notification fields to an empty form, fill them in and send them with a
 * comment through a CustomerNotificationViewModel. The constructor asks the view model for the
 * notification fields, and Model_PropertyChanged keeps them in otherFields, which OnAddFields
 * hands to NotificationAddFields. That page's "Refresh" message makes AddFieldRow put each chosen
 * field on the form and in shownFields. A drop-down row opens a NotificationPicklist, whose
 * "MissingStore" message writes the pick back through pickField and pickLabel. OnSave sends the
 * filled-in values with the phone's position, and the saving flag tells Model_PropertyChanged that
 * the next Status change answers the save.
 */
using System;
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
    /// Reports a store that is missing: the notification fields with their values and a comment,
    /// saved as a notification without a TDLinx ("00000000").
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewCustomerNotification : ContentPage
    {
        /// <summary>
        /// Loads the notification fields and later sends the save; its single Status property
        /// answers both calls.
        /// </summary>
        private CustomerNotificationViewModel model;
        /// <summary>
        /// Fields that have a row on the form, in the order they were added; OnSave reads their
        /// values from here.
        /// </summary>
        private ObservableCollection<StoreFields> shownFields = new ObservableCollection<StoreFields>();
        /// <summary>
        /// Fields offered by OnAddFields; empty until the field load succeeds, so before then the
        /// add button only shows a toast.
        /// </summary>
        private ObservableCollection<StoreFields> otherFields = new ObservableCollection<StoreFields>();
        /// <summary>
        /// Kept so the "Refresh" handler can read the selections made on the page it opened.
        /// </summary>
        private EditNotificationViewModel addFieldsModel;
        private NotificationAddFields addFieldsPage;
        /// <summary>
        /// The last picklist opened; the "MissingStore" handler ignores any other sender, since
        /// NotificationDetailsPage listens for the same message.
        /// </summary>
        private NotificationPicklist picklist;
        /// <summary>
        /// Set together with pickLabel when a drop-down row is tapped, so the picked value lands in
        /// the right field and row.
        /// </summary>
        private StoreFields pickField;
        private Label pickLabel;
        /// <summary>
        /// True from OnSave until the next Status change, which is then taken as the save's answer
        /// rather than the field load's.
        /// </summary>
        private bool saving;

        public NewCustomerNotification()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            // The bar is green when App.CheckIfInternet reports a connection and red otherwise; it
            // is set now and again on each "RefreshPage" message.
            App.StartCheckifOnline(stackToolbarColor, this);
            MessagingCenter.Subscribe<App>(this, "RefreshPage", sender => stackToolbarColor.BackgroundColor = App.CheckIfInternet() ? Color.FromHex("#00F000") : Color.Red);
            stackToolbarColor.BackgroundColor = App.CheckIfInternet() ? Color.FromHex("#00F000") : Color.Red;
            TopBarInfo.TitleText = AppResources.add_notification;

            // Only the picklist and the field list this page opened are answered.
            MessagingCenter.Subscribe<NotificationPicklist>(this, "MissingStore", (sender) =>
            {
                // A null SearchPickerList means nothing was picked, so the field keeps its value.
                if (sender != picklist || sender.SearchPickerList == null)
                {
                    return;
                }
                pickField.Value = sender.SearchPickerList.picklistValue;
                pickLabel.Text = pickField.Value;
            });
            MessagingCenter.Subscribe<NotificationAddFields>(this, "Refresh", (sender) =>
            {
                if (sender != addFieldsPage)
                {
                    return;
                }
                // Each selected field gets a new row, appended below the rows already shown.
                foreach (var field in addFieldsModel.SelectedEditNotificationCriterias)
                {
                    AddFieldRow(field);
                }
            });

            model = new CustomerNotificationViewModel(null);
            model.PropertyChanged += Model_PropertyChanged;
            // The answer arrives as a Status change handled in Model_PropertyChanged.
            model.GetNotificationFieldCommand();
        }

        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other property changes are ignored; the Status change marks a finished call.
            if (!e.PropertyName.Equals("Status"))
            {
                return;
            }
            // The handler touches the UI, so it runs on the main thread; the loader is stopped
            // first on every path.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await NavigationManager.Instance.StopLoader();
                if (saving)
                {
                    // Cleared before the result is read, so a later Status change is treated as a
                    // field load again.
                    saving = false;
                    if (model.Status)
                    {
                        // Tells the notification list to reload before this page is left.
                        MessagingCenter.Send(this, "RefreshNotificationPage");
                        DependencyService.Get<IToastMessage>().ShowLongAlert(AppResources.success_save_msg);
                        await LeavePage();
                    }
                    else
                    {
                        DependencyService.Get<IToastMessage>().ShowLongAlert(AppResources.trylater_err_msg_);
                        // Re-enabled so the user can try to save again with the values still on
                        // the form.
                        TopBarInfo.IsEnabled = true;
                    }
                    return;
                }

                // Without fields nothing can be added, so the form stays empty and OnAddFields
                // answers with a toast.
                if (!model.Status || model.StoreFields == null)
                {
                    DependencyService.Get<IToastMessage>().ShowLongAlert(AppResources.trylater_err_msg_);
                    return;
                }
                // The form starts empty; the fields are added from the bottom bar.
                otherFields = new ObservableCollection<StoreFields>(model.StoreFields);
            });
        }

        /// <summary>
        /// A field's name, then its value: a picklist for drop-down fields, an entry otherwise.
        /// </summary>
        private void AddFieldRow(StoreFields field)
        {
            shownFields.Add(field);
            stackFields.Children.Add(new Label
            {
                Text = field.critName,
                FontFamily = "AtrikBold",
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = Color.Black
            });
            // Drop-down fields get a tappable label instead of an entry, so their value can only
            // come from the picklist.
            if (field.isDropDown)
            {
                var valueLabel = new Label
                {
                    Text = string.IsNullOrEmpty(field.Value) ? AppResources.please_select : field.Value,
                    FontFamily = "AtrikRegular",
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    TextColor = Color.Black
                };
                var tap = new TapGestureRecognizer();
                // The tap records which field and label the answer belongs to before the popup
                // opens; a second tap replaces them, so only the latest popup is answered.
                tap.Tapped += async (s, e) =>
                {
                    pickField = field;
                    pickLabel = valueLabel;
                    picklist = new NotificationPicklist(field.critId, "MissingStore", field.isAjax);
                    await PopupNavigation.Instance.PushAsync(picklist);
                };
                valueLabel.GestureRecognizers.Add(tap);
                stackFields.Children.Add(valueLabel);
            }
            else
            {
                var entry = new TDBorderedEntry
                {
                    Text = field.Value,
                    TextColor = Color.Black,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Entry)),
                    Keyboard = field.critType == "number" ? Keyboard.Numeric : Keyboard.Default
                };
                // Every keystroke is written straight into the field, so OnSave sees the current
                // text without reading the entry.
                entry.TextChanged += (s, e) => field.Value = e.NewTextValue;
                stackFields.Children.Add(entry);
            }
        }

        protected async void OnAddFields(object sender, BottomMenuBar.MainEventArgs e)
        {
            if (otherFields.Count == 0)
            {
                DependencyService.Get<IToastMessage>().ShowShortAlert(AppResources.NA);
                return;
            }
            // NotificationAddFields takes the chosen fields out of EditNotificationCriterias.
            addFieldsModel = new EditNotificationViewModel();
            addFieldsModel.EditNotificationCriterias = otherFields;
            addFieldsPage = new NotificationAddFields(addFieldsModel);
            await NavigationManager.Instance.PushAsync(addFieldsPage);
        }

        protected async void OnSave(object sender, TopMenuBar.TopbarEventArgs e)
        {
            // Only fields with a value are sent; for example, three rows holding "12", "" and null
            // give one UpdateNotificationModle, for the first field's critId.
            var values = new ObservableCollection<UpdateNotificationModle>(
                shownFields.Where(F => !string.IsNullOrEmpty(F.Value)).Select(F => new UpdateNotificationModle(F.critId, F.Value)));
            // With no filled-in field nothing is sent, even when a comment has been typed.
            if (values.Count == 0)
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
            // The phone's position stands for the missing store's location.
            if (CentralDataManager.Instance.ShopsData.CurrentLocation is Xamarin.Forms.Maps.Position position)
            {
                // Invariant culture keeps "." as the decimal sign, so the comma only separates the
                // two numbers: 52.52 and 13.40 give "52.52,13.4". Without a known position,
                // LatAndLong keeps whatever it held.
                model.LatAndLong = position.Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + position.Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            model.CheckGeoCodesStatus = "false";
            saving = true;
            model.UpdateNotificationCommand("00000000");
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
