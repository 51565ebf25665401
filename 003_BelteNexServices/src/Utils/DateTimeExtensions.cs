using System;

namespace BelteNex.Services.Utils
{
    static class DateTimeExtensions
    {
        /// <summary>
        /// This method will take the DateTime and make sure it is in the right timezone
        /// </summary>
        public static DateTime TDLocalDateTime(this DateTime forDateTime)
        {
            // Treats the value as UTC+2; Kind Utc, or Local with another offset, throws.
            var offSetTime = new DateTimeOffset(forDateTime, TimeSpan.FromHours(2));

            var localTime = offSetTime.ToLocalTime();
            
            return localTime.DateTime;
        }
        
    }
}
