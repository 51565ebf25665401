/*
 * Hides the Android soft keyboard when shared code asks for it; the Xamarin.Forms dependency
 * attribute registers this class as the IKeyBoardDismissService implementation.
 */
using Android.Content;
using Android.Views.InputMethods;
using BelteNex.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(BelteNex.Droid.DependencySevices.AndroidForceKeyboardDismissalService))]

namespace BelteNex.Droid.DependencySevices
{
    public class AndroidForceKeyboardDismissalService:IKeyBoardDismissService
    {
      
        public void DismissKeyboard()
        {
            InputMethodManager inputMethodManager = InputMethodManager.FromContext(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.ApplicationContext);
            // The decor view's window token names the current activity's window, and NotAlways
            // hides the keyboard unless it was shown with a forced request.
            inputMethodManager.HideSoftInputFromWindow(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.Window.DecorView.WindowToken, HideSoftInputFlags.NotAlways);
        }
    }
}
