using System.Linq;
using System.Net.Http;
using BelteNex.Helpers;
using BelteNex.PhoneStandIn;
using Xunit;

namespace BelteNex.Tests
{
    /// <summary>
    /// Issue 12: company hierarchies (menu) and the map-legend settings (settings page). The
    /// backend's default hierarchy type is "Key accounts" (10503); "Sales organisation" is 1416.
    /// </summary>
    [Collection("Phone")]
    public class HierarchiesAndLegendTests : IClassFixture<Backend>
    {
        readonly Backend _backend;

        public HierarchiesAndLegendTests(Backend backend)
        {
            _backend = backend;
        }

        /// <summary>
        /// Polls up to 60 times, 250 ms apart (about 15 s), for MainPage without TDLoader. If that
        /// never comes, it returns anyway and a later assertion fails.
        /// </summary>
        static Phone SignedInOnMap()
        {
            var phone = SignedIn.Start();
            // The map page comes after sign-in's own 5 s wait; its loader ends when its data is in.
            for (int i = 0; i < 60 && (!phone.Show().Contains("== MainPage") || phone.Show().Contains("TDLoader")); i++)
                phone.Run("wait 250");
            // The map page's own start (location, address, stores) goes on a moment after it shows.
            phone.Run("wait 2000");
            return phone;
        }

        /// <summary>
        /// Ends on the default type's hierarchies page; tests tap ButtonExpand before looking up
        /// tree nodes.
        /// </summary>
        static Phone OpenHierarchies()
        {
            var phone = SignedInOnMap();
            phone.Run("tap btnMenuMain");
            phone.Run("tap hierarchiesMenu");
            return phone;
        }

        /// <summary>
        /// A plain substring check on the screen text; the whole screen goes into the failure
        /// message.
        /// </summary>
        static void Shows(string text, string screen) =>
            Assert.True(screen.Contains(text), "Not on the screen: " + text + "\n" + screen);

        /// <summary>A tree node's part, by its name: -2 is its +/- button, +1 its check box.</summary>
        static string Node(Phone phone, string name, int offset) =>
            ((phone.Items().FirstOrDefault(i => i.Kind == "Label" && i.Text == name) ?? throw new Xunit.Sdk.XunitException("No " + name + " on:\n" + phone.Show())).Number + offset).ToString();

        static Phone OpenLegendField()
        {
            var phone = SignedInOnMap();
            phone.Run("tap btnMenuMain");
            phone.Run("tap settingsMenu");
            phone.Run("tap imageBtn1");
            return phone;
        }

        /// <summary>
        /// Saves field as the legend field, goes back and opens the icon editor, so the editor's
        /// rows are that field's values, such as streets for Street.
        /// </summary>
        static Phone EditIconsOf(string field)
        {
            var phone = OpenLegendField();
            phone.Run("tap " + field);
            phone.Run("tap SettingsLegendSave");
            phone.Run("tap SettingsLegendbtnBack");
            phone.Run("tap BtnEdit");
            return phone;
        }

        [Fact]
        public void HierarchiesOpenOnTheDefaultTypesRootAndTree()
        {
            var phone = OpenHierarchies();

            Shows("Label \"Key accounts\"", phone.Show());
            // Expanding lists the Key accounts tree, and Region North-West must not be in it.
            var tree = phone.Run("tap ButtonExpand");
            Shows("Label \"Billa Austria\"", tree);
            Assert.DoesNotContain("Region North-West", tree);
        }

        [Fact]
        public void NodesExpandToTheirChildrenAndCollapse()
        {
            var phone = OpenHierarchies();
            phone.Run("tap ButtonExpand");

            // The -2 button toggles: the first tap opens Billa Austria and shows its child Billa
            // Wien with level icon h_5.png, and the second tap closes it. Node is looked up again
            // for that second tap, as item numbers are read from the current screen.
            var open = phone.Run("tap " + Node(phone, "Billa Austria", -2));
            Shows("LevelIcon Image h_5.png", open);
            Shows("Label \"Billa Wien\"", open);

            var closed = phone.Run("tap " + Node(phone, "Billa Austria", -2));
            Assert.DoesNotContain("Billa Wien", closed);
            Shows("Label \"BP Austria\"", closed);
        }

        [Fact]
        public void TheCheckedNodesAreWhatContinueWithSends()
        {
            var phone = OpenHierarchies();
            phone.Run("tap ButtonExpand");
            // Billa Austria's box is tapped twice and ends unchecked, so only BP Austria is sent:
            // BP Austria's stores show and Billa Stern does not.
            phone.Run("tap " + Node(phone, "Billa Austria", 1));
            phone.Run("tap " + Node(phone, "BP Austria", 1));
            phone.Run("tap " + Node(phone, "Billa Austria", 1));

            phone.Run("tap btnHM_ContinueW");
            // answer picks Stores from the choice that Continue with asks for.
            var map = phone.Run("answer Stores");

            Shows("== MainPage", map);
            Shows("store \"BP Reumannplatz\"", map);
            // BP Wiedner has no photo.
            Shows("store \"BP Wiedner\"", map);
            Assert.DoesNotContain("store \"Billa Stern\"", map);
        }

