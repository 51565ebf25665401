/*
 * Lets a user edit a store's configurable own-data fields and either post them online or keep them
 * for a later offline upload. The constructor picks the field definitions from current settings or
 * the active offline snapshot, fills each with the store's existing "Own Data" value and keeps a
 * deep copy as the baseline. On save, the fields are compared with that baseline. Online changes
 * go to a service whose result comes back as a Status property change, while offline changes are
 * appended to stored offline data. The toolbar color follows connectivity through a RefreshPage
 * message that is unsubscribed when the page disappears.
 */
using Newtonsoft.Json;
using Plugin.DeviceInfo;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using BelteNex.Controls;
using BelteNex.Offline;
using BelteNex.Popup;
using BelteNex.Services;
using BelteNex.Services.Data;
using BelteNex.Services.Models;
using BelteNex.Services.ModelClasses;
using BelteNex.Services.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace BelteNex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditOwnField : ContentPage
    {
        private StoreDetailsViewModel detailsViewModel;
        /// <summary>
        /// Bound view model holding the editable Items and the untouched OriginalItems baseline
        /// that VerifyFieldValue compares against.
        /// </summary>
        private OwnFieldsViewModel editModel;
        private IEditOwnService service;
        private string _tdLinx;
        private string _address;
        private string _storename;

        /// <summary>
        /// Set in the constructor and updated by the RefreshPage handler, so OnSave branches on the
        /// most recent known connectivity.
        /// </summary>
        private bool isOnline;
        /// <summary>
        /// Used only on an offline save with no active snapshot, where its list is replaced by the
        /// stored list before the edit is appended.
        /// </summary>
        private OfflineOwnAndCheckinData offlineEditOwn;

        /// <summary>
        /// Both values set here are replaced by ExtractOfflineCode before they are used.
        /// </summary>
        private ObservableCollection<FullOfflineData> fullOfflineDataList;
        private FullOfflineData offSelectedData;

        public EditOwnField(string TDLinx, string formattedAddress, StoreDetailsViewModel detailsViewModel)
        {
            this.detailsViewModel = detailsViewModel;
            _tdLinx = TDLinx;
            _address = formattedAddress;
            offlineEditOwn = new OfflineOwnAndCheckinData
            {
                EditOwnList = new ObservableCollection<OwnFieldsViewModel>()
            };

            // The legal name wins when present; with an empty LegalName and Name "Shop", the
            // stored name becomes "Shop" plus a newline.
            _storename = string.IsNullOrEmpty(detailsViewModel.LegalName) ? detailsViewModel.Name + Environment.NewLine : detailsViewModel.LegalName + Environment.NewLine;

            InitializeComponent();
            TopBarInfo.TitleText = AppResources.edit;
            Init();

            fullOfflineDataList = new ObservableCollection<FullOfflineData>();
            offSelectedData = new FullOfflineData();

            isOnline = App.CheckIfInternet();

            editModel = new OwnFieldsViewModel(_tdLinx, formattedAddress, _storename);
            NavigationPage.SetHasNavigationBar(this, false);
            // Besides the color, this handler also flips isOnline, which decides whether a later
            // save posts or stores offline.
            MessagingCenter.Subscribe<App>(this, "RefreshPage", async (sender) =>
            {
                isOnline = App.CheckIfInternet();
                if (isOnline)
                {
                    stackToolbarColor.BackgroundColor = Color.FromHex("#00F000");
                }
                else
                {
                    stackToolbarColor.BackgroundColor = Color.Red;
                }
            });

            List<OwnFieldItem> ownFields;
            if (isOnline)
            {
                stackToolbarColor.BackgroundColor = Color.FromHex("#00F000");
                ownFields = CentralDataManager.Instance.SettingsData.GetSettings().OwnFieldItems;
            }
            else
            {
                // Offline, definitions come from the active offline snapshot when one exists,
                // otherwise from the current settings.
                if (CentralDataManager.Instance.OfflineData.CurrentOfflineData == null)
                {
                    stackToolbarColor.BackgroundColor = Color.Red;
                    ownFields = CentralDataManager.Instance.SettingsData.GetSettings().OwnFieldItems;
                }
                else
                {
                    stackToolbarColor.BackgroundColor = Color.Red;
                    ownFields = CentralDataManager.Instance.OfflineData.CurrentOfflineData.SettingsDetails.OwnFieldItems;
                }
            }
            foreach (OwnFieldItem field in ownFields)
            {
                // Each definition is copied with a blank value, so a field the store has no entry
                // for shows as empty.
                editModel.Items.Add(new OwnFieldItem
                {
                    id = field.id,
                    name = field.name,
                    type = field.type,
                    value = ""
                });
            }

            // Store values are matched to fields by exact name within the "Own Data" category; if
            // a name appears more than once, the first entry is used.
            IEnumerable<DetailsStoreCategory> ownFieldsStore = detailsViewModel.StoreCategoriesLatest.Where(M => M.CategoryHeader.Equals("Own Data"));
            foreach (OwnFieldItem ownField in editModel.Items)
            {
                DetailsStoreCategory storeValue = ownFieldsStore.FirstOrDefault(F => F.FieldName.Equals(ownField.name));
                if (storeValue != null)
                {
                    ownField.value = storeValue.Value;
                }
            }

            // The JSON round trip makes separate objects, so edits to Items leave OriginalItems
            // unchanged as the baseline for change detection.
            var serializedField = JsonConvert.SerializeObject(editModel.Items);
            editModel.OriginalItems = JsonConvert.DeserializeObject<ObservableCollection<OwnFieldItem>>(serializedField);

            BindingContext = editModel;

            lvOwnFields.ItemsSource = editModel.Items;

            lvOwnFields.ItemTemplate = new DataTemplate(typeof(Controls.OwnFieldCell));
            lvOwnFields.ItemTapped += LvOwnFields_ItemTapped;
        }

        void LvOwnFields_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Clearing the selection keeps a tapped row from staying highlighted.
            this.lvOwnFields.SelectedItem = null;
        }

        private void Init()
        {
            App.StartCheckifOnline(stackToolbarColor, this);
        }


        protected override bool OnBackButtonPressed()
        {
            // Returning true swallows the hardware back button, so the page is left only through
            // the top bar's back action or after a save.
            return true;
        }


        protected async void OnSave(object sender, TopMenuBar.TopbarEventArgs e)
        {
            // Disabling the top bar blocks repeated saves; it is re-enabled on every path except a
            // successful save, where the page is popped instead.
            TopBarInfo.IsEnabled = false;
            try
            {
                editModel = this.BindingContext as OwnFieldsViewModel;

                // The posted payload is an anonymous object with a single Items property.
                var ownFieldsData = new { editModel.Items };

                var hasData = false;
                // The save goes ahead only if at least one field differs from its loaded value.
                // Every field is checked, so each date field is put in its string form before the
                // post. With no configured fields, nothing is saved and the no-update message is
                // shown.
                foreach (var field in editModel.Items)
                {
                    var verifiedField = VerifyFieldValue(field);
                    // For a boolean whose loaded value was "Yes", the baseline becomes "1"; if the
                    // edited value is also "1", this field counts as unchanged.
                    if (!verifiedField.value.Equals(field.value))
                    {
                        hasData = true;
                    }

                }

                if (!hasData)
                {
                    await ShowMessage(AppResources.no_update_data);
                    TopBarInfo.IsEnabled = true;
                    return;
                }

                if (isOnline)
                {
                    await NavigationManager.Instance.ShowLoader();
                    service = ServiceFactory.CreateOwnDataService(editModel);
                    // The call is not awaited for a result; the outcome arrives when the model
                    // raises a change for Status.
                    service.PostOwnDataByTDLinx(ownFieldsData);
                    // Removing before adding keeps the handler attached once even after several
                    // save attempts on the same model.
                    editModel.PropertyChanged -= Model_PropertyChanged;
                    editModel.PropertyChanged += Model_PropertyChanged;
                }
                else
                {

                    await NavigationManager.Instance.ShowLoader();
                    // With an active offline snapshot, the edit is appended to that snapshot's
                    // stored entry.
                    ExtractOfflineCode();
                    TopBarInfo.IsEnabled = true;
                    // Without a snapshot, the edit goes into the standalone own-data list instead.
                    if (CentralDataManager.Instance.OfflineData.CurrentOfflineData == null)
                    {
                        // Added to the edits already kept, so no unsent one is overwritten.
                        offlineEditOwn.EditOwnList = OfflineFunctions.GetOfflineOwnData();
                        offlineEditOwn.EditOwnList.Add(editModel);
                        OfflineFunctions.AddOfflineEditOwnDataData(offlineEditOwn.EditOwnList);
                    }
                    // Passing true pops this page before the success message is shown.
                    await ShowMessage(AppResources.success_save_msg, true);
                    await NavigationManager.Instance.StopLoader();
                }
            }
            catch (Exception ex)
            {
                // Any failure during the check or the save shows the no-update message and
                // re-enables the top bar so the user can retry.
                await ShowMessage(AppResources.no_update_data);
                TopBarInfo.IsEnabled = true;
                Logger.Log(this.ToString(), string.Empty, ex.StackTrace, ex.Message, LogType.ERROR);
            }
        }

        private void ExtractOfflineCode()
        {
            offSelectedData = CentralDataManager.Instance.OfflineData.CurrentOfflineData;

            fullOfflineDataList = OfflineFunctions.GetFullOfflineData();
            if (offSelectedData != null)
            {
                // The snapshot's old entry is found by OfflineSavedName and removed, then the
                // updated snapshot is re-added and the whole list is stored again, so it is not
                // duplicated.
                fullOfflineDataList.Remove(fullOfflineDataList.FirstOrDefault(D => D.OfflineSavedName.Equals(offSelectedData.OfflineSavedName)));
                if(offSelectedData.OfflineOwnField == null)
                {
                    offSelectedData.OfflineOwnField = new ObservableCollection<OwnFieldsViewModel>();
                }
                offSelectedData.OfflineOwnField.Add(editModel);
                fullOfflineDataList.Add(offSelectedData);
                OfflineFunctions.AddFullOfflineData(fullOfflineDataList);
            }
        }

        private static async Task ShowMessage(string message, bool doPop = false)
        {
            if (doPop)
            {
                await NavigationManager.Instance.PopAsync();
            }

            // On iOS a popup is shown for one second and all popups are closed; the toast below
            // then runs on every platform, iOS included.
            if (Device.RuntimePlatform == Device.iOS)
            {
                await PopupNavigation.PushAsync(new iOSAlertPopup(message));
                await Task.Delay(1000);
                await PopupNavigation.PopAllAsync();
            }


            DependencyService.Get<IToastMessage>().ShowLongAlert(message);

        }

        private OwnFieldItem VerifyFieldValue(OwnFieldItem field)
        {
            // First throws if no baseline item has this id; inside OnSave that exception lands in
            // its catch block.
            var origField = editModel.OriginalItems.First(O => O.id.Equals(field.id));
            // A non-string date value is cast to DateTime and written back into the edited item as
            // yyyy-MM-dd, so the posted payload carries the string form.
            if (field.type.Equals("date") && !string.IsNullOrEmpty(field.value.ToString()))
            {
                if (!(field.value is string))
                    field.value = ((DateTime)field.value).ToString("yyyy-MM-dd");
            }
            else if (field.type == "boolean")
            {
                // This changes the baseline item itself, so the Yes/No to "1"/"0" mapping sticks
                // for later comparisons.
                if (origField.value.ToString() == "Yes")
                {
                    origField.value = "1";
                }

                if (origField.value.ToString() == "No")
                {
                    origField.value = "0";
                }
            }
            // The baseline item is returned, not the edited one; the caller compares its value
            // with the edited value.
            return origField;
        }

        private async void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // The loader is stopped on any Status change, before success or failure is
                // handled.
                if (e.PropertyName.Equals("Status"))
                {
                    await NavigationManager.Instance.StopLoader();
                }
                if (e.PropertyName.Equals("Status") && editModel.Status)
                {
                    // Other pages can subscribe to this message to learn that own data was saved.
                    MessagingCenter.Send(this, "EditOwnField");
                    await ShowMessage(AppResources.success_save_msg, true);
                }
                else if (e.PropertyName.Equals("Status") && !editModel.Status)
                {
                    await ShowMessage(AppResources.trylater_err_msg_);
                    // Only the failure path re-enables the top bar, since on success the page has
                    // already been popped.
                    TopBarInfo.IsEnabled = true;
                }

            }
            catch (Exception ex)
            {
                TopBarInfo.IsEnabled = true;
                Logger.Log(this.ToString(), string.Empty, ex.StackTrace, ex.Message, LogType.ERROR);
            }

        }

        protected async void OnBackButton(object sender, TopMenuBar.TopbarEventArgs e)
        {
            // The bar stays disabled while the pop runs, so a second tap cannot start another
            // navigation.
            TopBarInfo.IsEnabled = false;
            await NavigationManager.Instance.PopAsync();
            TopBarInfo.IsEnabled = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Only the RefreshPage subscription is removed here; without it the handler would keep
            // firing for a page that is no longer shown.
            MessagingCenter.Unsubscribe<App>(this, "RefreshPage");
        }

    }
}
