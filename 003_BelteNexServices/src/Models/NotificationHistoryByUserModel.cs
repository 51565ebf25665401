/*
 * Models one notification history entry for a store, holding a list of Field rows. Computed
 * properties expose the shop name, type, city and street, and their labels. Each computed property
 * picks its source by TDLinx: for exactly "00000000" it reads apinote_value or fld_name from
 * fields at a fixed position. For any other value it returns the matching plain property or a
 * stored label. EditNotificationFields wraps a Field list under Table.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace BelteNex.Services.Models
{
    /// <summary>
    /// One notification field. The "00000000" getters read apinote_value for values and fld_name
    /// for labels.
    /// </summary>
    public class Field
    {
        public string critid { get; set; }
        public string fld_categ { get; set; }
        public string fld_name { get; set; }
        public string fld_alias { get; set; }
        public string fld_expr { get; set; }
        public string value { get; set; }
        public string apinote_value { get; set; }
    }

    public class NotificationHistoryByUserModel
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public string City { get; set; }
        public string Street { get; set; }
        public string Id { get; set; }
        public string TDLinx { get; set; }
        public string ChangedBy { get; set; }
        public string changedAt { get; set; }
        public string NotifiedBy { get; set; }
        /// <summary>
        /// NotificationDateFormat is a DateTime, while NotifiedAt, changedAt and DateConvertFormat
        /// are strings, and nothing here keeps them in step.
        /// </summary>
        public DateTime NotificationDateFormat { get; set; }
        public string NotifiedByID { get; set; }
        public string NotifiedAt { get; set; }
        public string Status { get; set; }
        public string Comment { get; set; }
        public string ReviewComment { get; set; }
        public string GeoCode { get; set; }
        public string CheckGeoCode { get; set; }
        public string Picture { get; set; }
        public string DateConvertFormat { get; set; }
        public List<Field> fields { get; set; }


        #region Overrite Result

        /// <summary>
        /// Backing labels for the case where TDLinx is not "00000000". They are set only through
        /// the label setters and stay null until set.
        /// </summary>
        string typeLabel;
        string cityLabel;
        string addressLabel;

        public string ShopName
        {
            get
            {
                var shopName = string.Empty;
                // Equals is called on TDLinx itself, so TDLinx must be set before any of these
                // getters run. The string comparison is exact and ordinal.
                if (TDLinx.Equals("00000000"))
                {
                    // Reads position 0 without a count check, so fields must hold at least one
                    // element here.
                    shopName = fields[0].apinote_value;
                }
                else
                {
                    shopName = Name;
                }
                return shopName;
            }
        }

        /// <summary>
        /// Position 3 holds the address. With four or more fields the "00000000" case returns
        /// fields[3].apinote_value, with fewer it returns an empty string, and any other TDLinx
        /// returns Street.
        /// </summary>
        public string Address1
        {
            get
            {
                var street = string.Empty;
                if (TDLinx.Equals("00000000"))
                {
                    if (fields.Count > 3)
                    {
                        street = fields[3].apinote_value; //Address
                    }
                }
                else
                {
                    street = Street;
                }
                return street;
            }
        }


        public string ShopType
        {
            get
            {
                var type = string.Empty;
                if (TDLinx.Equals("00000000"))
                {
                    // Count >= 2 is the same test as Count > 1. Example: three fields give
                    // fields[1].apinote_value, and one field gives an empty string.
                    if (fields.Count >= 2)
                    {
                        type = fields[1].apinote_value;
                    }
                }
                else
                {
                    type = Type;
                }
                return type;
            }
        }

        /// <summary>
        /// Position 2 holds the city and is used when there are at least three fields; otherwise
        /// the result is empty.
        /// </summary>
        public string ShopCity
        {
            get
            {
                var city = string.Empty;
                if (TDLinx.Equals("00000000"))
                {
                    if (fields.Count > 2)
                    {
                        city = fields[2].apinote_value; //City
                    }
                }
                else
                {
                    city = City;
                }
                return city;
            }
        }

        /// <summary>
        /// For "00000000" the getter reads fields[3].fld_name and ignores any set value. The setter
        /// matters only for other TDLinx values, where the stored addressLabel is returned.
        /// </summary>
        public string ShopAddressLabel
        {
            get
            {
                var label = string.Empty;
                if (TDLinx.Equals("00000000"))
                {
                    if (fields.Count > 3)
                    {
                        label = fields[3].fld_name;  //Address
                    }
                }
                else
                {
                    label = addressLabel;
                }
                return label;
            }
            set
            {
                addressLabel = value;
            }
        }


        /// <summary>
        /// Same split as ShopAddressLabel, at position 1: a set value is returned only when TDLinx
        /// is not "00000000".
        /// </summary>
        public string ShopTypeLabel
        {
            get
            {
                var label = string.Empty;
                if (TDLinx.Equals("00000000"))
                {
                    if (fields.Count >= 2)
                    {
                        label = fields[1].fld_name;
                    }
                }
                else
                {
                    label = typeLabel;
                }
                return label;
            }
            set
            {
                typeLabel = value;
            }
        }

        /// <summary>
        /// Same split at position 2: a set value is returned only when TDLinx is not "00000000".
        /// </summary>
        public string ShopCityLabel
        {
            get
            {
                var label = string.Empty;
                if (TDLinx.Equals("00000000"))
                {
                    if (fields.Count > 2)
                    {
                        label = fields[2].fld_name;  //City
                    }
                }
                else
                {
                    label = cityLabel;
                }
                return label;
            }
            set
            {
                cityLabel = value;
            }
        }
        #endregion

        public ObservableCollection<NotificationImage> ImageCollection { get; set; }

    }

    public class EditNotificationFields
    {
        public List<Field> Table { get; set; }
    }
}
