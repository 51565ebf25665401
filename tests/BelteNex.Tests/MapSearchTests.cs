/*
 * Drives the map page of the app through the phone driver and asserts on the screen text that each
 * command returns. Every test begins signed in, mostly through Start, which clears the stored
 * search context and fields before waiting out the page's startup delay. AdvancedSearchWith builds
 * on Start to open the advanced search with chosen fields. ShopPins and Part let tests count store
 * pins and tap controls that have no name, found by their item numbers. A second class deletes
 * three saved queries on the backend and then checks the empty saved-queries popup.
 */
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using BelteNex.PhoneStandIn;
using BelteNex.Services.Data;
using Xunit;

namespace BelteNex.Tests
{
    /// <summary>Issue 10: the map page, its searches, the store panel, the legend and saved queries.</summary>
    [Collection("Phone")]
    public class MapSearchTests : IClassFixture<Backend>
    {
        /// <summary>
        /// The class fixture's backend; tests use its Url for direct HTTP calls and its Log to
        /// check what the server recorded.
        /// </summary>
        readonly Backend _backend;

        /// <summary>
        /// xUnit passes in the Backend instance created for this class fixture.
        /// </summary>
        public MapSearchTests(Backend backend)
        {
            _backend = backend;
        }

        /// <summary>
        /// Signed in, once NavigationToNextPage's 5 s wait has passed. The searches of an earlier
        /// test are forgotten, as in a newly started app.
        /// </summary>
        static Phone Start()
        {
            var phone = SignedIn.Start();
            phone.Do(() =>
            {
                // Passing null to both saves drops whatever search an earlier test stored, so the
                // map does not reopen with an old result.
                CentralDataManager.Instance.ShopsData.SaveCurrentSearchContext(null);
                CentralDataManager.Instance.ShopsData.SaveCurrentSearchFields(null);
            });
            // Waits half a second longer than the 5 s named above, so the navigation has finished
            // before the first command.
            phone.Wait(5500);
            return phone;
        }

        /// <summary>Searches stores by code or name from the top bar; returns the screen with the matches.</summary>
        internal static string StoreCodeSearch(Phone phone, string text)
        {
            // Opens the top bar, switches it to the store search with the icon, types the text and
            // confirms. NotificationTests reuses this to reach a store by its code.
            phone.Run("tap DropDownID");
            phone.Run("tap iconNielson");
            phone.Run("type entryCaltaviaSearch " + text);
            return phone.Run("tap iconDoneCaltaviaSearch");
        }

        /// <summary>Signed in, on the advanced search with these fields added.</summary>
        static Phone AdvancedSearchWith(params string[] fields)
        {
            var phone = Start();
            // The advanced search button, then the field list; each name in fields is tapped by
            // its label text before the list is confirmed.
            phone.Run("tap btnSearh");
            phone.Run("tap btnAddField");
            foreach (var field in fields)
                phone.Run("tap " + field);
            phone.Run("tap ic_done.png");
            return phone;
        }

        /// <summary>
        /// Counts the literal text Pin "drawable/pin_ in the screen. Location pins use ic_location
        /// images, so for example Pin "drawable/ic_location_red" is not counted and only store pins
        /// are.
        /// </summary>
        static int ShopPins(string screen) => Regex.Matches(screen, "Pin \"drawable/pin_").Count;

        /// <summary>A part of the criteria row of a field, by the text of its line.</summary>
        static string Part(Phone phone, string field, string part)
        {
            // Takes one snapshot of the items so both lookups see the same numbering.
            var items = phone.Items();
            // First throws InvalidOperationException if no Label has exactly the field's text.
            var row = items.First(i => i.Kind == "Label" && i.Text == field).Number;
            // Searches only items numbered after the field's label, so the first matching control
            // after that row is taken even when other rows have the same icon. The number is
            // turned into a string because tap takes text.
            return items.First(i => i.Number > row && i.Line.Contains(part)).Number + "";
        }

