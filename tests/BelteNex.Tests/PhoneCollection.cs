using System;
using System.IO;
using BelteNex.PhoneStandIn;
using Xunit;

namespace BelteNex.Tests
{
    /// <summary>
    /// Tests that drive the phone stand-in share one phone (Forms keeps its state in statics), so
    /// they run one after another. Each test starts the app afresh with StartPhone.
    /// </summary>
    [CollectionDefinition("Phone", DisableParallelization = true)]
    public class PhoneCollection
    {
        /// <summary>
        /// Starts BelteNex on the phone stand-in. The phone's data folder, the backend and the
        /// places service point at this machine unless the environment already says where.
        /// </summary>
        public static Phone StartPhone()
        {
            if (Environment.GetEnvironmentVariable("BELTENEX_DATA") == null)
                Environment.SetEnvironmentVariable("BELTENEX_DATA", Path.Combine(Path.GetTempPath(), "beltenex-tests-" + Environment.ProcessId));
            if (Environment.GetEnvironmentVariable("BELTENEX_BASE_URL") == null)
                Environment.SetEnvironmentVariable("BELTENEX_BASE_URL", "http://127.0.0.1:5080");
            if (Environment.GetEnvironmentVariable("BELTENEX_PLACES_URL") == null)
                Environment.SetEnvironmentVariable("BELTENEX_PLACES_URL", "http://127.0.0.1:5080");
            return Phone.Start();
        }

        /// <summary>Lets the app run until the screen shows the text, 30 s at most (the details read photos after the reply).</summary>
        public static string Until(Phone phone, string text)
        {
            var screen = phone.Show();
            for (int i = 0; i < 60 && !screen.Contains(text); i++)
                screen = phone.Run("wait 500");
            return screen;
        }
    }
}
