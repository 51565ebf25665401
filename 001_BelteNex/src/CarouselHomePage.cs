/*
 * Builds a swipeable two-page carousel: MainPage first, then ShopsNearMeListPage constructed with
 * false.
 */
using Xamarin.Forms;

namespace BelteNex
{
    public class CarouselHomePage : CarouselPage
    {
        public CarouselHomePage()
        {

            this.Children.Add(new MainPage());
            this.Children.Add(new ShopsNearMeListPage(false));

        }
    }
}
