/*
 * Drives a Phone through store screens with text commands such as tap, type, pick and longpress,
 * then checks the screen text, the toasts and the backend's request log. OpenStore is the shared
 * entry point: it signs in, opens the near-me list, taps a store by its TDLinx number and opens
 * that store's info panel. StoreTests share one Backend fixture. StoreSaveFailureTests gets its
 * own Backend so it can dispose it to make saves fail, then start a new one for the retry. Both
 * classes are in the Phone collection, so xUnit runs them one after another, never in parallel.
 */
using System;
using System.Linq;
using BelteNex.PhoneStandIn;
using Xunit;
using static BelteNex.Tests.PhoneCollection;

namespace BelteNex.Tests
{
    /// <summary>Issue 11: store details, store menu, check-in, histories, own fields, photos, hierarchy.</summary>
    [Collection("Phone")]
    public class StoreTests : IClassFixture<Backend>
    {
        /// <summary>
        /// The class fixture. The tests read its Log to check the requests the phone sent.
        /// </summary>
        readonly Backend _backend;

        /// <summary>
        /// xUnit creates one Backend per test class and passes it to each test instance.
        /// </summary>
        public StoreTests(Backend backend)
        {
            _backend = backend;
        }

        /// <summary>Signs in, waits for the map, then opens the store's details from its pin and the store panel.</summary>
        internal static Phone OpenStore(string tdLinx)
        {
            var phone = SignedIn.Start();
            // The near-me control must be on screen before it is tapped.
            Until(phone, "nearMeStack");
            phone.Run("tap nearMeStack");
            // The TDLinx number is also the name the list uses for the store, so it serves as the
            // tap target.
            phone.Run("tap " + tdLinx);
            phone.Run("tap stackStoreInfo");
            // Returns only after the details show this store's TDLinx line, so callers begin on a
            // loaded page.
            Until(phone, "TDLinx: " + tdLinx);
            return phone;
        }

        [Fact]
        public void StoreDetailsShowCategoriesAndPhotos()
        {
            var phone = OpenStore("1000016");

            var screen = phone.Show();
            Assert.Contains("== StoreDetailInfo", screen);
            Assert.Contains("lblName Label \"Penny Thaliastraße", screen);
            Assert.Contains("Label \"Sales\" bg=#333333", screen);
            Assert.Contains("Label \"Chain: Penny\"", screen);
            Assert.Contains("imgStore Image (picture)", screen);
            // Once the details are shown, no raw photo URL text and no loader may remain.
            Assert.DoesNotContain("Photo URL", screen);
            Assert.DoesNotContain("TDLoader", screen);

            screen = phone.Run("tap imgStore");
            Assert.Contains("== popup MultipleStoreImages", screen);
            // Splits the popup text into lines and counts the image rows: this store has exactly
            // two pictures.
            Assert.Equal(2, screen.Split('\n').Count(l => l.Contains("row \"[img (picture)]\"")));
        }

        [Fact]
        public void StoreMenuShowsTheRowsTheSettingsAndTheStoreAllow()
        {
            var phone = OpenStore("1000001");

            var screen = phone.Run("tap StoreMenuList");

            Assert.Contains("== popup StoreMenuItemPopUp", screen);
            Assert.Contains("lblAddNotification Label \"Add notification\"", screen);
            Assert.Contains("lblEditOwnData Label \"Edit own data\"", screen);
            Assert.Contains("Id_CheckIn Label \"Check-in\"", screen);
            Assert.Contains("CheckInHistory Label \"Check-in history\"", screen);
            // The store notification row must not be offered in this menu.
            Assert.DoesNotContain("lblStoreNotification", screen);
        }

