using System.Collections.Generic;
using System.Reflection;
using BelteNex.Helpers;
using BelteNex.PhoneStandIn;
using BelteNex.Services.ModelClasses;
using BelteNex.Services.Utils;
using BelteNex.ViewModels;
using Xamarin.Forms;

namespace BelteNex.Tests
{
    /// <summary>
    /// The app as a successful sign-in leaves it. The backend stand-in refuses every sign-in, as
    /// the licence check does (DESIGN.md), so a test stores what AuthService's success path stores
    /// for the backend's one user, then runs SignInPage's own NavigationToNextPage.
    /// </summary>
    public static class SignedIn
    {
        public static Phone Start()
        {
            var phone = PhoneCollection.StartPhone();
            phone.Run("gps 48.2082 16.3738");
            System.Threading.Tasks.Task navigated = null;
            phone.Do(() =>
            {
                MySettings.Cookies = new List<TDCookie>();
                MySettings.UserID = 4711;
                MySettings.ClientID = 12;
                var props = Application.Current.Properties;
                props["TDUserName"] = "Anna Berger";
                props["USER_EMIALID"] = CryptoCode.Encrypt("anna.berger@beltenex.example", AuthViewModel.secret);
                var page = ((NavigationPage)Application.Current.MainPage).CurrentPage;
                navigated = (System.Threading.Tasks.Task)typeof(SignInPage).GetMethod("NavigationToNextPage", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, null);
            });
            // NavigationToNextPage waits 5 s for the app data before it shows the map page.
            for (int i = 0; i < 120 && !navigated.IsCompleted; i++)
                phone.Wait(250);
            Xunit.Assert.True(navigated.IsCompleted, "Sign-in's NavigationToNextPage did not end.\n" + phone.Show());
            return phone;
        }
    }
}
