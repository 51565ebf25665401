/*
 * Drives the notification pages through the phone driver's Tap, Type, Pick and Answer helpers,
 * starting either from the user's history in the menu or from a store's menu reached by a map pin
 * or a store-code search. Rows without a name are tapped by item number, an edit icon being two
 * items after its field row. Tests that change data check it by reopening the same notification
 * from the history. Two tests set a history view model's Status to false through reflection and
 * count the error toasts that follow. One builds both history view models under the de-AT culture
 * and records the culture that is current when their Status changes.
 */
using System.Linq;
using System.Text.RegularExpressions;
using BelteNex.PhoneStandIn;
using Xunit;

namespace BelteNex.Tests
{
    /// <summary>
    /// Issue 13: notification histories, edit an open notification, read a closed one, new and
    /// missing-store notifications. The tests share one backend, so each works on its own
    /// notification or asserts only what the others leave alone.
    /// </summary>
    [Collection("Phone")]
    public class NotificationTests : IClassFixture<Backend>
    {
        /// <summary>
        /// Takes the fixture and keeps nothing from it; the tests reach the backend only through
        /// the phone.
        /// </summary>
        public NotificationTests(Backend backend) { }

        /// <summary>Signed in, on my notification history (menu).</summary>
        static Phone MyNotifications()
        {
            var phone = SignedIn.Start();
            // The main menu, then its notifications entry, which opens the history filtered by
            // status.
            phone.Tap("btnMenuMain");
            phone.Tap("notificationsID");
            return phone;
        }

        /// <summary>Signed in, the store menu of a store reached by its map pin.</summary>
        static Phone StoreMenu(string store)
        {
            var phone = SignedIn.Start();
            // Near-me pins, the store by its name, its info area, then the store's menu list.
            phone.Tap("nearMeStack");
            phone.Tap(store);
            phone.Tap("stackStoreInfo");
            phone.Tap("StoreMenuList");
            return phone;
        }

        /// <summary>
        /// Counts picture rows in the screen text, so tests compare counts before and after a
        /// change.
        /// </summary>
        static int Pictures(string screen) => Regex.Matches(screen, @"row ""\[img \(picture\)\]""").Count;

        [Fact]
        public void MyNotificationsNewestFirstFilteredByStatusWithoutTheirText()
        {
            var phone = MyNotifications();

            var open = phone.Show();
            // The status filter starts at Open.
            Assert.Contains("StatusPickerID CustomPicker \"Open\"", open);
            // The newer notification must appear above the older one in the screen text.
            Assert.True(open.IndexOf("Kiosk Schottentor") < open.IndexOf("Shell Post"));
            Assert.DoesNotContain("Spar Landstraßer", open);
            var notAccepted = phone.Pick("StatusPickerID", "Not accepted");
            Assert.Contains("Bar Margaretenstraße", notAccepted);
            Assert.DoesNotContain("Shell Post", notAccepted);
            var accepted = phone.Pick("StatusPickerID", "Accepted");
            // Rows show store, date and time, but not the text of the notification.
            Assert.Contains("Spar Landstraßer | 18 Sep 2025 at 02:40 PM", accepted);
            Assert.DoesNotContain("Manager changed", accepted);
        }

        [Fact]
        public void StoreMenuShowsTheStoresNotifications()
        {
            // Tap returns the screen, here the store's history with its author, date, status and
            // text.
            var screen = StoreMenu("Spar Landstraßer").Tap("Notifications");

            Assert.Contains("== StoreNotificationHistory", screen);
            Assert.Contains("row \"Anna Berger | 18 Sep 2025 at 02:40 PM | Status | accepted | [img ic_chat_bubble.png] | Manager changed\"", screen);
            Assert.DoesNotContain("Store was renovated", screen);
        }

        [Fact]
        public void AnOpenNotificationOpensForEditAnyOtherReadOnly()
        {
            var phone = MyNotifications();

            var edit = phone.Tap("Shell Post");
            Assert.Contains("== EditNotificationLatestPage", edit);
            // The edit page fills its fields after opening, so Until waits for a field row with
            // its edit icon.
            edit = PhoneCollection.Until(phone, "row \"Street | : | Margaretenstraße 30 | [img ic_edit_field]\"");
            Assert.Contains("row \"Street | : | Margaretenstraße 30 | [img ic_edit_field]\"", edit);
            Assert.Contains("CommentBox CustomEditor", edit);
            Assert.Contains("checkboxCheckGeoCodes", edit);
            phone.Tap("btnBack");
            phone.Pick("StatusPickerID", "Accepted");
            // An accepted notification opens on the read-only page with the reviewer's comment and
            // who modified it.
            var read = phone.Tap("Spar Landstraßer");
            Assert.Contains("== ReadableNotificationByUser", read);
            Assert.Contains("row \"Manager | : | Clara Winkler\"", read);
            Assert.Contains("lbl_ReviewerComment Label \"Updated in master data\"", read);
            Assert.Contains("lbl_modifiedBy Label \"Backoffice\"", read);
        }

