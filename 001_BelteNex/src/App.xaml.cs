/*
 * Sets up the Xamarin.Forms application and drives its online/offline behaviour. The constructor
 * subscribes to connectivity, unhandled-exception and page-appearing events, passes the platform
 * and property-store hooks to the shared Globals, and opens a sign-in page inside a navigation
 * page. OnStart runs a five-second timer that signs the user out once the saved last API-call time
 * is more than 20 minutes old. Connectivity changes show a loader, start offline data sync and
 * show an online message when internet returns while signed in, and show an offline message and
 * clear the session when it is lost. The static HasInternet flag is shared by the connectivity
 * handler and the status-label helpers.
 */
using Plugin.GoogleAnalytics;
using Rg.Plugins.Popup.Services;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using BelteNex.Helpers;
using BelteNex.Offline;
using BelteNex.Popup;
using BelteNex.Services;
using BelteNex.Services.Data;
using BelteNex.Services.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using static Microsoft.AppCenter.Analytics.Analytics;
using static Microsoft.AppCenter.Crashes.Crashes;

namespace BelteNex
{
    public partial class App : Application
    {
        /// <summary>
        /// Flipped to true by the connectivity handler only when it was false, so repeated online
        /// events while already online do not start another sync.
        /// </summary>
        public static bool HasInternet { get; set; }
        public static bool SuccessLogin { get; set; }
        /// <summary>
        /// Started on start and resume, reset on sleep and restarted after a timed sign-out.
        /// </summary>
        static Stopwatch stopWatch = new Stopwatch();

        private static Label labelScreen;
        public static double ScreenHeight { get; set; }
        public static double ScreenWidth { get; set; }

        public TDPageNames NextPageName { get; set; }
        private static Page currentPage;

        /// <summary>
        /// Created on the first page appearance; the exception handler reads its navigation stack
        /// for the page name it logs.
        /// </summary>
        private NavigationManager AppNavigator;

        /// <summary>
        /// Refreshed by the five-second timer; exceptions are reported to analytics and the logger
        /// only when the last check found internet.
        /// </summary>
        private bool hasOnline;

        [Obsolete]
        public App()
        {
            InitializeComponent();

            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
            PageAppearing += OnPageAppearing;

            // These hooks let the services layer read, write and persist application properties
            // and check the platform through Globals.
            BelteNex.Services.Models.Globals.RuntimePlatform = Device.RuntimePlatform;
            BelteNex.Services.Models.Globals.ApplicationProperties = Xamarin.Forms.Application.Current.Properties;
            BelteNex.Services.Models.Globals.SavePropertiesAsync = async () => { await Xamarin.Forms.Application.Current.SavePropertiesAsync(); };

            MainPage = new NavigationPage(new SignInPage());
        }

        private void OnUnhandledException(object sender, System.UnhandledExceptionEventArgs e)
        {
            if (hasOnline)
            {
                GoogleAnalytics.Current.Tracker.SendException(((System.Exception)e.ExceptionObject).Message, e.IsTerminating);
                System.Exception exception = e.ExceptionObject as System.Exception;
                // LastOrDefault takes the top page of the stack, and the null-conditional call
                // yields null when the stack is empty.
                Services.Logger.Log(AppNavigator.NavigationStack.LastOrDefault()?.ToString(), string.Empty, exception.StackTrace, exception.Message, LogType.DART_ERROR);
            }
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
        }

        [Obsolete("Ignore this message!", false)]
        protected override void OnStart()
        {
            // Handle when your app starts

            Microsoft.AppCenter.AppCenter.Start("android={Your Android App secret here};" +
                                   "uwp={Your UWP App secret here};" +
                                   "ios={Your iOS App secret here}",
                                    typeof(Microsoft.AppCenter.Analytics.Analytics),
                                    typeof(Microsoft.AppCenter.Crashes.Crashes));

            if (!stopWatch.IsRunning)
            {
                stopWatch.Start();
            }

            // Returning true keeps the timer repeating. For example, if the saved time is 10:00
            // and a tick runs at 10:21 while signed in, the gap is 21 minutes, which is over 20,
            // so the user is signed out.
            Device.StartTimer(new TimeSpan(0, 0, 5), () =>
            {
                hasOnline = CheckIfInternet();
                if (hasOnline)
                {
                    DateTime sessionStartTime = CentralDataManager.Instance.SettingsData.GetLastAPICallTime();

                    var timeDiff = DateTime.Now.Subtract(sessionStartTime);
                    // Any gap of more than 20 minutes in total signs out.
                    if (timeDiff.TotalMinutes > 20 && CentralDataManager.Instance.SettingsData.HasSignedIn)
                    {
                        DoLogoutAsync();
                        stopWatch.Restart();
                    }
                }
                return true;
            });

        }

