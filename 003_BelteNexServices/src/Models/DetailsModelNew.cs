/*
 * Gathers one store's details: names, address, picture links, check-in and notification flags, and
 * lists of basic data, category data, own data, check-ins and other pictures. The lists have no
 * default value, so each stays null until assigned.
 */
using System.Collections.Generic;

namespace BelteNex.Services.Models
{
    public class DetailsModelNew
    {
        public string Name { get; set; }
        public string LegalName { get; set; }
        public string FormattedAddress { get; set; }
        public string PhotoURL { get; set; }
        public string PicturePath { get; set; }
        public bool HasCheckIns { get; set; }
        public bool HasNotifications { get; set; }
        public List<BasicData> BasicData { get; set; }
        public List<CategoriesData> CategoriesData { get; set; }
        public List<OwnData> OwnData { get; set; }
        public List<CheckInData> CheckInData { get; set; }

        //for others picture
        public List<OthersPictureStoreDetails> OthersPictures { get; set; }
    }
}