        [Fact]
        public void HomeMapShowsTheAddressThePinAndTheShopsNearMeFromTheBottomBar()
        {
            var phone = Start();
            var screen = phone.Show();
            Assert.Contains("lbladdress Label \"Thaliastraße 140, 1170 Wien, Österreich\"", screen);
            Assert.Contains("Pin \"drawable/ic_location_red\"", screen);

            // The first tap loads the nearby stores: 16 pins, and a counter of shown over total of
            // 16/16.
            screen = phone.Run("tap nearMeStack");
            Assert.Equal(16, ShopPins(screen));
            Assert.Contains("lblMaxRecordCount Label \"16/16\"", screen);

            // A second tap must leave the count at 16 rather than adding pins, and no errors may
            // have been raised.
            screen = phone.Run("tap nearMeStack");
            Assert.Equal(16, ShopPins(screen));
            Assert.Empty(phone.Errors);
        }

        [Fact]
        public void PlaceSearchMovesTheMapToThePlaceWithItsFiveNearestShops()
        {
            var phone = Start();
            phone.Run("tap DropDownID");
            phone.Run("type search_bar Wien");
            // Gives the place suggestions time to arrive before the screen is read.
            var screen = phone.Wait(1500);
            Assert.Contains("row \"Prater, Wien, Österreich\"", screen);

            phone.Run("tap Prater, Wien, Österreich");
            screen = phone.Wait(1500);
            Assert.Contains("Pin \"drawable/ic_location\" address", screen);
            Assert.Contains("center 48.2166,16.3958", screen);
            Assert.Equal(5, ShopPins(screen));
            // The counter reads shown over found: the 5 nearest of 14 stores are pinned.
            Assert.Contains("lblMaxRecordCount Label \"5/14\"", screen);

            // The result handler is bound once, however many searches ran: one toast.
            phone.Run("tap DropDownID");
            // A place text that matches nothing; the count of that toast must be exactly one.
            phone.Run("type search_bar xyzzy");
            phone.Wait(1500);
            Assert.Equal(1, phone.Toasts.Count(t => t == "No data available"));
        }

        [Fact]
        public void StoreCodeSearchShowsTheChosenStoreWithItsPanelAndSaysWhenNothingMatches()
        {
            var phone = Start();
            // The text matches the store whose code row is 1000016.
            var screen = StoreCodeSearch(phone, "Thalia");
            Assert.Contains("row \"1000016\"", screen);

            // Choosing the code leaves one pin and opens the store panel, with the counter at 1/1.
            screen = phone.Run("tap 1000016");
            Assert.Equal(1, ShopPins(screen));
            Assert.Contains("lblShopName Label \"Penny Thaliastraße\"", screen);
            Assert.Contains("lblMaxRecordCount Label \"1/1\"", screen);

            phone.Run("tap DropDownID");
            // Text that matches no store brings a dialog rather than a toast; answering it closes
            // the dialog.
            phone.Run("type entryCaltaviaSearch qqqq");
            phone.Run("tap iconDoneCaltaviaSearch");
            Assert.Contains(phone.Dialogs, d => d.Message == "No data available");
            phone.Run("answer Ok");
        }