        /// <summary>
        /// Saving the current time here means a resume after more than 20 minutes away is caught by
        /// the next timer tick.
        /// </summary>
        async protected override void OnSleep()
        {
            // Handle when your app sleeps
            CentralDataManager.Instance.SettingsData.SaveLastAPICallTime(DateTime.Now);
            stopWatch.Reset();
        }

        async protected override void OnResume()
        {
            // Handle when your app resumes
            stopWatch.Start();
        }

        private void OnPageAppearing(object sender, Page page)
        {
            if (AppNavigator == null)
            {
                AppNavigator = new NavigationManager();
            }
        }

        /// <summary>
        /// HasInternet is set to false before the check, so the red recolouring in
        /// CheckIfInternetOverTime never fires on this first call. An offline start leaves the
        /// label visible with its existing colour.
        /// </summary>
        public static void StartCheckifOnline(Label label, Page page)
        {
            labelScreen = label;
            labelScreen.IsVisible = true;
            HasInternet = false;
            currentPage = page;
            CheckIfInternetOverTime();
        }

        private static void CheckIfInternetOverTime()
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                // The label turns red only on a change from online to offline.
                if (HasInternet)
                {
                    HasInternet = false;
                    labelScreen.IsVisible = true;
                    labelScreen.BackgroundColor = Color.Red;
                }
            }
            else
            {
                HasInternet = true;
                labelScreen.IsVisible = true;
                labelScreen.BackgroundColor = Color.FromHex("#00F000");
            }

        }

        public static bool CheckIfInternet()
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                return false;
            }
            return true;

        }


        [Obsolete("Ignore this message!", false)]
        async void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            try
            {  
                // Every connectivity change resets the saved-queries flag and sends RefreshPage
                // before network access is examined.
                CentralDataManager.Instance.SettingsData.SaveClickedSavedQueries(false);
                MessagingCenter.Send(this, "RefreshPage");
                var access = Connectivity.NetworkAccess;
                if (!HasInternet && access == NetworkAccess.Internet)
                {
                    HasInternet = true;
                    if (CentralDataManager.Instance.SettingsData.HasSignedIn)
                    {
                        // The loader stays up through the whole reconnect sequence. On iOS the
                        // alert is pushed and then removed with PopAsync, which pops only the
                        // alert. PopAllAsync clears the loader after the final five-second wait,
                        // about nine seconds in total on iOS.
                        await PopupNavigation.PushAsync(new TDLoader(), true);
                        ServiceFactory.CreateOfflineDataSyncService().InitSync();

                        await Task.Delay(3000);

                        if (Device.RuntimePlatform == "iOS")
                        {
                            await PopupNavigation.PushAsync(new iOSAlertPopup(AppResources.online), true);
                            await Task.Delay(1000);
                            await PopupNavigation.PopAsync(true);
                        }

                        DependencyService.Get<IToastMessage>().ShowLongAlert(AppResources.online);
                        OfflineFunctions.InitSync();

                        await Task.Delay(5000);
                        await PopupNavigation.PopAllAsync(true);
                    }                    
                }
                else if (access != NetworkAccess.Internet)
                {
                    // This branch runs on any event without internet, even when HasInternet was
                    // already false.
                    MessagingCenter.Unsubscribe<App>(this, "RefreshPage");

                    if (Device.RuntimePlatform == "iOS")
                    {
                        await PopupNavigation.PushAsync(new iOSAlertPopup(AppResources.offline), true);
                        await Task.Delay(1000);
                        await PopupNavigation.PopAllAsync(true);
                    }

                    DependencyService.Get<IToastMessage>().ShowLongAlert(AppResources.offline);
                    HasInternet = false;

                    MySettings.ClearSession();
                }
            }
            catch (Exception ex)
            {
                // Failures in the handler are only written to the console.
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Central data and the session are cleared before navigation signs out, and any open
        /// popups are then removed.
        /// </summary>
        [Obsolete("Ignore this message!", false)]
        public static async Task DoLogoutAsync()
        {
            CentralDataManager.ClearCentralData();
            MySettings.ClearSession();
            await NavigationManager.Instance.SignOutApp(true);

            await PopupNavigation.PopAllAsync(true);
        }
        public void ShowToast(string message)
        {
            DependencyService.Get<IToastMessage>().ShowLongAlert(message);
        }
    }
}