        [Fact]
        public void AnInlineEditTheCommentAndTheGeocodeCheckAreSaved()
        {
            var phone = MyNotifications();
            phone.Tap("Shell Post");

            // The edit icon is two items after the Phone row; for a row numbered 30 this taps 32
            // and opens the inline editor.
            var editing = phone.Tap(phone.Items().First(i => i.Line.Contains("Phone | :")).Number + 2 + "");
            Assert.Contains("customEntryID CustomEditor \"+43 1 5550101\"", editing);
            phone.Type("customEntryID", "+43 1 5550199");
            phone.Type("CommentBox", "Phone number changed again");
            // Tapping the item that shows [x] clears the geocode check, which the reopened page
            // shows as [ ].
            phone.Tap(phone.Items().First(i => i.Line.Contains("StackLayout [tap] \"[x]\"")).Number + "");
            // Saving returns to the history with a toast; reopening shows the phone, comment and
            // check as saved.
            var history = phone.Tap("btnOS_Save");
            Assert.Contains("TOAST: Saved successfully", history);
            Assert.Contains("== NotificationHistoryByUser", history);
            var again = phone.Tap("Shell Post");
            Assert.Contains("row \"Phone | : | +43 1 5550199 | [img ic_edit_field]\"", again);
            Assert.Contains("CommentBox CustomEditor \"Phone number changed again\"", again);
            Assert.Contains("checkboxCheckGeoCodes CheckBox [ ]", again);
        }

        [Fact]
        public void AnAddedFieldWithAValueListTakesThePicklistChoiceAndIsSavedById()
        {
            var phone = MyNotifications();
            phone.Tap("Kiosk Schottentor");

            // Adds the chain field through the field list; it appears with an empty value and an
            // edit icon.
            Assert.Contains("== NotificationAddFields", phone.Tap("AddFieldsstack"));
            phone.Tap("Chain");
            var added = phone.Tap("lblDone");
            Assert.Contains("row \"Chain | : | [img ic_edit_field]\"", added);
            // The edit icon of a field with a value list opens the picklist popup instead of an
            // editor.
            var picklist = phone.Tap(phone.Items().First(i => i.Line.Contains("Chain | :")).Number + 2 + "");
            Assert.Contains("== popup NotificationPicklist", picklist);
            phone.Tap("Trafik");
            Assert.Contains("customEntryID CustomEditor \"Trafik\"", phone.Tap("lblDone"));
            Assert.Contains("TOAST: Saved successfully", phone.Tap("btnOS_Save"));
            // After saving, the reopened notification shows the chosen value in the added row.
            Assert.Contains("row \"Chain | : | Trafik | [img ic_edit_field]\"", phone.Tap("Kiosk Schottentor"));
        }

        [Fact]
        public void AValueListFieldTakesThePicklistFromTheFirstTapAndAddFieldLeavesOutTheShownFields()
        {
            var phone = MyNotifications();
            phone.Tap("Kiosk Schottentor");

            // The Type row's edit icon opens the picklist on the first tap.
            var picklist = phone.Tap(phone.Items().First(i => i.Line.Contains("Type | :")).Number + 2 + "");
            Assert.Contains("== popup NotificationPicklist", picklist);
            phone.Tap("Kiosk");
            phone.Tap("lblDone");
            // The field list offers only fields not already on the page, so Postcode is listed and
            // Street is not.
            var offered = phone.Tap("AddFieldsstack");
            Assert.Contains("row \"Postcode\"", offered);
            Assert.DoesNotContain("row \"Street\"", offered);
        }

