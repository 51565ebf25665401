/*
 * Drives the app through a scripted Phone against the shared Backend fixture to check offline data
 * sets and the offline queues. The tests cover saving the near-me results as a named, encrypted
 * set, opening and deleting sets, and queuing check-ins and own-field edits offline so they are
 * sent after reconnecting. Every test begins with Start, which signs in and wipes the open set and
 * the Offline* files, and Dispose resets the open set, the sign-in flag and network access before
 * the next test in the "Phone" collection. App state is read on the phone through Read, and
 * backend state through plain HttpClient calls.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using BelteNex.Helpers;
using BelteNex.Offline;
using BelteNex.PhoneStandIn;
using BelteNex.Services.Data;
using BelteNex.Services.ModelClasses;
using BelteNex.Services.Models;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xunit;

namespace BelteNex.Tests
{
    /// <summary>Issue 14: offline data sets, offline check-ins and own-field edits, sync on reconnect.</summary>
    [Collection("Phone")]
    public class OfflineDataTests : IClassFixture<Backend>, IDisposable
    {
        /// <summary>
        /// Shared by every test of this class through IClassFixture; its Url is the base for the
        /// HTTP checks against the backend.
        /// </summary>
        readonly Backend _backend;

        public OfflineDataTests(Backend backend) { _backend = backend; }

        /// <summary>
        /// The next test must not inherit the open set (a static) or an offline phone. Signed out
        /// first, so going online runs no reconnect sync.
        /// </summary>
        public void Dispose() => Phone.Current?.Do(() =>
        {
            // Runs only when Phone.Current is not null, so a test that never started a phone skips
            // the whole reset.
            CentralDataManager.Instance.OfflineData.CurrentOfflineData = null;
            CentralDataManager.Instance.SettingsData.HasSignedIn = false;
            Connectivity.SetNetworkAccess(NetworkAccess.Internet);
        });

        /// <summary>
        /// Signs in, lets the app run 6 s, then clears the open set and deletes each file in the
        /// data folder whose name starts with "Offline", so a set or queued item from an earlier
        /// test cannot be read back.
        /// </summary>
        static Phone Start()
        {
            var phone = SignedIn.Start();
            phone.Run("wait 6000");
            phone.Do(() =>
            {
                CentralDataManager.Instance.OfflineData.CurrentOfflineData = null;
                // The "Offline*" pattern covers OfflineFullData.txt, which the first test reads
                // directly.
                foreach (var file in Directory.GetFiles(Phone.DataFolder, "Offline*"))
                    File.Delete(file);
            });
            return phone;
        }

        /// <summary>
        /// Needs a signed-in phone on the main page; returns the screen after btnSave so callers
        /// can check the toast.
        /// </summary>
        static string SaveNearMeAs(Phone phone, string name)
        {
            phone.Run("tap nearMeStack");
            phone.Run("tap btnMenuMain");
            phone.Run("tap stackStoreList");
            phone.Run("tap download");
            phone.Run("type entrySavedQueryName " + name);
            return phone.Run("tap btnSave");
        }

        /// <summary>
        /// Assumes a store details page is open, because StoreMenuList belongs to that page.
        /// </summary>
        static string CheckIn(Phone phone, string comment)
        {
            phone.Run("tap StoreMenuList");
            phone.Run("tap ID_StoreCheckIn");
            phone.Run("type CommentBox " + comment);
            return phone.Run("tap btnOS_Save");
        }

        /// <summary>
        /// Do runs the delegate on the phone and the captured local carries the result back; it
        /// stays default if the delegate never runs.
        /// </summary>
        static T Read<T>(Phone phone, Func<T> read)
        {
            T value = default;
            phone.Do(() => value = read());
            return value;
        }

        /// <summary>
        /// Blocks on .Result and returns the raw JSON history of store 1000001, which the reconnect
        /// tests search for their comments.
        /// </summary>
        string History() => new HttpClient().GetStringAsync(_backend.Url + "/tdapi/Checkins/CheckinHistoryByStore/1000001").Result;

        [Fact]
        public void SaveResultsOfflineStoresTheEncryptedSetAndTheOfflineDataPageListsIt()
        {
            var phone = Start();
            phone.Run("tap btnMenuMain");
            // Before any save the offline page shows its empty message, which proves Start left no
            // set behind.
            Assert.Contains("stackData Label \"No offline data saved\"", phone.Run("tap stackOffline"));
            phone.Run("tap btnNoMenuBack");
            phone.Run("tap nearMeStack");
            phone.Run("tap btnMenuMain");
            phone.Run("tap stackStoreList");
            phone.Run("tap download");
            // Saving without a name shows a prompt, which must be answered OK before the name can
            // be typed.
            Assert.Contains("Please enter a name", phone.Run("tap btnSave"));
            phone.Run("answer OK");
            phone.Run("type entrySavedQueryName Vienna");

            var screen = phone.Run("tap btnSave");

            Assert.Contains("TOAST: Saved successfully", screen);
            Assert.DoesNotContain("popup", screen);
            // Assert.Single fails if the save wrote more than one set.
            var set = Assert.Single(Read(phone, OfflineFunctions.GetFullOfflineData));
            Assert.Equal(16, set.OfflineResultList.Count);
            Assert.Contains(set.OfflineStoreDetailsList, d => d.TDLinx == "1000001" && d.LegalName == "Billa Stern GmbH");
            // The store name is present in the decoded set but absent from the file text, so the
            // set is not stored as readable text.
            Assert.DoesNotContain("Billa", File.ReadAllText(Path.Combine(Phone.DataFolder, "OfflineFullData.txt")));
            phone.Run("tap StoreListbtnBack");
            phone.Run("tap btnMenuMain");
            // A row reads the set name, a pipe, then a date of two digits, a three-letter month
            // and a four-digit year followed by " at ".
            Assert.Matches("row \"Vienna \\| .*\\d\\d \\w{3} \\d{4} at ", phone.Run("tap stackOffline"));
        }

        [Fact]
        public void AnOpenSetShowsItsStoresInTheListOnTheMapAndItsDetailsWhileOffline()
        {
            var phone = Start();
            SaveNearMeAs(phone, "Vienna");
            phone.Run("tap StoreListbtnBack");
            // The set is opened only after going offline, so the list, map and details below come
            // from the saved set and not from the backend.
            phone.Run("offline");
            phone.Run("tap btnMenuMain");
            phone.Run("tap stackOffline");

            Assert.Contains("row \"Billa Stern | 0.91 | 1000001", phone.Run("tap Vienna"));
            var map = phone.Run("tap map");
            Assert.Contains("mapStores BelteNexMap", map);
            Assert.Contains("TDLinx 1000001 store \"Billa Stern\"", map);
            var details = phone.Run("tap Billa Stern");
            Assert.Contains("lblName Label \"Billa Stern GmbH\"", details);
            Assert.Contains("Manager: Lukas Pichler", details);
        }

        [Fact]
        public void DeletingASetAsksAndKeepsTheSetsOfOtherCountries()
        {
            var phone = Start();
            phone.Do(() =>
            {
                var here = MySettings.TDUserSettingsData;
                // A JSON round-trip makes a separate copy of the settings, so setting countryVal
                // on it leaves the current user's settings unchanged.
                var there = JsonConvert.DeserializeObject<SettingsResponse>(JsonConvert.SerializeObject(here));
                there.countryVal = "DE";
                OfflineFunctions.AddFullOfflineData(new ObservableCollection<FullOfflineData>
                {
                    new FullOfflineData { OfflineSavedName = "Munich", SavedDateTime = DateTime.Now, SettingsDetails = there },
                    new FullOfflineData { OfflineSavedName = "Vienna", SavedDateTime = DateTime.Now, SettingsDetails = here },
                });
            });
            phone.Run("tap btnMenuMain");
            var page = phone.Run("tap stackOffline");
            Assert.Contains("Vienna", page);
            // The page lists only sets whose settings country matches the current one; the set
            // marked "DE" is hidden.
            Assert.DoesNotContain("Munich", page);

            // Takes the element number the screen prints before the delete icon; with one visible
            // set there is one icon to match.
            var delete = Regex.Match(page, @"(\d+)\.\s+Image ic_delete\.png").Groups[1].Value;
            Assert.Contains("Vienna", phone.Run("tap " + delete));
            // The confirmation names the set, and after Yes the page no longer lists it.
            Assert.DoesNotContain("Vienna", phone.Run("answer Yes"));

            // Deletion removed only the visible set; the hidden set of the other country is still
            // stored.
            Assert.Equal("Munich", Assert.Single(Read(phone, OfflineFunctions.GetFullOfflineData)).OfflineSavedName);
        }

        [Fact]
        public void CheckInsAndOwnFieldEditsMadeOfflineAreAllKeptAndSentOnReconnect()
        {
            var phone = Start();
            phone.Run("tap nearMeStack");
            phone.Run("tap btnMenuMain");
            phone.Run("tap stackStoreList");
            phone.Run("tap Billa Stern");
            // The store page is opened while online, and only the check-ins and edits happen
            // offline.
            phone.Run("offline");
            Assert.Contains("TOAST: Checked in successfully", CheckIn(phone, "first offline visit"));
            CheckIn(phone, "second offline visit");
            phone.Run("tap StoreMenuList");
            phone.Run("tap EditOwnData");
            phone.Run("type 19 7");
            Assert.Contains("TOAST: Saved successfully", phone.Run("tap btnOS_Save"));
            phone.Run("tap StoreMenuList");
            phone.Run("tap EditOwnData");
            phone.Run("type 13 Shelf cleaned");
            phone.Run("type 19 7");
            phone.Run("tap btnOS_Save");
            // Each offline action is queued as its own entry; two check-ins give two entries, and
            // two edits of the same store give two entries.
            Assert.Equal(2, Read(phone, OfflineFunctions.GetOfflineCheckInDetails).Count);
            Assert.Equal(2, Read(phone, OfflineFunctions.GetOfflineOwnData).Count);

            Assert.Contains("TOAST: You are online", phone.Run("online"));
            // Going online starts the reconnect sync; the wait gives it time to post every queued
            // item.
            phone.Run("wait 8000");

            Assert.Contains("first offline visit", History());
            Assert.Contains("second offline visit", History());
            var details = new HttpClient().PostAsync(_backend.Url + "/tdapi/Details/V1/Details?ids=1000001", null).Result.Content.ReadAsStringAsync().Result;
            // ToDictionary throws if two OwnData entries share a ColDesc.
            var own = Newtonsoft.Json.Linq.JArray.Parse(details)[0]["OwnData"].ToDictionary(o => (string)o["ColDesc"], o => (string)o["ColValue"]);
            // Each edit posts all its fields and the posts may arrive in either order; both set this one.
            Assert.Equal("7", own["Shelf meters"]);
            // After sending, both queues are empty, so nothing would be sent twice.
            Assert.Empty(Read(phone, OfflineFunctions.GetOfflineCheckInDetails));
            Assert.Empty(Read(phone, OfflineFunctions.GetOfflineOwnData));
        }

        [Fact]
        public void ACheckInKeptInTheOpenSetIsSentOnceOverTwoReconnects()
        {
            var phone = Start();
            SaveNearMeAs(phone, "Vienna");
            phone.Run("tap StoreListbtnBack");
            phone.Run("offline");
            phone.Run("tap btnMenuMain");
            phone.Run("tap stackOffline");
            phone.Run("tap Vienna");
            phone.Run("tap Billa Stern");
            CheckIn(phone, "set visit one");
            // A check-in made inside an open set is kept in that set's Offlinecheckin list.
            Assert.Single(Read(phone, OfflineFunctions.GetFullOfflineData).Single().Offlinecheckin);
            phone.Run("online");
            phone.Run("wait 8000");
            phone.Run("offline");
            CheckIn(phone, "set visit two");
            phone.Run("online");
            phone.Run("wait 8000");

            var remarks = Newtonsoft.Json.Linq.JArray.Parse(History()).Select(c => (string)c["Remark"]).ToList();
            // Assert.Single with a value fails if the history holds that remark twice, which would
            // mean the second reconnect resent the first check-in.
            Assert.Single(remarks, "set visit one");
            Assert.Single(remarks, "set visit two");
            // After the sync the set's Offlinecheckin list is null, not an empty list.
            Assert.Null(Read(phone, OfflineFunctions.GetFullOfflineData).Single().Offlinecheckin);
        }

        /// <summary>Linz: store 1000036's details carry no TDLinx value, so its result row has no details entry.</summary>
        [Fact]
        public void ASetWhoseRowHasNoDownloadedDetailsIsStillSaved()
        {
            var phone = Start();
            // The long press moves the search point, so the near-me results come from around that
            // position.
            phone.Run("longpress 48.2950 14.2700");

            var screen = SaveNearMeAs(phone, "Linz");

            Assert.Contains("TOAST: Saved successfully", screen);
            // No loader is left on the screen, so the save finished instead of hanging on the row
            // without details.
            Assert.DoesNotContain("TDLoader", screen);
            var set = Assert.Single(Read(phone, OfflineFunctions.GetFullOfflineData));
            // The row is kept in the set with a null base64String.
            Assert.Contains(set.OfflineResultList, r => r.TDLInx == "1000036" && r.base64String == null);
        }

        /// <summary>BP Wiedner (1000030) has no photo (null).</summary>
        [Fact]
        public void ASetWithAShopWithoutPhotoIsSaved()
        {
            var phone = Start();
            // As in the Linz test, the long press picks the position the results are taken from.
            phone.Run("longpress 48.1550 16.4225");

            var screen = SaveNearMeAs(phone, "Wiedner");

            Assert.Contains("TOAST: Saved successfully", screen);
            var set = Assert.Single(Read(phone, OfflineFunctions.GetFullOfflineData));
            // A missing photo is stored as an empty PhotoURL and an empty ImagesLatest list.
            Assert.Contains(set.OfflineStoreDetailsList, d => d.TDLinx == "1000030" && d.PhotoURL == "" && d.ImagesLatest.Count == 0);
        }
    }
}