        [Fact]
        public void SwitchingTheTypeShowsItsTreeAndGroupsAndDropsTheSelection()
        {
            var phone = OpenHierarchies();
            phone.Run("tap ButtonExpand");
            phone.Run("tap " + Node(phone, "Billa Austria", 1));

            // Switching the type drops the Billa Austria check, so the next Continue with has
            // nothing checked and only toasts.
            phone.Run("tap btnHM_CompanyTypes");
            phone.Run("pick CompanyAccountPicker Sales organisation");
            var tree = phone.Run("tap ButtonExpand");
            Shows("Label \"Region North-East\"", tree);
            phone.Run("tap btnHM_ContinueW");
            Assert.Contains("Please select at least one node", phone.Toasts);

            phone.Run("tap " + Node(phone, "Region North-East", 1));
            // Under Sales organisation, Continue with offers outlet groups rather than the Stores
            // choice answered for Key accounts.
            Shows("[All outlets] [Retail outlets] [Gastro outlets] [Cancel]", phone.Run("tap btnHM_ContinueW"));
            var map = phone.Run("answer Gastro outlets");
            Shows("store \"Vapiano Stern\"", map);
            Assert.DoesNotContain("store \"Penny Praterstraße\"", map);
        }

        [Fact]
        public void TheHierarchyLegendListsTheLevelsOfTheType()
        {
            var phone = OpenHierarchies();

            // btnHM_SelectType shows the current type's levels with their icons in a popup;
            // iconClose removes it.
            var legend = phone.Run("tap btnHM_SelectType");

            Shows("popup HierarchiesLegendList", legend);
            Shows("row \"[img h_4.png] | Key account\"", legend);
            Shows("row \"[img h_5.png] | Branch group\"", legend);
            Assert.DoesNotContain("popup", phone.Run("tap iconClose"));
        }

        [Fact]
        public void TheLegendFieldIsChosenFromItsGroupsAndSaved()
        {
            var phone = OpenLegendField();
            Shows("group: \"Basic Data\"", phone.Show());
            // chan is in Channel but not in Chain, so Chain, which shares only cha, drops out.
            var found = phone.Run("type mSearchBar chan");
            Shows("row \"Channel\"", found);
            Assert.DoesNotContain("row \"Chain\"", found);

            phone.Run("tap Channel");
            phone.Run("tap SettingsLegendSave");
            Assert.Contains("Saved successfully", phone.Toasts);
            Shows("LegendLabel TDBorderedEntry \"Basic Data->Channel\"", phone.Run("tap SettingsLegendbtnBack"));
            using (var http = new HttpClient())
                Assert.Contains("\"mapLegendCritId\":\"4|1409", http.GetStringAsync(_backend.Url + "/tdapi/Settings/V1/Settings").Result);
        }

        [Fact]
        public void LegendFieldsOfAnAreaTheBackendDoesNotKnowShowNoData()
        {
            var phone = SignedInOnMap();
            phone.Run("tap btnMenuMain");
            phone.Run("tap settingsMenu");
            // The backend answers 404 for a data area it does not know.
            phone.Do(() => MySettings.DataAreaInfo = "9999");

            // DataAreaInfo is changed after settings opens and before the legend field opens, so
            // the legend request asks for the unknown area.
            phone.Run("tap imageBtn1");

            Assert.Contains("No data available", phone.Toasts);
        }

        [Fact]
        public void IconsPerValueAreSearchedPagedChosenAndSaved()
        {
            var phone = EditIconsOf("Street");
            Shows("row \"Neubaugasse 132 | [img pin_00b.png]\"", phone.Show());

            phone.Run("type mSearchBar str");
            // The 1.5 s wait lets the search for str finish before the screen is read.
            var found = phone.Run("wait 1500");
            Shows("row \"Alser Straße 61 | [img pin_00b.png]\"", found);
            Assert.DoesNotContain("Neubaugasse", found);
            Assert.DoesNotContain("Zillnerstraße", found);
            // Zillnerstraße 8 matches str but is not on the first page. One scroll loads it, and a
            // second scroll finds no more rows and toasts No data available.
            Shows("row \"Zillnerstraße 8 | [img pin_00b.png]\"", phone.Run("scroll listValueMappings"));
            phone.Run("scroll listValueMappings");
            Assert.Contains("No data available", phone.Toasts);

            // Tapping a row selects it and tapping an icon sets that row's icon. After saving,
            // BtnEdit reopens the editor and shows that pin_07b.png was kept.
            phone.Run("tap Alser Straße 61");
            Shows("row \"Alser Straße 61 | [img pin_07b.png]\"", phone.Run("tap [img pin_07b.png]"));
            phone.Run("tap btnOS_Save");
            Assert.Contains("Saved successfully", phone.Toasts);
            Shows("row \"Alser Straße 61 | [img pin_07b.png]\"", phone.Run("tap BtnEdit"));
        }

