/*
 * Checks the app's session behaviour: sign-in validation, the exit prompt, menu navigation,
 * sign-out, idle sign-out, connectivity changes, the About documents, settings, remote error
 * logging, and the camera after going offline. Backend calls are proved by counting the Backend's
 * Log lines that contain a request text, taken once as a baseline before the action and again
 * afterwards, with Saw polling because a line may land a moment after the app's call. Most tests
 * start from SignedIn.Start. Some set private statics by reflection, and the exit test runs the
 * device as a separate process.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using BelteNex.Helpers;
using BelteNex.Offline;
using BelteNex.PhoneStandIn;
using BelteNex.Services;
using BelteNex.Services.Data;
using BelteNex.Services.ModelClasses;
using BelteNex.Services.Models;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xunit;

namespace BelteNex.Tests
{
    /// <summary>Issue 9: sign in and out, idle sign-out, network changes, menu, about, settings, error log.</summary>
    [Collection("Phone")]
    public class SessionTests : IClassFixture<Backend>
    {
        /// <summary>
        /// Shared by every test of this class through IClassFixture; its Log collects the lines the
        /// server prints.
        /// </summary>
        readonly Backend _backend;

        public SessionTests(Backend backend) { _backend = backend; }

        /// <summary>
        /// Counts matching log lines; a test stores this count before acting and passes it to Saw
        /// as the baseline.
        /// </summary>
        int Count(string text) => _backend.Log.Count(l => l.Contains(text));

        /// <summary>The server prints a line as a request arrives; the test reads its output a moment later.</summary>
        bool Saw(string text, int before = 0)
        {
            // Polls up to 40 times at 50 ms, about 2 s, until the count passes the baseline; with
            // before left at 0, any matching line counts.
            for (var i = 0; i < 40 && Count(text) <= before; i++)
                Thread.Sleep(50);
            return Count(text) > before;
        }

        /// <summary>
        /// The strip is a Label with empty text, so only its background colour tells online from
        /// offline.
        /// </summary>
        static string TopBarStrip(string colour) => "stackToolbarColor Label \"\" bg=" + colour;

        [Fact]
        public void SignInAsksForTheLocationChecksItsFieldsAndEndsOnTheLicenceRefusal()
        {
            var phone = PhoneCollection.StartPhone();
            // Denied location makes the first tap request the permission instead of checking the
            // fields.
            phone.Do(() => CrossPermissions.SetPermissionStatus(Permission.Location, PermissionStatus.Denied));
            var logins = Count("REQ: POST /tdapi/Users/Login");

            var screen = phone.Run("tap signInbtn");
            Assert.Contains("PERMISSION: the app asked for the location", screen);
            // That first tap shows no reason label; validation starts on the second tap.
            Assert.DoesNotContain("lblreason", screen);
            Assert.Contains("lblreason Label \"Email ID is required\"", phone.Run("tap signInbtn"));
            phone.Run("type emailEntry anna.berger@beltenex.example");
            Assert.Contains("lblreason Label \"Password is required\"", phone.Run("tap signInbtn"));
            // Neither failed check sent a Login request, so validation happens on the phone.
            Assert.Equal(logins, Count("REQ: POST /tdapi/Users/Login"));

            phone.Run("type uPEntry secret");
            Assert.Contains("lblreason Label \"No License for TD Mobile\"", phone.Run("tap signInbtn"));
            // Only the tap with both fields filled reaches the backend, which refuses the licence.
            Assert.True(Saw("REQ: POST /tdapi/Users/Login", logins));
        }

        [Fact]
        public void BackOnTheSignInScreenAsksToExitAndYesEndsTheProgram()
        {
            // Yes calls Environment.Exit, so the phone runs as its own program here.
            var start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "BelteNex.Device.dll") + "\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            // A folder keyed by the process id keeps this program's data apart from the in-process
            // phone's folder.
            start.Environment["BELTENEX_DATA"] = Path.Combine(Path.GetTempPath(), "beltenex-exit-" + Environment.ProcessId);
            using var program = Process.Start(start);
            // Script: back, refuse the exit, back again, accept it, then "show", which must never
            // run because the app exits first.
            program.StandardInput.Write("back\nanswer No\nback\nanswer Yes\nshow\n");
            program.StandardInput.Close();
            var output = program.StandardOutput.ReadToEnd();
            // ReadToEnd has already waited for the output to close; the 60 s limit catches a
            // program that never exits.
            Assert.True(program.WaitForExit(60000));

            Assert.Contains("ALERT: Alert / Do you want to exit the app?  [Yes] [No]", output);
            var afterNo = output.Substring(output.IndexOf("> answer No"));
            // After No the next screen is the sign-in page; carriage returns are removed so the
            // check works with either line ending.
            Assert.StartsWith("> answer No\n== SignInPage", afterNo.Replace("\r", ""));
            Assert.EndsWith("(the app ended the program)", output.TrimEnd());
            Assert.DoesNotContain("> show", output);
        }

        [Fact]
        public void MenuShowsTheUserAndItsRowsOpenTheirPages()
        {
            var phone = SignedIn.Start();

            Assert.Contains("lblUserName Label \"Anna Berger\"", phone.Run("tap btnMenuMain"));
            // Each tuple holds the menu row, the page heading it must open, and that page's back
            // button.
            var rows = new[]
            {
                ("stackOffline", "== OfflineDataPage", "btnNoMenuBack"),
                ("stackStoreList", "== ShopsNearMeListPage", "StoreListbtnBack"),
                ("hierrarchiesID", "== Hierarchies", "HierarchiesbtnBack"),
                ("notificationsID", "== NotificationHistoryByUser", "NotificationbtnBack"),
                ("settingsID", "== SettingsPage", "btnNoMenuBack"),
                ("stackAbout", "== AboutPage", "btnNoMenuBack"),
            };
            foreach (var (row, page, back) in rows)
            {
                Assert.Contains(page, phone.Run("tap " + row));
                Assert.StartsWith("== MainPage", phone.Run("tap " + back));
                // Back lands on MainPage with the menu closed, so it is reopened before the next
                // row.
                phone.Run("tap btnMenuMain");
            }
            // Logout first asks for confirmation in a popup.
            Assert.Contains("== popup Signout", phone.Run("tap Logout"));
        }

        [Fact]
        public void SignOutCallsTheBackendAndShowsTheSignInScreen()
        {
            var phone = SignedIn.Start();
            // Baseline for the Logout request the Yes below must add.
            var logouts = Count("REQ: POST /tdapi/Users/Logout");

            phone.Run("tap btnMenuMain");
            phone.Run("tap Logout");
            var screen = phone.Run("tap Yes");

            Assert.StartsWith("== SignInPage", screen);
            Assert.Contains("TOAST: Logged out successfully", screen);
            Assert.True(Saw("REQ: POST /tdapi/Users/Logout", logouts));
        }

        [Fact]
        public void MoreThanTwentyMinutesWithoutACallSignsOutWhateverTheHours()
        {
            var phone = SignedIn.Start();

            // The last call 1 h 25 min ago (set again each time, as the map page may still be loading).
            // The app checks every 5 seconds.
            var screen = phone.Show();
            // Up to 30 rounds of 500 ms, 15 s in all, which covers the app's 5 s check several
            // times.
            for (var i = 0; i < 30 && !screen.StartsWith("== SignInPage"); i++)
            {
                // 1 h 25 min ago is well over twenty minutes, so any check that reads this time
                // signs out.
                phone.Do(() => CentralDataManager.Instance.SettingsData.SaveLastAPICallTime(DateTime.Now.AddHours(-1).AddMinutes(-25)));
                screen = phone.Wait(500);
            }

            Assert.StartsWith("== SignInPage", screen);
        }

        [Fact]
        public void OfflineTurnsTheStripsRedAndClearsTheSessionOnlineSyncsAgain()
        {
            var phone = SignedIn.Start();
            phone.Do(() =>
            {
                // What a sign-in in this run left for the silent sign-in, a session cookie, and a check-in made offline.
                typeof(AuthService).GetField("_lastEmail", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, "anna.berger@beltenex.example");
                typeof(AuthService).GetField("_lastSecret", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, "secret");
                MySettings.Cookies = new List<TDCookie> { new TDCookie { Name = "session", Value = "1" } };
                // One queued check-in, which the reconnect must post as SaveCheckin.
                OfflineFunctions.AddOfflineCheckInData(new ObservableCollection<CheckinModel> { new CheckinModel("1000003", "offline", 48.2082, 16.3738, "Europe/Vienna", DateTime.Now) });
            });
            // Baselines so that Saw can prove a new Login and a new SaveCheckin after going
            // online.
            var logins = Count("REQ: POST /tdapi/Users/Login");
            var checkins = Count("REQ: POST /tdapi/Checkins/SaveCheckin");
            phone.Run("tap btnMenuMain");
            phone.Run("tap settingsID");

            var screen = phone.Run("offline");
            Assert.Contains(TopBarStrip("#FF0000"), screen);
            Assert.Contains("TOAST: You are offline", screen);
            // Going offline empties the cookie list at once.
            Assert.Empty(MySettings.Cookies);
            screen = phone.Run("tap btnNoMenuBack");
            Assert.StartsWith("== MainPage", screen);
            // The red strip also shows on the main page after leaving settings.
            Assert.Contains(TopBarStrip("#FF0000"), screen);

            screen = phone.Run("online");
            Assert.Contains(TopBarStrip("#00F000"), screen);
            Assert.Contains("TOAST: You are online", screen);
            // Online runs the silent sign-in with the stored email and secret, then sends the
            // queued check-in.
            Assert.True(Saw("REQ: POST /tdapi/Users/Login", logins));
            Assert.True(Saw("REQ: POST /tdapi/Checkins/SaveCheckin", checkins));
        }

        [Fact]
        public void AboutOpensTheDocumentsInTheSettingsLanguage()
        {
            var phone = SignedIn.Start();
            phone.Run("tap btnMenuMain");
            phone.Run("tap stackAbout");

            Assert.Contains("web: \"Privacy note BelteNex stores", phone.Run("tap PrivacyID"));
            phone.Run("tap btnNoMenuBack");
            Assert.Contains("web: \"Manual Tap Shops near me", phone.Run("tap UserManualID"));
            phone.Run("tap btnNoMenuBack");
            Assert.Contains("web: \"Imprint BelteNex Demo", phone.Run("tap ImpressumId"));
            // The imprint text is fetched from the backend in "en", the settings language.
            Assert.True(Saw("REQ: GET /tdapi/TDApiDoc/Impressum/en"));
            phone.Run("tap btnNoMenuBack");
            // Going offline on the About page turns its strip red as well.
            Assert.Contains(TopBarStrip("#FF0000"), phone.Run("offline"));
        }

        [Fact]
        public void SettingsCheckTheDistanceResetTheLegendAndSaveSignsOut()
        {
            var phone = SignedIn.Start();
            phone.Run("tap btnMenuMain");

            var screen = phone.Run("tap settingsID");
            Assert.Contains("CountryPicker CustomPicker \"Austria\" items: Austria | Germany | Switzerland", screen);
            Assert.Contains("LanguagePicker CustomPicker \"English\" items: German | English", screen);
            // Choosing Switzerland replaces the language list with German and French and selects
            // German.
            Assert.Contains("LanguagePicker CustomPicker \"German\" items: German | French", phone.Run("pick CountryPicker Switzerland"));
            phone.Run("pick CountryPicker Austria");
            // Country and language are set back, so the later save keeps the user's settings.
            phone.Run("pick LanguagePicker English");
            phone.Run("type DistanceText ");
            Assert.Contains("TOAST: Please enter a distance", phone.Run("tap lblSave"));
            // Zero is rejected as well as an empty field.
            phone.Run("type DistanceText 0");
            Assert.Contains("TOAST: Please enter a valid number", phone.Run("tap lblSave"));

            Assert.Contains("== LegendConfiguration", phone.Run("tap MappingStack"));
            phone.Run("tap Channel");
            phone.Run("tap SettingsLegendSave");
            // The legend now has a saved field, so the Reset button is shown black.
            Assert.Contains("BtnReset Button \"Reset\" bg=#000000", phone.Run("tap SettingsLegendbtnBack"));
            Assert.Contains("== LegendSelection", phone.Run("tap BtnEdit"));
            phone.Run("tap btnBack");
            Assert.Contains("TOAST: Legend field reset successfully", phone.Run("tap BtnReset"));
            // The reset posts an empty JSON string, the two URL-encoded quotes in the path.
            Assert.True(Saw("REQ: POST /tdapi/Settings/PutField4MapLegend/%22%22"));

            phone.Run("type DistanceText 10");
            screen = phone.Run("tap lblSave");
            // A valid save ends the session and returns to the sign-in page.
            Assert.StartsWith("== SignInPage", screen);
            Assert.Contains("TOAST: Settings saved successfully", screen);
            Assert.True(Saw("REQ: POST /tdapi/Settings/SetSettings"));
        }

        [Fact]
        public void AnUnhandledExceptionIsLoggedToTheBackend()
        {
            // 5.5 s covers one round of the app's 5 s check, which remote logging waits for.
            var phone = SignedIn.Start();
            // Remote logging waits for the app's 5-second check to have seen the internet.
            phone.Wait(5500);

            // What the runtime does with an exception nothing catches: it raises AppDomain.UnhandledException.
            var raise = (Delegate)typeof(AppContext).GetField("UnhandledException", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // Single fails unless exactly one subscriber belongs to the phone's App, so no other
            // subscriber is called.
            var handler = raise.GetInvocationList().Single(h => h.Target == phone.App);
            // isTerminating false; the handler runs on the phone, as it would on the app's thread.
            phone.Do(() => handler.DynamicInvoke(AppDomain.CurrentDomain, new UnhandledExceptionEventArgs(new InvalidOperationException("store list broke"), false)));

            Assert.True(Saw("store list broke"));
            // Last picks the newest matching line in case an earlier test logged the same text.
            var log = _backend.Log.Last(l => l.Contains("store list broke"));
            Assert.Contains("\"user\":\"anna.berger@beltenex.example\"", log);
            Assert.Contains("\"currentPage\":\"BelteNex.MainPage\"", log);
            Assert.Contains("\"logMessage\":\"DART_ERROR: store list broke\"", log);
        }

        [Fact]
        public void ACameraTapMadeOfflineLeavesTheCameraWorkingOnceOnline()
        {
            var phone = SignedIn.Start();
            phone.Run("tap btnMenuMain");
            phone.Run("tap notificationsID");
            // Counts the picture rows the notification shows before the offline camera tap.
            var pictures = System.Text.RegularExpressions.Regex.Matches(phone.Run("tap Kiosk Schottentor"), @"row ""\[img \(picture\)\]""").Count;
            phone.Run("offline");
            // The camera tap is made while offline; the test then checks that the camera still
            // works once online.
            phone.Run("tap cameraStack");
            phone.Run("online");

            var file = Path.Combine(Phone.DataFolder, "offline-shop.png");
            File.WriteAllBytes(file, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAgAAAAICAIAAABLbSncAAAAEUlEQVR4nGM4IaeBFTEMLQkAiE5DgcTIHLQAAAAASUVORK5CYII="));
            // The photo command makes this file the next picture the camera returns.
            phone.Run("photo " + file);
            var screen = phone.Run("tap cameraStack");
            // Exactly one new picture row proves the online tap worked despite the earlier offline
            // tap.
            Assert.Equal(pictures + 1, System.Text.RegularExpressions.Regex.Matches(screen, @"row ""\[img \(picture\)\]""").Count);
        }
    }
}
