/*
 * Checks that a newly started phone opens on the sign-in screen with its three input controls, and
 * that the toolbar colour strip turns from green to red after the offline command.
 */
using Xunit;

namespace BelteNex.Tests
{
    [Collection("Phone")]
    public class StartTests
    {
        [Fact]
        public void StartShowsTheSignInScreenWithItsFields()
        {
            var phone = PhoneCollection.StartPhone();

            var screen = phone.Show();

            Assert.Contains("== SignInPage", screen);
            Assert.Contains("emailEntry", screen);
            Assert.Contains("uPEntry", screen);
            Assert.Contains("signInbtn", screen);
            Assert.Contains("stackToolbarColor Label \"\" bg=#00F000 (green)", screen);
            Assert.Contains("stackToolbarColor Label \"\" bg=#FF0000 (red)", phone.Run("offline"));
            // Undoes the offline command so the phone is online again.
            phone.Run("online");
        }
    }
}