        [Fact]
        public void StorePanelShowsTheStoreItsDirectionsAndDetailsAndCloses()
        {
            var phone = Start();
            phone.Run("tap nearMeStack");
            // Tapping a store's name opens its panel, which hides the bottom bar entry for nearby
            // stores.
            var screen = phone.Run("tap Billa Stern");
            Assert.Contains("lblShopName Label \"Billa Stern\"", screen);
            Assert.Contains("lblDistance Label \"0.91 km\"", screen);
            Assert.DoesNotContain("nearMeStack", screen);

            phone.Run("tap btnInformarion");
            Assert.Contains(phone.Dialogs, d => d.Title == "Information");
            phone.Run("answer Ok");
            // The navigation button opens a maps URI with the phone's position as saddr and the
            // store's coordinates as daddr.
            screen = phone.Run("tap btnNavigation");
            Assert.Contains("OPEN URI: http://maps.google.com/?saddr=48.2082,16.3738&daddr=48.216384,16.37352", screen);

            // Tapping the store name opens the detail page; its back button returns to the map
            // with the panel closed and the bottom bar back.
            screen = phone.Run("tap lblShopName");
            Assert.Contains("== StoreDetailInfo", screen);
            Assert.Contains("lblName Label \"Billa Stern GmbH\"", screen);
            screen = phone.Run("tap StorebtnBack");
            Assert.DoesNotContain("lblShopName", screen);
            Assert.Contains("nearMeStack", screen);

            phone.Run("tap Billa Stern");
            // Two other ways to close the panel: the system back and a tap on the map itself.
            screen = phone.Back();
            Assert.DoesNotContain("lblShopName", screen);
            phone.Run("tap Billa Stern");
            screen = phone.Run("tap tdMap");
            Assert.DoesNotContain("lblShopName", screen);
            Assert.Contains("nearMeStack", screen);
        }

        [Fact]
        public void LegendGroupsTheShopsOnTheMapByType()
        {
            var phone = Start();
            phone.Run("tap nearMeStack");
            // The legend popup lists one row per store type: its pin image, type name and number
            // of pins of that type on the map.
            var screen = phone.Run("tap iconGlobe");
            Assert.Contains("== popup LegendsOnMapPopup", screen);
            Assert.Contains("row \"[img Pin_02.png] | Supermarket | 7\"", screen);
            Assert.Contains("row \"[img Pin_07.png] | Petrol Station | 3\"", screen);
        }

        [Fact]
        public void AdvancedSearchFiltersByOperatorsAndValuesAndShowsOnlyTheMatchingStores()
        {
            var phone = AdvancedSearchWith("Turnover (kEUR)", "Chain");
            // Part finds the operator menu of the turnover row; between then opens the from and to
            // entries, filled with 3000 and 5000.
            phone.Run("tap " + Part(phone, "Turnover (kEUR)", "ic_menu_brown.png"));
            phone.Run("tap between");
            phone.Run("tap iconOK");
            phone.Run("type entryFrom 3000");
            phone.Run("type entryTo 5000");
            // The chain row's value list takes two choices, which are written to the entry joined
            // with trailing semicolons.
            phone.Run("tap " + Part(phone, "Chain", "btnMore"));
            phone.Run("tap Billa");
            phone.Run("tap Spar");
            phone.Run("tap ic_done.png");
            // Waits until the chosen values reach the entry, since it is filled after the list
            // closes.
            var screen = PhoneCollection.Until(phone, "myEntry TDBorderedEntry \"Billa;Spar;\"");
            Assert.Contains("myEntry TDBorderedEntry \"Billa;Spar;\" (disabled)", screen);

            screen = phone.Run("tap Apply search criteria");
            // Turnover between 3000 and 5000 and one of the two chains leaves three stores.
            Assert.Equal(3, ShopPins(screen));
            Assert.Contains("store \"Spar Währinger\"", screen);

            // The name field looks its values up as the user types; the chain field is removed.
            phone.Run("tap btnSearh");
            // The Name row's value list searches as text is typed; the wait lets the filtered rows
            // arrive.
            phone.Run("tap " + Part(phone, "Name", "btnMore"));
            phone.Run("type mSearchBar Taborstraße");
            screen = phone.Wait(2000);
            Assert.Contains("row \"Shell Taborstraße\"", screen);
            Assert.DoesNotContain("row \"Billa Stern\"", screen);
            phone.Run("tap Shell Taborstraße");
            phone.Run("tap ic_done.png");
            // The cancel icon of the chain row drops that criterion, so only turnover and the
            // chosen name apply and one store remains.
            phone.Run("tap " + Part(phone, "Chain", "ic_cancel.png"));
            screen = phone.Run("tap Apply search criteria");
            Assert.Equal(1, ShopPins(screen));
            Assert.Contains("store \"Shell Taborstraße\"", screen);
        }

