/*
 * Shows and saves the user's settings: country and language pickers, the distance used for shops
 * near me, and a map legend criterion that can be edited or reset. The constructor loads a
 * snapshot of the saved settings, fills the pickers from SettingsViewModel and subscribes to
 * MessagingCenter messages for connectivity ("RefreshPage") and legend changes
 * ("Refresh4SetLegend"). Buttons call view model commands, and the results come back through
 * PropertyChanged handlers that show a popup on iOS and a toast. A successful save stores the
 * language code, switches the culture, clears cached data and the session, then signs out.
 */
using System;
using System.Globalization;
using BelteNex.Controls;
using BelteNex.Helpers;
using BelteNex.Models;
using BelteNex.Popup;
using BelteNex.Services;
using BelteNex.Services.Data;
using BelteNex.Services.ModelClasses;
using BelteNex.Services.ViewModels;
using Plugin.Multilingual;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace BelteNex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        /// <summary>
        /// Read by the OK handlers: currentlang is compared with the text "False" and currentcoun
        /// with null.
        /// </summary>
        string currentlang;
        string currentcoun;

        TDLoader tDLoader;

        /// <summary>
        /// Holds the selected country and language, the language and country lists, CriteriaId and
        /// the commands; its PropertyChanged events carry the results back to this page.
        /// </summary>
        private SettingsViewModel viewModel;


        /// <summary>
        /// Snapshot of the saved settings taken once in the constructor; later code changes
        /// mapLegend on this object, while some legend reads call GetSettings() again for fresh
        /// text.
        /// </summary>
        protected SettingsResponse RootSettings;

        /// <summary>
        /// Result of the last App.CheckIfInternet call, refreshed on each "RefreshPage" message.
        /// </summary>
        private bool checkInternet;
        
        #pragma warning disable 0612
        /// <summary>
        /// The setup after the title runs in one try block, so an exception in any step is logged
        /// and the rest of the steps are skipped, leaving later controls and subscriptions unset.
        /// </summary>
        public SettingsPage()
        {
            InitializeComponent();

            // Runs before the try block, so the online check starts even if loading the settings
            // fails.
            Init();

            //to print loading
            tDLoader = new TDLoader();

            //to do for top
            TopBarInfo.NoMenuTitleText = AppResources.settings;



            try
            {
                //this code is for ISO skip bar
                NavigationPage.SetHasNavigationBar(this, false);

                //get route shop data
                RootSettings = CentralDataManager.Instance.SettingsData.GetSettings();
                // The view model must exist before SetUpPickers, which reads its Countries and
                // Languages.
                viewModel = new SettingsViewModel();

                // The hidden entries keep the saved values, and LanguagePickerOkbtn and
                // CountryPickerOkbtn read and write them.
                Editorlanguage.Text = RootSettings.language;
                // Holds the saved country as text; CountryPickerOkbtn writes it back.
                countryBtn.Text = RootSettings.country;
                viewModel.SelectedLanguage = Editorlanguage.Text;
                viewModel.SelectedCountry = countryBtn.Text;
                // Fills viewModel.Languages for the saved country. SetUpPickers binds that list, so
                // this call must come first.
                viewModel.GetLanguages(countryBtn.Text);

                // The distance is shown as integer text; OnSave parses it back and validates it.
                DistanceText.Text = RootSettings.distance4ShopsNearMe.ToString();

                //to print iOS picker and disabled editor
                SetUpPickers();

                // Tapping the legend row opens LegendConfiguration; the row is disabled while the
                // push is awaited, so a second tap during navigation does nothing.
                var tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.Tapped += async (s, e) =>
                {
                    MappingStack.IsEnabled = false;
                    await NavigationManager.Instance.PushAsync(new LegendConfiguration());
                    MappingStack.IsEnabled = true;
                };
                MappingStack.GestureRecognizers.Add(tapGestureRecognizer);

                //to work on legend switch
                InternetSwitchCode();

                // Keeps the legend label and the buttons current after LegendConfiguration reports
                // a change.
                SetLegendForLegendConfiguration();

                //to enable edit button
                EditButtonEnablingBasedOnCriteriaValue();

                // Subscribed after SetUpPickers has set the saved language, so the initial selection
                // does not go through this handler.
                LanguagePicker.SelectedIndexChanged += LanguagePicker_SelectedIndexChanged;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Sets the legend label from the snapshot and chooses the Edit and Reset state. A saved
        /// mapLegendCritId of "\"\"" (two quote characters), or "3|1409|1" with a null CriteriaId,
        /// or a CriteriaId of "\"\"" disables both. Any other non-null CriteriaId enables them.
        /// When neither branch matches, for example another saved id with a null CriteriaId, the
        /// buttons keep their XAML state.
        /// </summary>
        private void EditButtonEnablingBasedOnCriteriaValue()
        {
            LegendLabel.Text = RootSettings.mapLegend;

            if (RootSettings.mapLegendCritId == "\"\"" || (RootSettings.mapLegendCritId == "3|1409|1" && viewModel.CriteriaId == null) || viewModel.CriteriaId == "\"\"")
            {
                BtnEdit.IsEnabled = false;
                BtnReset.IsEnabled = false;
                // The grey background is set only on Android; on other platforms a disabled button
                // keeps its current colours.
                if (DeviceInfo.Platform.ToString() == "Android")
                {
                    BtnEdit.BackgroundColor = Color.FromHex("#808080");
                    BtnReset.BackgroundColor = Color.FromHex("#808080");
                }
            }
            else if (viewModel.CriteriaId != null && viewModel.CriteriaId != "\"\"")
            {
                BtnEdit.IsEnabled = true;
                BtnReset.IsEnabled = true;
                BtnEdit.TextColor = Color.White;
                BtnReset.TextColor = Color.White;
                BtnEdit.BackgroundColor = Color.Black;
                BtnReset.BackgroundColor = Color.Black;
                // Reads the label from GetSettings() again instead of from the RootSettings
                // snapshot.
                LegendLabel.Text = CentralDataManager.Instance.SettingsData.GetSettings().mapLegend;
            }
        }

        private void SetLegendForLegendConfiguration()
        {
            // LegendConfiguration sends "Refresh4SetLegend" with itself as sender. The handler
            // refreshes the label from fresh settings, enables both buttons when CriteriaId holds
            // a value other than "\"\"", and otherwise uses EditButtonEnablingCodeifNull.
            MessagingCenter.Subscribe<LegendConfiguration>(this, "Refresh4SetLegend", async (sender) =>
            {
                LegendLabel.Text = CentralDataManager.Instance.SettingsData.GetSettings().mapLegend;

                try
                {
                    if (viewModel.CriteriaId != null && viewModel.CriteriaId != "\"\"")
                    {
                        BtnEdit.IsEnabled = true;
                        BtnReset.IsEnabled = true;
                        BtnEdit.BackgroundColor = Color.Black;
                        BtnReset.BackgroundColor = Color.Black;
                        BtnEdit.TextColor = Color.White;
                        BtnReset.TextColor = Color.White;

                        //removing tool name in settings page
                        if (RootSettings.mapLegend != null)
                        {
                            // Removes the literal prefix "Store Characteristics->" from the
                            // snapshot's legend text only; LegendLabel was already set above from
                            // GetSettings().
                            RootSettings.mapLegend = RootSettings.mapLegend.Replace("Store Characteristics->", "");
                        }
                    }
                    else
                    {
                        EditButtonEnablingCodeifNull();
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            });
        }

        /// <summary>
        /// Fallback used when CriteriaId is null or "\"\"". If the label has text and the saved
        /// criterion id is "\"\"" or "3|1409|1", only Edit is disabled. If the label is null, Edit
        /// is disabled too. Both of these paths return early and leave Reset as it was. Otherwise
        /// both buttons are enabled with a black background and white text.
        /// </summary>
        private void EditButtonEnablingCodeifNull()
        {
            if (LegendLabel.Text != null)
            {
                if (RootSettings.mapLegendCritId == "\"\"" || RootSettings.mapLegendCritId == "3|1409|1")
                {
                    BtnEdit.IsEnabled = false;
                    BtnEdit.TextColor = Color.White;
                    if (DeviceInfo.Platform.ToString() == "Android")
                    {
                        BtnEdit.BackgroundColor = Color.FromHex("#808080");
                    }
                    return;
                }
            }
            if (LegendLabel.Text == null)
            {
                if (viewModel.CriteriaId != null || viewModel.CriteriaId != "\"\"")
                {
                    BtnEdit.IsEnabled = false;
                    if (DeviceInfo.Platform.ToString() == "Android")
                    {
                        BtnEdit.BackgroundColor = Color.FromHex("#808080");
                    }
                    return;
                }
            }

            BtnEdit.IsEnabled = true;
            BtnReset.IsEnabled = true;
            BtnEdit.BackgroundColor = Color.Black;
            BtnReset.BackgroundColor = Color.Black;
            BtnEdit.TextColor = Color.White;
            BtnReset.TextColor = Color.White;
        }

        /// <summary>
        /// App publishes "RefreshPage". Online turns the toolbar green and enables saving, the
        /// legend row and both buttons. Offline turns it red and disables them, together with
        /// imageBtn1.
        /// </summary>
        private void InternetSwitchCode()
        {
            MessagingCenter.Subscribe<App>(this, "RefreshPage", (sender) =>
            {
                checkInternet = App.CheckIfInternet();
                if (checkInternet)
                {
                    stackToolbarColor.BackgroundColor = Color.FromHex("#00F000");
                    BtnReset.IsEnabled = true;
                    lblSave.IsEnabled = true;
                    MappingStack.IsEnabled = true;
                    BtnEdit.IsEnabled = true;
                    BtnEdit.BackgroundColor = Color.Black;
                    BtnReset.BackgroundColor = Color.Black;
                    BtnEdit.TextColor = Color.White;
                    BtnReset.TextColor = Color.White;
                }
                else
                {
                    MappingStack.IsEnabled = false;
                    imageBtn1.IsEnabled = false;
                    BtnEdit.IsEnabled = false;
                    BtnReset.IsEnabled = false;
                    lblSave.IsEnabled = false;

                    if (DeviceInfo.Platform.ToString() == "Android")
                    {
                        BtnEdit.BackgroundColor = Color.FromHex("#808080");
                        BtnReset.BackgroundColor = Color.FromHex("#808080");
                    }

                    stackToolbarColor.BackgroundColor = Color.Red;
                }
            });
        }

        /// <summary>
        /// Each picker's ItemsSource is assigned before its SelectedItem, because a Picker looks up
        /// the selected item in its items. A saved value that is not in the list leaves
        /// SelectedIndex at -1. The country handler is attached last, so selecting the saved
        /// country does not reload the languages or clear the saved language.
        /// </summary>
        private void SetUpPickers()
        {
            //to print picker items in iOS
            CountryPicker.IsVisible = true;
            LanguagePicker.IsVisible = true;
            CountryStacklayout.IsEnabled = true;
            languageStackLayout.IsEnabled = true;

            //Languages - for testing to show total combo box support languages
            LanguagePicker.ItemsSource = viewModel.Languages;


            LanguagePicker.SelectedItem = RootSettings.language;

            //Languages - for testing to show total combo box support countries
            CountryPicker.ItemsSource = viewModel.Countries;
            CountryPicker.SelectedItem = RootSettings.country;

            CountryPicker.SelectedIndexChanged += CountryPicker_SelectedIndexChanged;
        }

        /// <summary>
        /// Passes the toolbar stack and this page to App.StartCheckifOnline; InternetSwitchCode
        /// later recolours the same stack.
        /// </summary>
        private void Init()
        {
            App.StartCheckifOnline(stackToolbarColor, this);
        }

        /// <summary>
        /// When currentlang is "False", the loop writes each language into Editorlanguage in turn,
        /// so the last one stays: ["en","fr"] leaves "fr", and viewModel.SelectedLanguage is not
        /// changed. Otherwise currentlang goes into both the entry and the view model.
        /// </summary>
        void LanguagePickerOkbtn(object sender, EventArgs e)
        {
            if (currentlang == "False")
            {
                foreach (var item in viewModel.Languages)
                {
                    Editorlanguage.Text = item;
                }

            }
            else
            {
                Editorlanguage.Text = currentlang;
                viewModel.SelectedLanguage = Editorlanguage.Text;
            }
        }

        /// <summary>
        /// A null currentcoun restores both entries from the view model's selections. Otherwise the
        /// new country is applied, and the language list for it is reloaded before the
        /// single-language check below.
        /// </summary>
        void CountryPickerOkbtn(object sender, EventArgs e)
        {
            if (currentcoun == null)
            {
                Editorlanguage.Text = viewModel.SelectedLanguage;
                countryBtn.Text = viewModel.SelectedCountry;
            }
            else
            {
                countryBtn.Text = currentcoun;
                viewModel.SelectedCountry = currentcoun;
                viewModel.GetLanguages(currentcoun);
            }

            // With exactly one language, that language is chosen for both the entry and the view
            // model: ["de"] gives "de". With more than one, the earlier choice stays.
            if (viewModel.Languages.Count == 1)
            {
                foreach (var item in viewModel.Languages)
                {
                    Editorlanguage.Text = item;
                    viewModel.SelectedLanguage = item;
                }
            }
        }

        /// <summary>
        /// Nothing is reset when CriteriaId is "\"\"" or the label is null; the user gets the
        /// already-reset message instead. Otherwise CriteriaId is set to "\"\"",
        /// PostLegendFieldCommand runs, and ViewModel_PropertyChanges is attached to report the
        /// outcome.
        /// </summary>
        [Obsolete("Ignore this message!")]
        public async void ReSetOnClicked(object sender, EventArgs e)
        {
            try
            {
                if (viewModel.CriteriaId == "\"\"" || LegendLabel.Text == null)
                {
                    // On iOS a popup shows for 1000 ms before it is popped. The toast below still
                    // runs on every platform, so iOS gets both.
                    if (Device.RuntimePlatform == "iOS")
                    {
                        await PopupNavigation.PushAsync(new iOSAlertPopup(AppResources.already_reseted), true);
                        await System.Threading.Tasks.Task.Delay(1000);
                        await PopupNavigation.PopAsync(true);
                    }
                    DependencyService.Get<IToastMessage>().ShowLongAlert(AppResources.already_reseted);
                    return;
                }
                viewModel.CriteriaId = "\"\"";
                viewModel.PostLegendFieldCommand.Invoke();
                viewModel.PropertyChanged += ViewModel_PropertyChanges;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Records "SettingsPage" through savePageName, then opens LegendSelection with the
        /// criterion id and an empty string. When the view model has no criterion, the saved
        /// mapLegendCritId is used. A null or "\"\"" mapLegend on the snapshot becomes "".
        /// </summary>
        public async void EditOnClicked(object sender, EventArgs e)
        {
            try
            {
                CentralDataManager.Instance.ShopsData.savePageName("SettingsPage");

                if (viewModel.CriteriaId == null || RootSettings.mapLegend == "\"\"")
                {
                    viewModel.CriteriaId = RootSettings.mapLegendCritId;
                }

                if (RootSettings.mapLegend == null || RootSettings.mapLegend == "\"\"")
                {
                    RootSettings.mapLegend = "";
                }
                
                await NavigationManager.Instance.PushAsync(new LegendSelection(viewModel.CriteriaId, ""));
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Responds to two properties. When PostLegendStatus becomes true, it clears the legend and
        /// reloads settings through LoadSettings(null), disables both buttons and shows
        /// reset_success. When Status is false, it shows the try-later message. Other property
        /// names are ignored.
        /// </summary>
        [Obsolete("Ignore this message!")]
         async void ViewModel_PropertyChanges(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName.Equals("PostLegendStatus"))
                {
                    if (viewModel.PostLegendStatus)
                    {
                        RootSettings.mapLegend = null;
                        if (RootSettings.mapLegend == null)
                        {
                            LegendLabel.Text = null;
                            ServiceFactory.CreateSettingsService().LoadSettings(null);
                        }
                        
                        if (Device.RuntimePlatform == "iOS")
                        {
                            await PopupNavigation.PushAsync(new iOSAlertPopup(AppResources.reset_success), true);
                            await System.Threading.Tasks.Task.Delay(1000);
                            await PopupNavigation.PopAllAsync(true);
                        }
                        BtnEdit.IsEnabled = false;
                        BtnReset.IsEnabled = false;

                        if (DeviceInfo.Platform.ToString() == "Android")
                        {
                            BtnEdit.BackgroundColor = Color.FromHex("#808080");
                            BtnReset.BackgroundColor = Color.FromHex("#808080");
                        }

                        DependencyService.Get<IToastMessage>().ShowLongAlert(AppResources.reset_success);
                    }
                }
                if (e.PropertyName.Equals("Status"))
                {
                    if (!viewModel.Status)
                    {
                        if (Device.RuntimePlatform == "iOS")
                        {
                            await PopupNavigation.PushAsync(new iOSAlertPopup(AppResources.trylater_err_msg_), true);
                            await System.Threading.Tasks.Task.Delay(1000);
                            await PopupNavigation.PopAllAsync(true);
                        }
                        DependencyService.Get<IToastMessage>().ShowLongAlert(AppResources.trylater_err_msg_);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }


        #pragma warning disable 0612
        /// <summary>
        /// Checks run in order, and each failure shows a message, stops the loader and returns. An
        /// empty distance fails first. Next, text containing any of - ; * ( ) / # + , . or a value
        /// of zero or less fails: "5" passes, "2.5" fails on ".", and "0" fails on &lt;= 0. Last, a
        /// language of "--" or null fails.
        /// </summary>
        [Obsolete("Ignore this message!")]
        protected async void OnSave(object sender, EventArgs e)
        {
            try
            {
                //shows Loader while saving
                await NavigationManager.Instance.ShowLoader();

                IsBusy = true;

                if (string.IsNullOrEmpty(DistanceText.Text))
                {
                    if (Device.RuntimePlatform == "iOS")
                    {
                        await PopupNavigation.PushAsync(new iOSAlertPopup(AppResources._alert4setdistance), true);
                        await System.Threading.Tasks.Task.Delay(1000);
                        await PopupNavigation.PopAllAsync(true);
                        return;
                    }
                    else
                    {
                        DependencyService.Get<IToastMessage>().ShowLongAlert(AppResources._alert4setdistance);
                    }
                    await NavigationManager.Instance.StopLoader();
                    return;
                }
                else
                {
                    // Convert.ToInt32 throws FormatException on other non-digit text such as "5a";
                    // the outer catch then logs the message.
                    if (DistanceText.Text.Contains("-") || DistanceText.Text.Contains(";") || DistanceText.Text.Contains("*") || DistanceText.Text.Contains("(") || DistanceText.Text.Contains(")") || DistanceText.Text.Contains("/") || DistanceText.Text.Contains("#") || DistanceText.Text.Contains("+") || DistanceText.Text.Contains(",") || DistanceText.Text.Contains(".") || Convert.ToInt32(DistanceText.Text) <= 0)
                    {
                        if (Device.RuntimePlatform == "iOS")
                        {
                            await PopupNavigation.PushAsync(new iOSAlertPopup(AppResources._alert4validinput), true);
                            await System.Threading.Tasks.Task.Delay(1000);
                            await PopupNavigation.PopAllAsync(true);
                            return;
                        }
                        else
                        {
                            DependencyService.Get<IToastMessage>().ShowLongAlert(AppResources._alert4validinput);
                        }
                        await NavigationManager.Instance.StopLoader();
                        return;
                    }
                }

                if (viewModel.SelectedLanguage == "--" || viewModel.SelectedLanguage == null)
                {
                    if (Device.RuntimePlatform == "iOS")
                    {
                        await PopupNavigation.PushAsync(new iOSAlertPopup(AppResources.Please_select_language), true);
                        await System.Threading.Tasks.Task.Delay(1000);
                        await PopupNavigation.PopAllAsync(true);
                    }
                    DependencyService.Get<IToastMessage>().ShowLongAlert(AppResources.Please_select_language);
                    await NavigationManager.Instance.StopLoader();
                    return;
                }

                try
                {
                    // The country and language go to SaveSettings, and the distance goes to the
                    // command as an int: "25" becomes 25.0 and then 25.
                    viewModel.SaveSettings(viewModel.SelectedCountry,viewModel.SelectedLanguage);
                    // Bound once, before the command runs, however often the user saves.
                    viewModel.PropertyChanged -= ViewModel_PropertyChanged;
                    viewModel.PropertyChanged += ViewModel_PropertyChanged;
                    viewModel.LoadSaveSettingCommand.Invoke((int)Convert.ToDouble(DistanceText.Text));
                }
                catch(Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        #pragma warning restore 0612

        /// <summary>
        /// Acts only on ApiCallStatus. When it is true, the page stores CurrentLanguageShort in
        /// Application.Properties and persists it, then switches CrossMultilingual and AppResources
        /// to that culture. So the save_settings_msg shown afterwards is read in the new language.
        /// Cached central data and the session are then cleared, the legend state is reset, the
        /// loader is stopped and the app signs out. When it is false, the page shows
        /// fail_save_settings and stops the loader.
        /// </summary>
        [Obsolete("Ignore this message!")]
         async void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("ApiCallStatus") && viewModel.ApiCallStatus)
            {
                try
                {
                    Application.Current.Properties["CurrentLanguageShort"] = viewModel.CurrentLanguageShort;
                    await Application.Current.SavePropertiesAsync();

                    // The CultureInfo constructor throws CultureNotFoundException for an unknown
                    // name; the catch logs it and stops the loader, so the sign-out does not run.
                    CrossMultilingual.Current.CurrentCultureInfo = new CultureInfo(viewModel.CurrentLanguageShort);
                    AppResources.Culture = CrossMultilingual.Current.CurrentCultureInfo;
                    CentralDataManager.ClearCentralData();
                    BelteNex.Helpers.MySettings.ClearSession();
                    viewModel.CriteriaId = null;
                    LegendLabel.Text = null;
                    if (Device.RuntimePlatform == "iOS")
                    {
                        await PopupNavigation.PushAsync(new iOSAlertPopup(AppResources.save_settings_msg), true);
                        await System.Threading.Tasks.Task.Delay(1000);
                        await PopupNavigation.PopAllAsync(true);
                    }
                    DependencyService.Get<IToastMessage>().ShowLongAlert(AppResources.save_settings_msg);
                    await NavigationManager.Instance.StopLoader();
                    await NavigationManager.Instance.SignOutApp(true);
                }
                catch(Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    await NavigationManager.Instance.StopLoader();
                }
            }
            else if (e.PropertyName.Equals("ApiCallStatus") && !viewModel.ApiCallStatus)
            {
                if (Device.RuntimePlatform == "iOS")
                {
                    await PopupNavigation.PushAsync(new iOSAlertPopup(AppResources.fail_save_settings), true);
                    await System.Threading.Tasks.Task.Delay(1000);
                    await PopupNavigation.PopAllAsync(true);
                }
                DependencyService.Get<IToastMessage>().ShowLongAlert(AppResources.fail_save_settings);

                await NavigationManager.Instance.StopLoader();
            }
        }

        /// <summary>
        /// The top bar's back button, handled by OnBackButton, is the way to leave this page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;//to go to other page, while in this page,override the back button.to disable back button, return true
        }


        #pragma warning disable 0612
        /// <summary>
        /// Runs on every appearance, including after returning from LegendConfiguration or
        /// LegendSelection. For any dataAreaVal other than "1409", it disables bottomFrame and both
        /// legend buttons, and greys them on Android. It can therefore undo the enabling done by
        /// the message handlers.
        /// </summary>
        [Obsolete("Ignore this message!")]
        protected async override void OnAppearing()
        {
            try
            {
                //shows Loader while Loading
                await NavigationManager.Instance.ShowLoader();
                //disable change country fr_1409 settings
                if (RootSettings.dataAreaVal != "1409")
                {
                    bottomFrame.IsEnabled = false;
                    BtnEdit.IsEnabled = false;
                    BtnReset.IsEnabled = false;

                    //disable, enable and set buttons colors -- Android only
                    if (DeviceInfo.Platform.ToString() == "Android")
                    {
                        BtnEdit.BackgroundColor = Color.FromHex("#808080");
                        BtnReset.BackgroundColor = Color.FromHex("#808080");
                    }
                }

                await NavigationManager.Instance.StopLoader();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        #pragma warning restore 0612

        /// <summary>
        /// PopAsync is not awaited, so TopBarInfo is enabled again as soon as the pop starts.
        /// Failures are logged as a WARNING with the "SettingsPage" tag.
        /// </summary>
        protected void OnBackButton(object sender, TopMenuBar.TopbarEventArgs e)
        {
            try
            {
                TopBarInfo.IsEnabled = false;
                NavigationManager.Instance.PopAsync();
                TopBarInfo.IsEnabled = true;
            }
            catch (Exception ex)
            {
                Logger.Log("SettingsPage", "EditIconPage", ex.Message, "popup Issue", LogType.WARNING);
            }
        }

        /// <summary>
        /// Reloads the languages for the chosen country and rebinds LanguagePicker. A single
        /// language is selected directly; otherwise the first entry (index 0) is selected. Setting
        /// LanguagePicker's selection also raises LanguagePicker_SelectedIndexChanged, which writes
        /// the same value into SelectedLanguage.
        /// </summary>
        private void CountryPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            CountryPicker.SelectedItem = CountryPicker.Items[CountryPicker.SelectedIndex];
            viewModel.GetLanguages(CountryPicker.Items[CountryPicker.SelectedIndex]);
            LanguagePicker.ItemsSource = viewModel.Languages;
            viewModel.SelectedCountry = CountryPicker.Items[CountryPicker.SelectedIndex];
            viewModel.SelectedLanguage = null;
            if (viewModel.Languages.Count == 1)
            {
                foreach (var item in viewModel.Languages)
                {
                    LanguagePicker.SelectedItem = item;
                    viewModel.SelectedLanguage = item;
                }
            }
            else
            {
                LanguagePicker.SelectedIndex = 0;
                viewModel.SelectedLanguage = LanguagePicker.SelectedItem.ToString();
            }
        }

        private void LanguagePicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A Picker reports -1 when nothing is selected, for example right after its
            // ItemsSource is replaced; indexing Items with -1 would throw.
            if (LanguagePicker.SelectedIndex >= 0)
            {
                LanguagePicker.SelectedItem = LanguagePicker.Items[LanguagePicker.SelectedIndex];
                viewModel.SelectedLanguage = LanguagePicker.Items[LanguagePicker.SelectedIndex];
            }
        }

        #pragma warning disable 0612
        /// <summary>
        /// Does the same thing as tapping the legend row: the row is disabled until the push to
        /// LegendConfiguration completes.
        /// </summary>
        async void imageBtn1_Clicked_1(object sender, EventArgs e)
        {
            MappingStack.IsEnabled = false;
            await NavigationManager.Instance.PushAsync(new LegendConfiguration());
            MappingStack.IsEnabled = true;
        }
    }
}
#pragma warning restore 0612