        [Fact]
        public void CheckInHistoryOfTheStoreListsItsCheckIns()
        {
            var phone = OpenStore("1000001");
            phone.Run("tap StoreMenuList");
            phone.Run("tap checkinHistoryID");
            var screen = Until(phone, "row \"Anna Berger");

            Assert.Contains("== CheckInHistoryStory", screen);
            Assert.Contains("lblNoMenuTitle Label \"Check-in history\"", screen);
            // The expected time comes from a fixed +02:00 instant converted to the local zone, so
            // the test passes in any time zone. For example, 10:20+02:00 is 08:20 UTC, which reads
            // 09:20 on a UTC+1 machine.
            Assert.Contains("row \"Anna Berger | " + new DateTimeOffset(2025, 12, 2, 10, 20, 0, TimeSpan.FromHours(2)).ToLocalTime().ToString("dd.MM.yyyy HH:mm") + " | Monthly visit, shelf ok\"", screen);

            // Goes back to the map and opens store 1000007, which has no check-ins, to test the
            // empty case.
            phone.Run("tap btnNoMenuBack");
            phone.Run("tap StorebtnBack");
            phone.Run("tap 1000007");
            phone.Run("tap stackStoreInfo");
            Until(phone, "TDLinx: 1000007");
            phone.Run("tap StoreMenuList");
            phone.Run("tap checkinHistoryID");
            screen = Until(phone, "lb_nocheckin");
            Assert.Contains("lb_nocheckin Label \"No data found\"", screen);
            // With no check-ins, only the no-data label appears and there are no rows.
            Assert.DoesNotContain("row \"", screen);
        }

        [Fact]
        public void MyCheckInsListTheUsersCheckInsAndARowOpensItsStore()
        {
            var phone = SignedIn.Start();
            Until(phone, "prevCheckStack");

            phone.Run("tap prevCheckStack");
            var screen = Until(phone, "row \"");
            Assert.Contains("== CheckInHistoryByUser", screen);
            Assert.Contains("row \"Shell Post | ", screen);
            Assert.Contains("row \"Billa Stern | ", screen);
            // Cells in a row are joined by " | ". The match covers only the start of the visit
            // note.
            Assert.Contains("Street | : | Thaliastraße 140 | Monthly visi", screen);

            // A row has no name to tap, so the row's number is looked up in the Items listing.
            phone.Run("tap " + phone.Items().First(i => i.Line.Contains("row \"Billa Stern |")).Number);
            screen = Until(phone, "TDLinx: 1000001");
            // The history page stays on the navigation stack beneath the store details.
            Assert.Contains("[stack: MainPage > CheckInHistoryByUser > StoreDetailInfo]", screen);
            Assert.Contains("lblName Label \"Billa Stern GmbH\"", screen);
        }

        [Fact]
        public void EditOwnFieldsSavesAChangeAndTheDetailsShowIt()
        {
            var phone = OpenStore("1000001");
            phone.Run("tap StoreMenuList");

            var screen = phone.Run("tap EditOwnData");
            Assert.Contains("== EditOwnField", screen);
            Assert.Contains("row \"Visit note\"", screen);
            Assert.Contains("row \"Promotion running\"", screen);

            // Saving with no field changed only shows a toast and stays on the edit page.
            screen = phone.Run("tap btnOS_Save");
            Assert.Contains("TOAST: Nothing to update", screen);
            Assert.Contains("== EditOwnField", screen);

            // Types into item 13. The text typed there later appears as the Visit note.
            phone.Run("type 13 Back room full");
            phone.Run("tap btnOS_Save");
            screen = Until(phone, "Visit note: Back room full");

            // The success toast is read from the phone's toast list rather than from the screen
            // text returned by Until.
            Assert.Contains("Saved successfully", phone.Toasts);
            Assert.Contains("== StoreDetailInfo", screen);
            Assert.Contains("Label \"Own Data\" bg=#333333", screen);
            Assert.Contains("Label \"Visit note: Back room full\"", screen);
            Assert.DoesNotContain("TDLoader", screen);
        }

        [Fact]
        public void StoreHierarchyShowsTheChainAboveTheStoreAndItsPin()
        {
            var phone = OpenStore("1000001");

            phone.Run("tap btn_hierarchies");
            var screen = Until(phone, "Region North-West");

            Assert.Contains("== StoreHierrachiesInfo", screen);
            Assert.Contains("lblNoMenuTitle Label \"Hierarchies\"", screen);
            Assert.Contains("Label \"District 1170 Wien\"", screen);
            Assert.Contains("Label \"Billa Wien\"", screen);
            Assert.Contains("AddressFirst Label \"Billa Stern,Supermarket\"", screen);
            // The store's pin must sit at its coordinates, which use five decimal places.
            Assert.Contains("Pin \"drawable/hier_pin48\" at 48.21638,16.37352", screen);
        }

