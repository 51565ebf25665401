/*
 * Shows a popup of six marker columns (circle, square, triangle, cross, diman, star). Each column
 * is a ListView that the constructor fills with IconList rows, whose ids cover a fixed range and
 * whose image names follow Pin_<id>b.png on iOS or pin_<id>b.png on Android; circle ids 0–9 carry
 * a zero before the number. Tapping a row rebuilds the image name from its id and sends it as a
 * MyMessage on "PopUpData". It then sends "RefreshMainPage" from this page and starts closing the
 * popup, so listeners get the chosen name before the refresh. Names are built once when filling a
 * list and again on tap, so both builds must agree.
 */
using System;
using System.Collections.Generic;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static BelteNex.LegendSelection;

namespace BelteNex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MappingIconList : PopupPage
    {
        /// <summary>
        /// Backing lists for the six ListViews. Each holds only the rows its builder adds, and on a
        /// platform that is neither iOS nor Android the builders add none.
        /// </summary>
        public List<IconList> CircleIconList1 { get; set; }
        public List<IconList> SquareIconList1 { get; set; }
        public List<IconList> TriangleIconList1 { get; set; }
        public List<IconList> CrossIconList1 { get; set; }
        public List<IconList> DimanIconList1 { get; set; }
        public List<IconList> StarIconList1 { get; set; }

        public MappingIconList()
        {
            InitializeComponent();
            // Background taps do not dismiss the popup; it closes only through a row tap or the
            // button handler.
            CloseWhenBackgroundIsClicked = false;

            CircleIconList1 = new List<IconList>();
            // Ids 0–9 get a zero-padded name, e.g. 7 gives pin_07b.png on Android, while 10 and 11
            // already have two digits and give pin_10b.png and pin_11b.png.
            for (var i = 0; i <= 11; i++)
            {
                if (i == 10 || i == 11)
                {
                    AddUnpaddedCircleIcon(i);
                }

                else
                {
                    AddPaddedCircleIcon(i);
                }
            }
            // Assigned only after the list is fully built, since a plain List raises no change
            // notice and rows added later would not show.
            CircleIconList.ItemsSource = CircleIconList1;
            CircleIconList.ItemTapped += (sender, e) =>
            {
                // Only the id is read. The name is rebuilt from it rather than taken from
                // circleIcon, so the padding split here must match the one used to fill the list.
                var row = (e.Item as IconList).id; ;
                if (row == 10 || row == 11)
                {
                    IconListTap(row);
                }
                else
                {
                    SendPaddedIconName(row);
                }
                // Sent after PopUpData, so a page that refreshes on this message already holds the
                // new image name.
                MessagingCenter.Send(this, "RefreshMainPage");
                // The returned task is not awaited, so the handler returns while the popup is
                // still being removed.
                ClosePopup();
            };

            SquareIconList1 = new List<IconList>();
            // AddSquareIconUnless21 skips 21, so this column gets twelve markers like the others.
            for (var i = 12; i <= 24; i++)
            {
                AddSquareIconUnless21(i);
            }

            SquareIconList.ItemsSource = SquareIconList1;
            SquareIconList.ItemTapped += (sender, e) =>
            {
                // Every square id is two digits, so IconListTap's unpadded name matches the one
                // shown in the list.
                var row = (e.Item as IconList).id;
                IconListTap(row);
                MessagingCenter.Send(this, "RefreshMainPage");
                ClosePopup();
            };

            TriangleIconList1 = new List<IconList>();
            TriangleIcons();
            TriangelIconList.ItemsSource = TriangleIconList1;
            TriangelIconList.ItemTapped += (sender, e) =>
            {
                var row = (e.Item as IconList).id;
                IconListTap(row);
                MessagingCenter.Send(this, "RefreshMainPage");
                ClosePopup();
            };

            CrossIconList1 = new List<IconList>();
            CrossIconListValues();
            CrossIconList.ItemsSource = CrossIconList1;
            CrossIconList.ItemTapped += (sender, e) =>
            {
                var row = (e.Item as IconList).id;
                IconListTap(row);
                MessagingCenter.Send(this, "RefreshMainPage");
                ClosePopup();
            };

            DimanIconList1 = new List<IconList>();
            DimanIconListValues();
            DimanIconList.ItemsSource = DimanIconList1;
            DimanIconList.ItemTapped += (sender, e) =>
            {
                var row = (e.Item as IconList).id;
                IconListTap(row);
                MessagingCenter.Send(this, "RefreshMainPage");
                ClosePopup();
            };

            StarIconList1 = new List<IconList>();
            StarIconListValues();
            StarIconList.ItemsSource = StarIconList1;
            StarIconList.ItemTapped += (sender, e) =>
            {
                var row = (e.Item as IconList).id;
                IconListTap(row);
                MessagingCenter.Send(this, "RefreshMainPage");
                ClosePopup();
            };
        }

        /// <summary>
        /// Adds star rows for ids 73 through 84 inclusive, twelve rows. The platforms differ only
        /// in the case of the prefix, e.g. 80 gives Pin_80b.png on iOS and pin_80b.png on Android.
        /// </summary>
        void StarIconListValues()
        {
            for (var i = 73; i <= 84; i++)
            {

                // Two separate ifs rather than if/else: exactly one matches on iOS or Android, and
                // neither matches elsewhere, which leaves the list empty.
                if (Device.RuntimePlatform == "iOS")
                {
                    StarIconList1.Add(new IconList
                    {
                        id = i,
                        starIcon = "Pin_" + (i).ToString() + "b.png"
                    });
                }
                if (Device.RuntimePlatform == "Android")
                {
                    StarIconList1.Add(new IconList
                    {
                        id = i,
                        starIcon = "pin_" + (i).ToString() + "b.png"
                    });
                }
            }
        }

        /// <summary>
        /// Builds the unpadded name from a marker id, for example 30 gives "pin_30b.png" on
        /// Android. Any platform other than iOS gets the lower-case prefix here. Circle ids 0–9 go
        /// through SendPaddedIconName instead, because they need the zero.
        /// </summary>
        static void IconListTap(int row)
        {
            var message = Device.RuntimePlatform == "iOS"
                            ? "Pin_" + (row).ToString() + "b.png"
                            : "pin_" + (row).ToString() + "b.png";

            // Subscribers must register for MyMessage under the PopUpData key to receive the name.
            MessagingCenter.Send(new MyMessage { Myvalue = message }, "PopUpData");
        }


        /// <summary>
        /// Fills the diman column with ids 49 through 60, twelve rows, named the same way as the
        /// star column.
        /// </summary>
        void DimanIconListValues()
        {
            for (var i = 49; i <= 60; i++)
            {

                if (Device.RuntimePlatform == "iOS")
                {
                    DimanIconList1.Add(new IconList
                    {
                        id = i,
                        dimanIcon = "Pin_" + (i).ToString() + "b.png"
                    });
                }
                if (Device.RuntimePlatform == "Android")
                {
                    DimanIconList1.Add(new IconList
                    {
                        id = i,
                        dimanIcon = "pin_" + (i).ToString() + "b.png"
                    });
                }
            }
        }

        /// <summary>
        /// Fills the cross column with ids 37 through 48, twelve rows, named the same way.
        /// </summary>
        void CrossIconListValues()
        {
            for (var i = 37; i <= 48; i++)
            {

                if (Device.RuntimePlatform == "iOS")
                {
                    CrossIconList1.Add(new IconList
                    {
                        id = i,
                        crossIcon = "Pin_" + (i).ToString() + "b.png"
                    });
                }
                if (Device.RuntimePlatform == "Android")
                {
                    CrossIconList1.Add(new IconList
                    {
                        id = i,
                        crossIcon = "pin_" + (i).ToString() + "b.png"
                    });
                }
            }
        }
        /// <summary>
        /// Row model shared by all six columns. Each builder sets id plus the one icon property for
        /// its own column and leaves the others null.
        /// </summary>
        public class IconList
        {
            public int id { get; set; }
            public string circleIcon { get; set; }
            public string squareIcon { get; set; }
            public string triangelIcon { get; set; }
            public string crossIcon { get; set; }
            public string dimanIcon { get; set; }
            public string starIcon { get; set; }
            public string amoebaIcon { get; set; }
        }
        /// <summary>
        /// Removes this page from the popup stack with animation; the task completes once removal
        /// finishes.
        /// </summary>
        public async Task ClosePopup()
        {
            await this.Navigation.RemovePopupPageAsync(this, true);
        }

        /// <summary>
        /// Fills the triangle column with ids 25 through 36, twelve rows.
        /// </summary>
        void TriangleIcons()
        {
            for (var i = 25; i <= 36; i++)
            {

                if (Device.RuntimePlatform == "iOS")
                {
                    TriangleIconList1.Add(new IconList
                    {
                        id = i,
                        triangelIcon = "Pin_" + (i).ToString() + "b.png"
                    });
                }
                if (Device.RuntimePlatform == "Android")
                {
                    TriangleIconList1.Add(new IconList
                    {
                        id = i,
                        triangelIcon = "pin_" + (i).ToString() + "b.png"
                    });
                }
            }
        }

        /// <summary>
        /// Adds one square row for i unless i is 21. For example, 20 gives pin_20b.png on Android
        /// and 21 adds nothing, so the column shows 12–20 and 22–24.
        /// </summary>
        void AddSquareIconUnless21(int i)
        {
            if (i != 21)
            {

                if (Device.RuntimePlatform == "iOS")
                {
                    SquareIconList1.Add(new IconList
                    {
                        id = i,
                        squareIcon = "Pin_" + (i).ToString() + "b.png"
                    });
                }
                if (Device.RuntimePlatform == "Android")
                {
                    SquareIconList1.Add(new IconList
                    {
                        id = i,
                        squareIcon = "pin_" + (i).ToString() + "b.png"
                    });
                }
            }
        }


        /// <summary>
        /// Sends the zero-padded name for circle ids 0–9, e.g. 3 gives Pin_03b.png on iOS. A
        /// two-digit id would give pin_010b.png, so the tap handler sends 10 and 11 through
        /// IconListTap instead. Unlike IconListTap, this sends nothing on a platform other than iOS
        /// or Android.
        /// </summary>
        static void SendPaddedIconName(int row)
        {
            if (Device.RuntimePlatform == "iOS")
            {
                MessagingCenter.Send(new MyMessage { Myvalue = "Pin_0" + (row).ToString() + "b.png" }, "PopUpData");
            }
            if (Device.RuntimePlatform == "Android")
            {
                MessagingCenter.Send(new MyMessage { Myvalue = "pin_0" + (row).ToString() + "b.png" }, "PopUpData");
            }
        }
        /// <summary>
        /// Adds a circle row with a zero before the id, so single-digit ids get two-digit names,
        /// e.g. 5 gives pin_05b.png.
        /// </summary>
        void AddPaddedCircleIcon(int i)
        {
            if (Device.RuntimePlatform == "iOS")
            {
                CircleIconList1.Add(new IconList
                {
                    id = i,
                    circleIcon = "Pin_0" + (i).ToString() + "b.png"
                });
            }
            if (Device.RuntimePlatform == "Android")
            {
                CircleIconList1.Add(new IconList
                {
                    id = i,
                    circleIcon = "pin_0" + (i).ToString() + "b.png"
                });
            }
        }

        /// <summary>
        /// Adds a circle row without padding; the constructor uses it for ids 10 and 11.
        /// </summary>
        void AddUnpaddedCircleIcon(int i)
        {
            if (Device.RuntimePlatform == "iOS")
            {
                CircleIconList1.Add(new IconList
                {
                    id = i,
                    circleIcon = "Pin_" + (i).ToString() + "b.png"
                });
            }
            if (Device.RuntimePlatform == "Android")
            {
                CircleIconList1.Add(new IconList
                {
                    id = i,
                    circleIcon = "pin_" + (i).ToString() + "b.png"
                });
            }
        }
        /// <summary>
        /// Closes the popup without picking a marker, so neither PopUpData nor RefreshMainPage is
        /// sent.
        /// </summary>
        void OnButtonClicked(object sender, EventArgs args)
        {
            ClosePopup();
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // When the popup leaves the screen, drops any MyMessage subscription on PopUpData that
            // is held with this page as subscriber.
            MessagingCenter.Unsubscribe<MyMessage>(this, "PopUpData");
        }
    }
}
