/*
 * Holds one notification's store details. The check-in and notification flags are strings, not
 * bools, and categories are a list of string lists. NewNotificationFields wraps a list of these
 * under ClassVars. NotificationImage pairs an id with base64 image text.
 */
using System.Collections.Generic;

namespace BelteNex.Services.Models
{
    public class NotificationDetailModel
    {
        public string Name { get; set; }
        public string LegalName { get; set; }
        public string FormattedAddress { get; set; }
        public string HasCheckIns { get; set; }
        public string HasNotifications { get; set; }
        public string PicturesPath { get; set; }
        public string PhotoURL { get; set; }
        public List<List<string>> Categories { get; set; }
    }

    public class NewNotificationFields
    {
        public List<NotificationDetailModel> ClassVars { get; set; }
    }

    public class NotificationImage
    {
        public string id { get; set; }
        public string base64String { get; set; }
    }
}