        [Fact]
        public void AValueListShowsItsNextPageWhenScrolledToItsEnd()
        {
            var phone = AdvancedSearchWith("Street");
            phone.Run("tap " + Part(phone, "Street", "btnMore"));
            // The first page of streets that match the text ends before the street checked below.
            phone.Run("type mSearchBar straße");
            var screen = phone.Wait(2000);
            Assert.Contains("row \"Aignerstraße 4\"", screen);
            Assert.DoesNotContain("Zillnerstraße 8", screen);

            // Scrolling the list to its end loads the next page, which Until waits for.
            phone.Run("scroll listView");
            screen = PhoneCollection.Until(phone, "row \"Zillnerstraße 8\"");
            Assert.Contains("row \"Zillnerstraße 8\"", screen);
        }

        [Fact]
        public void SavedQueryIsListedOpensItsCriteriaIsDeletedAndTheDataAreaSwitches()
        {
            var phone = AdvancedSearchWith("Turnover (kEUR)");
            phone.Run("tap " + Part(phone, "Turnover (kEUR)", "ic_menu_brown.png"));
            phone.Run("tap between");
            phone.Run("tap iconOK");
            phone.Run("type entryFrom 3000");
            phone.Run("type entryTo 5000");
            // Saving asks for a name; answer fills it in and a toast confirms the save.
            phone.Run("tap btnSM_SaveQ");
            phone.Run("answer Turnover 3-5k");
            Assert.Contains("Saved successfully", phone.Toasts);
            // Back to the map, where the saved-queries entry lists the new query.
            phone.Run("tap SearchbtnBack");

            var screen = phone.Run("tap savedQueStack");
            Assert.Contains("Turnover 3-5k", screen);
            // Opening the saved query reloads its criteria into the advanced search, with each
            // value followed by a semicolon.
            screen = phone.Run("tap Turnover 3-5k");
            Assert.Contains("== AdvancedSearchLatest", screen);
            Assert.Contains("entryFrom TDBorderedEntry \"3000;\"", screen);
            Assert.Contains("entryTo TDBorderedEntry \"5000;\"", screen);
            screen = phone.Run("tap Apply search criteria");
            Assert.Equal(5, ShopPins(screen));

            screen = phone.Run("tap savedQueStack");
            // Finds the row of the saved query, skips the line after it, and captures the item
            // number of the delete icon on the next line, so the delete of that row is tapped. A
            // line such as 42. Image ic_delete.png gives 42.
            var delete = Regex.Match(screen, @"row ""\[img ic_mobile.png\] \| Turnover 3-5k[^\n]*\n[^\n]*\n *(\d+)\. +Image ic_delete.png").Groups[1].Value;
            phone.Run("tap " + delete);
            screen = phone.Run("answer Yes");
            Assert.DoesNotContain("Turnover 3-5k", screen);
            // The backend log must hold no line with DeleteHandleResponse after the delete.
            Assert.DoesNotContain(_backend.Log, l => l.Contains("DeleteHandleResponse"));

            // Changing the data area asks for confirmation; afterwards the backend reports 1412
            // and the list shows that area's saved queries.
            phone.Run("pick pickerDataAreasList Gastro outlets");
            phone.Run("answer Yes");
            using (var http = new HttpClient())
                Assert.Contains("1412", http.GetStringAsync(_backend.Url + "/tdapi/Settings/GetCurrentDataArea").Result);
            screen = phone.Show();
            Assert.Contains("row \"[img ic_mobile.png] | Supermarkets Vienna", screen);
            phone.Run("pick pickerDataAreasList All outlets");
            phone.Run("answer Yes");
            // The backend keeps the data area for the tests after this one.
            using (var http = new HttpClient())
            {
                var area = http.GetStringAsync(_backend.Url + "/tdapi/Settings/GetCurrentDataArea").Result;
                // Polls at most 60 times with 500 ms waits, about 30 s, until the backend reports
                // 1409; the assert after the loop fails if it never does.
                for (int i = 0; i < 60 && !area.Contains("1409"); i++)
                {
                    phone.Run("wait 500");
                    area = http.GetStringAsync(_backend.Url + "/tdapi/Settings/GetCurrentDataArea").Result;
                }
                Assert.Contains("1409", area);
            }
        }

