/*
 * One log entry: user, country, language, current and previous page, stack text, message and the
 * DateTime it was logged.
 */
using System;

namespace BelteNex.Services.Models
{
    public class LogInfo
    {
        public string user { get; set; }
        public string country { get; set; }
        public string language { get; set; }
        public string currentPage { get; set; }
        public string previousPage { get; set; }
        public string logStack { get; set; }
        public string logMessage { get; set; }
        public DateTime logTime { get; set; }
    }
}