        [Fact]
        public void TheStripsClearIconAsksThenClearsTheIcons()
        {
            var phone = EditIconsOf("Type");
            Shows("row \"Supermarket | [img pin_02b.png]\"", phone.Show());

            // lblClear asks first; only after Yes is the icon cleared, Supermarket going back from
            // pin_02b.png to pin_00b.png.
            phone.Run("tap lblClear");
            phone.Run("answer Yes");

            Assert.Contains("Mapping icons cleared", phone.Toasts);
            Shows("row \"Supermarket | [img pin_00b.png]\"", phone.Run("tap BtnEdit"));
        }

        [Fact]
        public void IconsOfAShortValueListAreFilteredAsTyped()
        {
            var phone = EditIconsOf("Type");

            phone.Run("type mSearchBar super");
            // This is the same wait as in the street search, here on the short Type list; super
            // must filter Restaurant out.
            var found = phone.Run("wait 1500");

            Shows("row \"Supermarket | ", found);
            Assert.DoesNotContain("Restaurant", found);
        }

        [Fact]
        public void AnIconValueSearchWithASlashFindsThatValue()
        {
            var phone = EditIconsOf("Street");

            // The typed 2/1 keeps its slash and must find Zaunergasse 2/1 while dropping
            // Neubaugasse.
            phone.Run("type mSearchBar 2/1");
            var found = phone.Run("wait 1500");
            Shows("row \"Zaunergasse 2/1 | [img pin_00b.png]\"", found);
            Assert.DoesNotContain("Neubaugasse", found);
        }

        /// <summary>
        /// Saves, clears and continue-with while the backend cannot be reached, then again when it
        /// is back. Each test runs its own backend, as it stops it midway.
        /// </summary>
        [Collection("Phone")]
        public class WhileTheBackendIsDown
        {
            [Fact]
            public void ALegendFieldSaveThatFailsSaysSoAndEndsTheLoader()
            {
                // Each test starts its own server on the shared port; the finally disposes it
                // again even after the midway Dispose.
                var backend = new Backend();
                try
                {
                    var phone = OpenLegendField();
                    phone.Run("tap Channel");
                    // Stopping the server after Channel is chosen makes the save's request fail.
                    backend.Dispose();

                    var screen = phone.Run("tap SettingsLegendSave");

                    Assert.Contains("Something went wrong, please try again later", phone.Toasts);
                    Assert.DoesNotContain("TDLoader", screen);
                }
                finally
                {
                    backend.Dispose();
                }
            }

            [Fact]
            public void AClearTriedAgainAfterAFailureClearsOnceAndLeavesOnePage()
            {
                var backend = new Backend();
                try
                {
                    var phone = EditIconsOf("Type");
                    // With the server gone, the clear fails and shows the fail toast.
                    backend.Dispose();
                    phone.Run("tap lblClear");
                    phone.Run("answer Yes");
                    Assert.Contains("Configured icons are cleared fail", phone.Toasts);

                    // A new Backend restarts the server from data.json on the same port, which the
                    // app still uses.
                    backend = new Backend();
                    phone.Run("tap lblClear");
                    var screen = phone.Run("answer Yes");

                    // One success toast, with the settings page as the screen, shows the retry
                    // cleared once and stacked no second page.
                    Assert.Single(phone.Toasts, t => t == "Mapping icons cleared");
                    Shows("== SettingsPage", screen);
                }
                finally
                {
                    backend.Dispose();
                }
            }

            [Fact]
            public void ContinueWithTriedAgainAfterAFailureLoadsTheSettingsOnceAndShowsTheMap()
            {
                var backend = new Backend();
                try
                {
                    var phone = OpenHierarchies();
                    phone.Run("tap ButtonExpand");
                    phone.Run("tap " + Node(phone, "Billa Austria", 1));
                    backend.Dispose();
                    phone.Run("tap btnHM_ContinueW");
                    phone.Run("answer Stores");
                    Assert.Contains("The server is taking more time, please retry", phone.Toasts);

                    backend = new Backend();
                    phone.Run("tap btnHM_ContinueW");
                    var map = phone.Run("answer Stores");

                    Shows("== MainPage", map);
                    Shows("store \"Billa Stern\"", map);
                    // The restarted server has its own Log, so the one Settings request counted is
                    // the retry's; the failed try never reached this server.
                    Assert.Single(backend.Log, l => l.Contains("/tdapi/Settings/V1/Settings"));
                }
                finally
                {
                    backend.Dispose();
                }
            }
        }
    }
}
