/*
 * Drives the sign-in screen. The constructor colours a status bar by connectivity, builds an
 * OS/version string and device ID for the AuthViewModel, applies any stored language, and
 * subscribes to "RefreshPage" to recolour the bar. A button tap checks location permission, then
 * runs the email check, the password check and model.SignIn() in that order. The result comes back
 * through the model's "Status" property change. Success loads app data when online and replaces
 * this page with MainPage; failure turns the model's reason text into a localized message.
 */
using System;
using BelteNex.Controls;
using BelteNex.Offline;
using BelteNex.Popup;
using BelteNex.Services;
using BelteNex.Services.Data;
using BelteNex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using System.ComponentModel;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Plugin.DeviceInfo;
using Plugin.Multilingual;

namespace BelteNex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignInPage : ContentPage
    {
        /// <summary>
        /// Carries the credentials, device info, busy/failed flags and sign-in result; the page
        /// listens to its PropertyChanged before each SignIn call.
        /// </summary>
        AuthViewModel model;
        private bool isValid = true;
        private bool _canClose = true;
        /// <summary>
        /// Read at construction and again on each "RefreshPage" message; decides the model's
        /// IsOffline flag and whether data loading and sync run after a successful sign-in.
        /// </summary>
        private bool isOnline;
        /// <summary>
        /// Stays empty unless the platform is Android or iOS, e.g.
        /// "android-&lt;AppVersion&gt;|&lt;VersionNumber&gt;".
        /// </summary>
        string osVersion = string.Empty;
        string deviceID = string.Empty;
        private ActivityIndicator _busyIndicator;
        private TDLoader tDLoader;
        public SignInPage()
        {
            // InitializeComponent has to run before Init, because Init passes stackToolbarColor, a
            // XAML element that exists only after this call.
            InitializeComponent();
            Init();

            tDLoader = new Popup.TDLoader();
            //Check if network is connected..
            isOnline = App.CheckIfInternet();

            NavigationPage.SetHasNavigationBar(this, false);
            this._busyIndicator = new ActivityIndicator();
            this._busyIndicator.Color = Color.CadetBlue;
            _busyIndicator.VerticalOptions = LayoutOptions.Center;

            // Green means online and red means offline; the RefreshPage handler below repeats the
            // same rule.
            if (isOnline)
            {
                stackToolbarColor.BackgroundColor = Color.FromHex("#00F000");
            }
            else
            {
                stackToolbarColor.BackgroundColor = Color.Red;
            }
            if (Device.RuntimePlatform == "Android")
            {
                osVersion = "android" + "-" + CrossDeviceInfo.Current.AppVersion + "|" + CrossDeviceInfo.Current.VersionNumber;
                deviceID = CrossDeviceInfo.Current.Id;
            }
            else if (Device.RuntimePlatform == "iOS")
            {
                osVersion = "iOS" +"-" + CrossDeviceInfo.Current.AppVersion + "|" + CrossDeviceInfo.Current.VersionNumber;
                deviceID = CrossDeviceInfo.Current.Id;
            }

            // The stored short culture code is applied before the resource strings are read below,
            // so those texts come out in that language. An unknown culture name throws, is logged,
            // and leaves the current culture unchanged.
            if (Application.Current != null && Application.Current.Properties.ContainsKey("CurrentLanguageShort"))
            {
                try
                {
                    var currCulture = Application.Current.Properties["CurrentLanguageShort"].ToString();
                    CrossMultilingual.Current.CurrentCultureInfo = new System.Globalization.CultureInfo(currCulture);
                    AppResources.Culture = CrossMultilingual.Current.CurrentCultureInfo;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }

            }

            id_CheckBox.Text = AppResources.remember;
            uPEntry.Placeholder = AppResources.P_Secret;
            emailEntry.Placeholder = AppResources.emailid;
            signInbtn.Text = AppResources.login;
            // OsVersion and DeviceId are set before the model becomes the BindingContext.
            model = new AuthViewModel();
            model.OsVersion = osVersion;
            model.DeviceId = deviceID;
            BindingContext = model;
            emailEntry.TextChanged += EmailEntry_TextChanged;
            uPEntry.TextChanged += uPEntry_TextChanged;
            emailEntry.Focused += EmailEntry_Focused;
            uPEntry.Focused += uPEntry_Focused;
            Services.Data.CentralDataManager.Instance.ShopsData.savePageName("SignInPage");
            downloadImage.Source = ImageService.GetFromDisk("Logo.png");
            // Each "RefreshPage" message from App re-checks connectivity and updates both the bar
            // colour and isOnline, which the next sign-in then uses.
            MessagingCenter.Subscribe<App>(this, "RefreshPage", async (sender) =>
            {
                //Check if network is connected..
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

        }
        /// <summary>
        /// Focusing either entry shows its icon even while the entry is still empty.
        /// </summary>
        void uPEntry_Focused(object sender, FocusEventArgs e)
        {
            this.uPErrorIcon.IsVisible = true;
        }
        void EmailEntry_Focused(object sender, FocusEventArgs e)
        {
            this.emailErrorIcon.IsVisible = true;
        }
        void OnTapGesturePasswordTapped(object sender, System.EventArgs e)
        {
            this.uPEntry.Text = "";
        }
        void OnTapGestureEmailTapped(object sender, System.EventArgs e)
        {
            this.emailEntry.Text = "";
        }
        void Init()
        {
            App.StartCheckifOnline(stackToolbarColor, this);
        }

        /// <summary>
        /// Any text other than "", including null, shows the icon and clears the previous failure
        /// reason; only an empty string hides it.
        /// </summary>
        void uPEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (uPEntry.Text != "")
            {
                uPErrorIcon.IsVisible = true;
                model.ReasonText = "";
            }
            else
            {
                uPErrorIcon.IsVisible = false;
            }

        }

        void EmailEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (emailEntry.Text != "")
            {
                emailErrorIcon.IsVisible = true;
                model.ReasonText = "";
            }
            else
            {
                emailErrorIcon.IsVisible = false;
            }

        }
        /// <summary>
        /// Without location permission, the tap only requests it and returns. Otherwise it shows
        /// the loader, marks the model offline when there is no connection, disables the button,
        /// and runs the checks after a 200 ms delay.
        /// </summary>
        [Obsolete("Ignore this message!")]
        async void signInBtnClicked(object sender, EventArgs e)
        {

            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Location);
            if (status != PermissionStatus.Granted)
            {
                await Permissions(status);
            }
            else
            {
                VibrationFeature.Vibrate();
                this.lblreason.Text = "";
                await NavigationManager.Instance.ShowLoader();
                model.IsOffline = !isOnline;
                Services.Data.CentralDataManager.Instance.ShopsData.savePageName("Signin");
                // The button stays disabled until a null check fails or Model_PropertyChanged
                // handles the Status change.
                await signInbtn.FadeTo(0.3); signInbtn.IsEnabled = false; isValid = true; model.IsBusy = true;
                try
                {
                    // displayAffect awaits the lambda, so an exception in the null checks, the
                    // loader calls or the sign-in call reaches the catch below.
                    await displayAffect(200, async () =>
                    {
                        await signInbtn.FadeTo(1);
                        await EmailNullCheck();
                    });

                }
                catch (Exception ex)
                {
                    // Only exceptions raised before SignIn returns land here; results that arrive
                    // later are handled in Model_PropertyChanged.
                    lblreason.Text = AppResources.loginFailure;
                    Console.WriteLine(ex.Message);
                }
            }

        }
        /// <summary>
        /// Runs only after the email check passes. An empty or null secret resets the busy state,
        /// shows the mandatory message, re-enables the button and stops the loader. Removing the
        /// handler before adding it keeps exactly one subscription however many times the user
        /// taps. SignIn is not awaited, so the result is picked up only through the Status change.
        /// </summary>
        [Obsolete("Ignore this message!")]
        private async Task PasswordNullCheck()
        {
            if (model.UserSecret == string.Empty || model.UserSecret == null)
            {
                model.IsBusy = false;
                model.Failed = true;
                lblreason.Text = AppResources.secp_mandatory;
                signInbtn.IsEnabled = true;
                await NavigationManager.Instance.StopLoader();
                return;
            }
            model.PropertyChanged -= Model_PropertyChanged;
            model.PropertyChanged += Model_PropertyChanged;
            model.SignIn();
        }
        /// <summary>
        /// The email is checked first, so a missing email is reported even when the password is
        /// missing too.
        /// </summary>
        [Obsolete("Ignore this message!")]
        private async Task EmailNullCheck()
        {

            if (model.EmailID == string.Empty || model.EmailID == null)
            {
                model.IsBusy = false;
                model.Failed = true;
                lblreason.Text = AppResources.username_mandatory;
                signInbtn.IsEnabled = true;
                await NavigationManager.Instance.StopLoader();
                return;
            }
            await PasswordNullCheck();

        }
        /// <summary>
        /// Reacts only to "Status". True navigates onward; a failure there sets a retry reason and
        /// stops the loader. False with IsBusy still set stops the loader and shows the mapped
        /// reason; false without IsBusy only stops the loader. The button is re-enabled for every
        /// Status change.
        /// </summary>
        [Obsolete("Ignore this message!")]
        async void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            if (e.PropertyName.Equals("Status"))
            {
                if (model.Status)
                {
                    try
                    {
                        await NavigationToNextPage();
                    }
                    catch (Exception ex)
                    {
                        model.ReasonText = "Failed to complete the Sign in, please retry!";
                        model.Failed = true;
                        model.IsBusy = false;

                        await NavigationManager.Instance.StopLoader();
                    }
                }
                else
                {
                    if (model.IsBusy)
                    {
                        await NavigationManager.Instance.StopLoader();
                        ValidationCheck();
                    }
                    else
                    {
                        await NavigationManager.Instance.StopLoader();
                    }
                }
                signInbtn.IsEnabled = true;
            }
        }
        /// <summary>
        /// Compares ReasonText against exact English texts and shows the matching localized
        /// message. Text that matches none of them leaves lblreason as it was. The server-error
        /// text is shown as is, untranslated.
        /// </summary>
        private void ValidationCheck()
        {
            if (model.ReasonText == "Wrong Login credentials")
            {
                this.lblreason.Text = AppResources.incorrectDetails;
            }
            else if (model.ReasonText == "License not valid")
            {
                this.lblreason.Text = AppResources.Licence_Not_Valid;
            }
            else if (model.ReasonText == "Status not valid")
            {
                this.lblreason.Text = AppResources.loginFailure;
            }
            else if (model.ReasonText == "Another session on a different mobile device is registered")
            {
                this.lblreason.Text = AppResources.login_conflict_msg;
            }
            else if (model.ReasonText == "No License for TD Mobile")
            {
                this.lblreason.Text = AppResources.No_License_BelteNex;
            }
            else if (model.ReasonText == "Login Success")
            {
                this.lblreason.Text = AppResources.login_success;
            }
            else if (model.ReasonText == "Server error, Please retry!")
            {
                this.lblreason.Text = "Server error, Please retry!";
            }
        }
        /// <summary>
        /// HasSignedIn is set first. When online, LoadAppData is started without awaiting it, a
        /// fixed 5-second wait follows, then the stored culture is reapplied and sync starts.
        /// Inserting MainPage below this page and popping removes SignInPage from the stack, so
        /// Back from MainPage does not return here.
        /// </summary>
        private async Task NavigationToNextPage()
        {

            Services.Data.CentralDataManager.Instance.SettingsData.HasSignedIn = true;

            if (isOnline)
            {

                ServiceFactory.CreateMasterDataService().LoadAppData();
                await Task.Delay(5000);

                if (Application.Current.Properties.ContainsKey("CurrentLanguageShort"))
                {
                    var currCulture = Application.Current.Properties["CurrentLanguageShort"].ToString();
                    CrossMultilingual.Current.CurrentCultureInfo = new System.Globalization.CultureInfo(currCulture);
                    AppResources.Culture = CrossMultilingual.Current.CurrentCultureInfo;
                }

                OfflineFunctions.InitSync();
            }

            Navigation.InsertPageBefore(new MainPage(), this);
            await Navigation.PopAsync();
        }
        /// <summary>
        /// Asks the user for the location permission that sign-in needs. The answer is kept by the
        /// platform; sign-in itself starts on the next tap.
        /// </summary>
        private async Task Permissions(PermissionStatus status)
        {
            await CrossPermissions.Current.RequestPermissionsAsync(Permission.Location);
        }
        /// <summary>
        /// Waits milsec milliseconds, then awaits the action, so any exception from the action
        /// reaches the caller.
        /// </summary>
        private async Task displayAffect(int milsec, Func<Task> actionToExecute)
        {
            await Task.Delay(milsec);
            await actionToExecute.Invoke();
        }
        /// <summary>
        /// Returning true marks the press as handled. The dialog is started without awaiting it,
        /// because this override must return synchronously.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (_canClose)
            {
                ShowExitDialog();
            }
            return _canClose; // true prevents the app from closing
        }
        private async Task ShowExitDialog()
        {
            // The alert is shown on the main thread; choosing yes ends the process with exit code
            // 0.
            Device.BeginInvokeOnMainThread(async () =>
            {

                var result = await DisplayAlert(AppResources.alert_msg, AppResources.exit_lbl, AppResources.yes, AppResources.no);
                if (result)
                    Environment.Exit(0);
            });

        }
        /// <summary>
        /// Shows a two-button alert. Whichever button is chosen, afterHideCallback runs first and
        /// afterHideCallback1 second; a null callback is skipped.
        /// </summary>
        public async Task ShowAlert(string title, string message, string buttonText, Action afterHideCallback1, string buttonText2, Action afterHideCallback)
        {
            await DisplayAlert(title, message, buttonText, buttonText2);
            afterHideCallback?.Invoke();
            afterHideCallback1?.Invoke();
        }
    }
}