        [Fact]
        public void APhonePhotoIsSavedAndASavedPhotoIsDeleted()
        {
            var phone = MyNotifications();
            // Counts the pictures first, so the test holds whatever pictures earlier tests left.
            var before = Pictures(phone.Tap("Kiosk Schottentor"));
            // Writes the bytes of the embedded base64 string to shop.png in the phone's data
            // folder.
            System.IO.File.WriteAllBytes(System.IO.Path.Combine(Phone.DataFolder, "shop.png"), System.Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAgAAAAICAIAAABLbSncAAAAEUlEQVR4nGM4IaeBFTEMLQkAiE5DgcTIHLQAAAAASUVORK5CYII="));

            // Hands the file to the phone; the cameraStack tap that follows adds exactly one
            // picture.
            phone.Photo(System.IO.Path.Combine(Phone.DataFolder, "shop.png"));
            Assert.Equal(before + 1, Pictures(phone.Tap("cameraStack")));
            phone.Tap("btnOS_Save");
            Assert.Equal(before + 1, Pictures(phone.Tap("Kiosk Schottentor")));
            // Opens the first picture's popup; deleting it asks for confirmation, and Yes brings
            // the toast.
            Assert.Contains("== popup NotificationImagePagePopUp", phone.Tap(phone.Items().First(i => i.Line.Contains("Image (picture) [tap]")).Number + ""));
            phone.Tap("deleteImageID");
            Assert.Contains("TOAST: Picture deleted successfully", phone.Answer("Yes"));
            phone.Tap("iconClose");
            phone.Tap("btnBack");
            // After closing and going back, the reopened notification has the starting count
            // again.
            Assert.Equal(before, Pictures(phone.Tap("Kiosk Schottentor")));
        }

        [Fact]
        public void TheBottomBarTogglesPreviousAndCurrentValuesOnBothPages()
        {
            var phone = MyNotifications();
            phone.Tap("Shell Post");

            // On the edit page currentpageStack shows the previous values, and the label offers
            // the current ones; previousPageStack returns to the editable view with its edit
            // icons.
            var previous = phone.Tap("currentpageStack");
            Assert.Contains("row \"Phone | : | +43 1 8235262\"", previous);
            Assert.Contains("lbl_preChangePage Label \"Current values\"", previous);
            Assert.Contains("[img ic_edit_field]", phone.Tap("previousPageStack"));
            phone.Tap("btnBack");
            phone.Pick("StatusPickerID", "Accepted");
            phone.Tap("Spar Landstraßer");
            // The read-only page uses its own pair of stacks for previous and current values.
            Assert.Contains("row \"Manager | : | Stefan Berger\"", phone.Tap("pre_pageStack1"));
            Assert.Contains("row \"Manager | : | Clara Winkler\"", phone.Tap("preChangeStack1"));
        }

        [Fact]
        public void AMissingStoreIsReportedWithFieldsValuesAndAComment()
        {
            var phone = MyNotifications();

            var form = phone.Tap("lblmissingStore");
            Assert.Contains("== NewCustomerNotification", form);
            // The missing-store form adds fields through the same field list as an existing
            // notification.
            Assert.Contains("== NotificationAddFields", phone.Tap("Add field"));
            foreach (var field in new[] { "Name", "Type", "Street", "Phone" })
                phone.Tap(field);
            phone.Tap("lblDone");
            // Collects the entries in screen order. Type shows a value list and no entry, so the
            // three entries belong to Name, Street and Phone in that order, as the typing below
            // assumes.
            var entries = phone.Items().Where(i => i.Line.Contains("TDBorderedEntry")).Select(i => i.Number + "").ToList();
            phone.Type(entries[0], "Kiosk Votivpark");
            phone.Type(entries[1], "Votivpark 3");
            phone.Type(entries[2], "+43 1 4001234");
            // The Type row, still showing its placeholder, opens the picklist.
            phone.Tap(phone.Items().First(i => i.Line.Contains("Please select a value")).Number + "");
            phone.Tap("Kiosk");
            phone.Tap("lblDone");
            phone.Type("CommentBox", "Kiosk without a TDLinx");
            var history = phone.Tap("btnOS_Save");
            Assert.Contains("TOAST: Saved successfully", history);
            // The new notification is listed by the name typed, and reopening it shows every value
            // and the comment.
            Assert.Contains("row \"Kiosk Votivpark |", history);
            var saved = phone.Tap("Kiosk Votivpark");
            Assert.Contains("row \"Street | : | Votivpark 3 | [img ic_edit_field]\"", saved);
            Assert.Contains("row \"Phone | : | +43 1 4001234 | [img ic_edit_field]\"", saved);
            Assert.Contains("CommentBox CustomEditor \"Kiosk without a TDLinx\"", saved);
        }

        [Fact]
        public void ANewNotificationForAStoreIsCreatedForThatStore()
        {
            var phone = StoreMenu("Billa Stern");

            // A store without an open notification gets the new-notification page.
            var form = phone.Tap("AddNotifications");
            Assert.Contains("== NotificationDetailsPage", form);
            // A new notification has no previous values to show.
            Assert.DoesNotContain("currentpageStack", form);
            // The phone entry is found by the store's current number and overwritten.
            phone.Type(phone.Items().First(i => i.Line.Contains("TDBorderedEntry \"+43 1 5842726\"")).Number + "", "+43 1 5842799");
            phone.Type("CommentBox", "New phone number");
            Assert.Contains("TOAST: Saved successfully", phone.Tap("btnOS_Save"));
            phone.Tap("StoreMenuList");
            // The same button now opens the store's open notification for editing, with the number
            // just saved.
            var open = phone.Tap("AddNotifications");
            Assert.Contains("== EditNotificationLatestPage", open);
            Assert.Contains("row \"Phone | : | +43 1 5842799 | [img ic_edit_field]\"", open);
        }

        [Fact]
        public void TheCommentsPopupShowsANotificationsComments()
        {
            var phone = MyNotifications();
            phone.Pick("StatusPickerID", "Not accepted");

            // Taps the first comments icon on the Not accepted list; the popup shows the
            // notifier's and the reviewer's comments, and closing removes it.
            var popup = phone.Tap("iconComments");
            Assert.Contains("== popup NotificationHistoryPopup", popup);
            Assert.Contains("lbl_comment_notifier Label \"Bar closed, new owner\"", popup);
            Assert.Contains("lbl_comment_review Label \"Owner could not be confirmed\"", popup);
            Assert.DoesNotContain("NotificationHistoryPopup", phone.Tap("iconClose"));
        }

        /// <summary>
        /// Has the history page's view model report a failed reload, as its service does on a
        /// reply other than 200, and counts the error toasts it brings.
        /// </summary>
        static int ErrorToastsOfAFailedReload<TPage>(Phone phone, string modelField) where TPage : Xamarin.Forms.Page
        {
            // Counts matching toasts before, so only those raised by the change are returned.
            var before = phone.Toasts.Count(t => t.Contains("Something went wrong"));
            phone.Do(() =>
            {
                // Takes the topmost page of type TPage from the navigation stack; Last throws if
                // none is there.
                var page = Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack.OfType<TPage>().Last();
                // Reads the non-public instance field named by modelField; a wrong name makes
                // GetField return null and the call throws NullReferenceException.
                var model = typeof(TPage).GetField(modelField, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(page);
                // Setting Status to false stands for the failed reload; the page's handler reacts
                // to it with the error toast.
                model.GetType().GetProperty("Status").SetValue(model, false);
            });
            // Only toasts raised by the time Do returns are counted.
            return phone.Toasts.Count(t => t.Contains("Something went wrong")) - before;
        }

        [Fact]
        public void MyHistoryReloadedAfterAnEditAndAMissingStoreReportsAFailureOnce()
        {
            // Reloads the history twice, once after saving an edit and once after a missing-store
            // report, before counting.
            var phone = MyNotifications();
            phone.Tap("Shell Post");
            PhoneCollection.Until(phone, "row \"Phone | : |");
            Assert.Contains("== NotificationHistoryByUser", phone.Tap("btnOS_Save"));
            phone.Tap("lblmissingStore");
            phone.Tap("Add field");
            phone.Tap("Name");
            phone.Tap("lblDone");
            phone.Type(phone.Items().First(i => i.Line.Contains("TDBorderedEntry")).Number + "", "Trafik Rathausplatz");
            Assert.Contains("== NotificationHistoryByUser", phone.Tap("btnOS_Save"));

            // Exactly one toast means the failure handler is not bound again on each reload.
            Assert.Equal(1, ErrorToastsOfAFailedReload<BelteNex.NotificationHistoryByUser>(phone, "model"));
        }

        /// <summary>Signed in, the notification history of Shell Post, whose open notification is mine.</summary>
        static Phone ShellPostNotifications()
        {
            var phone = SignedIn.Start();
            // Reaches the store by its code and opens its history from the store menu.
            MapSearchTests.StoreCodeSearch(phone, "Shell Post");
            phone.Tap("1000003");
            phone.Tap("stackStoreInfo");
            phone.Tap("StoreMenuList");
            phone.Tap("Notifications");
            return phone;
        }

        [Fact]
        public void AStoresHistoryReloadedAfterTwoEditsReportsAFailureOnce()
        {
            var phone = ShellPostNotifications();
            // Opens and saves the store's open notification twice; each save returns to the
            // store's history.
            for (int i = 0; i < 2; i++)
            {
                phone.Tap(phone.Items().First(r => r.Line.Contains("| open |")).Number + "");
                PhoneCollection.Until(phone, "row \"Phone | : |");
                Assert.Contains("== StoreNotificationHistory", phone.Tap("btnOS_Save"));
            }

            // Again one toast after two reloads.
            Assert.Equal(1, ErrorToastsOfAFailedReload<BelteNex.StoreNotificationHistory>(phone, "model"));
        }

        [Fact]
        public void AnOpenNotificationOpenedOfflineStopsTheLoader()
        {
            var phone = ShellPostNotifications();
            // Offline before opening; after a second the edit page must be shown without its
            // loader.
            phone.Offline();
            phone.Tap(phone.Items().First(r => r.Line.Contains("| open |")).Number + "");

            var screen = phone.Run("wait 1000");
            Assert.Contains("== EditNotificationLatestPage", screen);
            Assert.DoesNotContain("TDLoader", screen);
        }

        [Fact]
        public void ThePicklistShowsItsWholeListAgainWhenTheSearchIsCleared()
        {
            var phone = MyNotifications();
            phone.Tap("Kiosk Schottentor");
            var all = phone.Tap(phone.Items().First(i => i.Line.Contains("Type | :")).Number + 2 + "");
            Assert.Contains("row \"Supermarket\"", all);

            // Typing filters the picklist; the 1500 ms waits outlast the delay before the search
            // runs.
            phone.Type("mSearchBar", "Ki");
            var filtered = phone.Run("wait 1500");
            Assert.Contains("row \"Kiosk\"", filtered);
            Assert.DoesNotContain("row \"Supermarket\"", filtered);
            // Clearing the text brings back the whole list.
            phone.Type("mSearchBar", "");
            Assert.Contains("row \"Supermarket\"", phone.Run("wait 1500"));
            // Cleared within the second the search waits for more typing.
            phone.Type("mSearchBar", "Ki");
            phone.Type("mSearchBar", "");
            Assert.Contains("row \"Supermarket\"", phone.Run("wait 1500"));
        }

        [Fact]
        public void HistoriesListANotificationWithoutTimeOrPictureAndKeepThePhonesCulture()
        {
            var phone = MyNotifications();
            var accepted = phone.Pick("StatusPickerID", "Accepted");
            // The accepted list holds a notification without time or picture, and the store's own
            // history lists it too.
            Assert.Contains("Spar Landstraßer | 18 Sep 2025 at 02:40 PM", accepted);
            Assert.Contains("row \"Hofer Zentral |", accepted);
            phone.Tap("NotificationbtnBack");
            phone.Tap("nearMeStack");
            phone.Tap("Hofer Zentral");
            phone.Tap("stackStoreInfo");
            phone.Tap("StoreMenuList");
            Assert.Contains("accepted | [img ic_chat_bubble.png] | Opening hours changed\"", phone.Tap("Notifications"));

            // On a phone set to de-AT, what the pages do with a loaded history runs in de-AT.
            string byUser = null, byStore = null;
            phone.Do(() =>
            {
                // Sets the culture of the thread Do runs the lambda on before the view models are
                // built there.
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-AT");
                var userHistory = new BelteNex.Services.ViewModels.NotificationHistoryByUserVM("Anna Berger");
                // Records the culture current when Status changes, and keeps the earlier value on
                // other property changes.
                userHistory.PropertyChanged += (s, e) => byUser = e.PropertyName == "Status" ? System.Globalization.CultureInfo.CurrentCulture.Name : byUser;
                // Both commands get null as their argument and load the histories.
                userHistory.GetNotificationHistoryCommand(null);
                var storeHistory = new BelteNex.Services.ViewModels.StoreNotificationHistoryVM("1000005");
                storeHistory.PropertyChanged += (s, e) => byStore = e.PropertyName == "Status" ? System.Globalization.CultureInfo.CurrentCulture.Name : byStore;
                storeHistory.GetStoreNotificationHistoryCommand(null);
            });
            // Polls up to 60 times for 250 ms, about 15 s, until both handlers have recorded a
            // culture.
            for (int i = 0; i < 60 && (byUser == null || byStore == null); i++)
                phone.Wait(250);
            // Both must be de-AT, so the code after loading ran in the phone's culture.
            Assert.Equal("de-AT", byUser);
            Assert.Equal("de-AT", byStore);
        }

        /// <summary>Notification 505 (Hofer Zentral) has no picture (null).</summary>
        [Fact]
        public void ANotificationWithoutPictureOpensReadOnly()
        {
            var phone = MyNotifications();
            phone.Pick("StatusPickerID", "Accepted");

            // The read-only page opens with the notifier's comment and without any toast.
            var read = phone.Tap("Hofer Zentral");
            Assert.Contains("== ReadableNotificationByUser", read);
            Assert.Contains("lbl_NotifierComment Label \"Opening hours changed\"", read);
            Assert.DoesNotContain("TOAST:", read);
        }
    }
}
