using System.Collections.Generic;
using BelteNex.Services.ModelClasses;

namespace BelteNex.Helpers
{
    /// <summary>
    /// The signed-in session: its cookies, the user and client ids, the user's settings and the
    /// chosen data area. Held in memory for the app's run.
    /// </summary>
    public static class MySettings
    {
        private static List<TDCookie> _cookies = new List<TDCookie>();

        /// <summary>
        /// Sent with every request. Setting null stores an empty list.
        /// </summary>
        public static IEnumerable<TDCookie> Cookies
        {
            get
            {
                return _cookies;
            }
            set
            {
                _cookies = value == null ? new List<TDCookie>() : new List<TDCookie>(value);
            }
        }

        public static int UserID { get; set; }

        public static int ClientID { get; set; }

        public static SettingsResponse TDUserSettingsData { get; set; }

        public static string DataAreaInfo { get; set; }

        /// <summary>
        /// Drops the session cookies; the next request goes without them until a new sign-in.
        /// </summary>
        public static void ClearSession()
        {
            _cookies = new List<TDCookie>();
        }
    }
}