        [Fact]
        public void EditOwnFieldsPostsADatePickedAfterAChangedFieldAsADate()
        {
            var phone = OpenStore("1000007");
            phone.Run("tap StoreMenuList");
            phone.Run("tap EditOwnData");
            phone.Run("type 13 Call the manager");
            // Sets the first date picker on the page after a text field has changed, which is the
            // order this test covers.
            phone.Run("pick " + phone.Items().First(i => i.Kind == "DatePicker").Number + " 2026-03-15");

            phone.Run("tap btnOS_Save");
            Until(phone, "Next visit: 2026-03-15");

            // The logged own-fields post must carry the picked date as the plain value 2026-03-15.
            Assert.Contains(_backend.Log, l => l.StartsWith("OWN FIELDS: ") && l.Contains("\"value\":\"2026-03-15\""));
        }

        /// <summary>BP Wiedner has no photo (null).</summary>
        [Fact]
        public void AShopWithoutPhotoShowsItsDetailsWithoutAnImage()
        {
            var phone = SignedIn.Start();
            Until(phone, "nearMeStack");
            // The long press at these coordinates comes before the near-me tap, so store 1000030
            // can be tapped from the list.
            phone.Run("longpress 48.1550 16.4225");
            phone.Run("tap nearMeStack");
            phone.Run("tap 1000030");
            phone.Run("tap stackStoreInfo");

            var screen = Until(phone, "lblName Label \"BP Wiedner GmbH\"");
            Assert.Contains("Label \"Manager: Michael Leitner\"", screen);
            // A store with no photo shows neither an image control nor photo URL text, and raises
            // no error toast.
            Assert.DoesNotContain("imgStore Image", screen);
            Assert.DoesNotContain("Photo URL", screen);
            Assert.DoesNotContain("TOAST:", screen);
            // No photo is asked for at the pictures folder itself.
            Assert.DoesNotContain(_backend.Log, l => l.EndsWith("GET /pictures/"));
        }
    }

    /// <summary>
    /// Issue 11, jobs 3 and 6 when the backend does not answer: its own backend, which the test
    /// stops and starts again.
    /// </summary>
    [Collection("Phone")]
    public class StoreSaveFailureTests : IClassFixture<Backend>
    {
        /// <summary>
        /// This class has its own Backend so it can stop that backend without affecting the fixture
        /// StoreTests uses.
        /// </summary>
        readonly Backend _backend;

        public StoreSaveFailureTests(Backend backend)
        {
            _backend = backend;
        }

        [Fact]
        public void FailedSavesLeaveNoLoaderAndACheckInRetryClosesThePageOnce()
        {
            var phone = StoreTests.OpenStore("1000001");
            phone.Run("tap StoreMenuList");
            phone.Run("tap EditOwnData");
            phone.Run("type 13 Back room full");
            // Disposing the backend here makes the next save fail.
            _backend.Dispose();

            var screen = phone.Run("tap btnOS_Save");
            // A failed save shows the error toast, keeps the page open and leaves no loader
            // behind.
            Assert.Contains("TOAST: Something went wrong, please try again later", screen);
            Assert.Contains("== EditOwnField", screen);
            Assert.DoesNotContain("TDLoader", screen);

            phone.Run("tap btnBack");
            phone.Run("tap StoreMenuList");
            screen = phone.Run("tap ID_StoreCheckIn");
            // The check-in page opens with the latitude and longitude already filled in.
            Assert.Contains("LatitudeBox TDBorderedEntry \"48.2082\"", screen);
            Assert.Contains("LongitudeBox TDBorderedEntry \"16.3738\"", screen);
            phone.Run("type CommentBox Shelf refilled");
            screen = phone.Run("tap btnOS_Save");
            Assert.Contains("TOAST: Something went wrong, please try again later", screen);
            Assert.Contains("== CheckIn", screen);
            Assert.DoesNotContain("TDLoader", screen);

            // A new Backend takes over for the retry. It is disposed when the using block ends.
            using (new Backend())
            {
                phone.Run("tap btnOS_Save");
                screen = Until(phone, "lblName");
                Assert.Contains("[stack: MainPage > StoreDetailInfo] ==", screen);
                // Exactly one success toast must appear, which shows the retry closed the check-in
                // page only once.
                Assert.Single(phone.Toasts, t => t == "Checked in successfully");
                Assert.DoesNotContain("TDLoader", screen);

                phone.Run("tap StoreMenuList");
                phone.Run("tap checkinHistoryID");
                screen = Until(phone, "Shelf refilled");
                // Only the date part of today's timestamp is matched, because the minute may
                // differ from the moment of the check-in.
                Assert.Contains("row \"Anna Berger | " + DateTime.Now.ToString("dd.MM.yyyy") + " ", screen);
                Assert.Contains(" | Shelf refilled\"", screen);
            }
        }

    }
}
