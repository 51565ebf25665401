/*
 * Static slots shared across the process: a platform name, a property dictionary and two Action
 * delegates. Each stays null until some code assigns it.
 */
using System;
using System.Collections.Generic;

namespace BelteNex.Services.Models
{
    public static class Globals
    {
        public static string RuntimePlatform { get; set; }
        public static IDictionary<string, object> ApplicationProperties { get; set; }

        public static Action SavePropertiesAsync { get; set; }

        public static Action OfflineSync { get; set; }
    }
}
