/*
 * Shows two swipeable child pages built from the same TDLinx value, detail first and hierarchies
 * second, with the navigation bar turned on.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelteNex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StoreAndHierrachyTabbedPage : CarouselPage
    {
        public StoreAndHierrachyTabbedPage(string TDLinx)
        {
            InitializeComponent();

            // Added first, so this page is shown before the hierarchy page.
            this.Children.Add(new StoreDetailInfo(TDLinx, false));
            this.Children.Add(new StoreHierrachiesInfo(TDLinx));
            NavigationPage.SetHasNavigationBar(this, true);

        }
    }
}