        [Fact]
        public void StoreCodeSearchSendsTheWholeTextWithAnAmpersand()
        {
            var phone = Start();
            // The result must hold code 1000061 and leave out 1000001, which tells that the whole
            // text, ampersand included, reached the search.
            var screen = StoreCodeSearch(phone, "Billa & Co");
            Assert.Contains("row \"1000061\"", screen);
            Assert.DoesNotContain("row \"1000001\"", screen);
        }

        [Fact]
        public void AfterTheNetworkReturnsAChosenPlaceShowsItsAddressInTheTopBar()
        {
            // The page was set up online; going offline and online again sends it RefreshPage twice.
            var phone = Start();
            // Goes offline and back online before searching, so the page has run its refresh
            // twice.
            phone.Run("offline");
            phone.Run("online");
            phone.Run("tap DropDownID");
            phone.Run("type search_bar Wien");
            phone.Wait(1500);
            phone.Run("tap Prater, Wien, Österreich");
            var screen = phone.Wait(1500);
            // The text the choice writes is handled once, so the suggestions do not open again over the top bar.
            Assert.Contains("lbladdress1 Label \"Prater, Wien, Österreich\"", screen);
            // The place search still pins the five nearest stores after the network came back.
            Assert.Equal(5, ShopPins(screen));
        }

        [Fact]
        public void ASavedQueryFromTheWebWithAFilledDateOpensAllItsCriteriaAndFindsAShopWithoutPhoto()
        {
            var phone = Start();
            phone.Run("tap savedQueStack");
            // A saved query created outside the app; Until waits for the advanced search to open
            // with its criteria.
            phone.Run("tap Opened BP");
            var screen = PhoneCollection.Until(phone, "== AdvancedSearchLatest");
            // The date criterion keeps its is filled operator, and the chain criterion its single
            // value.
            Assert.Contains("Opening date | is filled", screen);
            Assert.Contains("Chain | equals", screen);
            Assert.Contains("myEntry TDBorderedEntry \"BP;\"", screen);

            // BP Wiedner has no photo.
            screen = phone.Run("tap Apply search criteria");
            Assert.Contains("store \"BP Wiedner\"", screen);
            Assert.Contains("store \"BP Am Eck\"", screen);
        }
    }

    /// <summary>Saved queries of a user who has none: the backend answers the list with 404.</summary>
    [Collection("Phone")]
    public class NoSavedQueriesTests : IClassFixture<Backend>
    {
        /// <summary>
        /// The backend fixture, used here only for its Url.
        /// </summary>
        readonly Backend _backend;

        public NoSavedQueriesTests(Backend backend)
        {
            _backend = backend;
        }

        [Fact]
        public void TheSavedQueriesOfAUserWithoutAnySayThereAreNone()
        {
            // Deletes the saved queries with ids 301, 302 and 303 over GET;
            // EnsureSuccessStatusCode throws if any reply is not a success.
            using (var http = new HttpClient())
                foreach (var id in new[] { 301, 302, 303 })
                    http.GetAsync(_backend.Url + "/tdapi/Queries/DeleteQuery/" + id).Result.EnsureSuccessStatusCode();
            // Signs in without Start, then waits out the same startup delay.
            var phone = SignedIn.Start();
            phone.Wait(5500);

            var screen = phone.Run("tap savedQueStack");
            // With no queries left the popup shows its empty label, its loader is gone and no
            // toast is on screen.
            Assert.Contains("== popup SavedSearchQueries", screen);
            Assert.Contains("lb_noSavedQuery Label", screen);
            Assert.DoesNotContain("activityIndicator", screen);
            Assert.DoesNotContain("TOAST:", screen);
        }
    }
}
