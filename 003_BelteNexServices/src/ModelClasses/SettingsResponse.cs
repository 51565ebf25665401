/*
 * Plain data holders for a settings payload. SettingsResponse gathers country and language pairs,
 * shared queries, categories, own-field items, check-in column names and operators. It also
 * carries scalar flags, distances and display values. Operator pairs a DataType string with its
 * list of Oplist entries, each a symbol and a name. Nothing here has logic: every value is
 * whatever the code filling the object sets, and every list stays null until assigned.
 */
using System;
using System.Collections.Generic;

namespace BelteNex.Services.ModelClasses
{
    public class CountryLanguage
    {
        public string Country { get; set; }
        public string CountryShort { get; set; }
        public string Language { get; set; }
        public string LanguageShort { get; set; }
    }

    public class Category
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class OwnFieldItem
    {
        public string id { get; set; }
        public string name { get; set; }
        /// <summary>
        /// value is typed object, so it can hold any kind of value. The separate type string sits
        /// beside it and is not checked against it.
        /// </summary>
        public object value { get; set; }
        public string type { get; set; }
    }

    public class SettingsResponse
    {
        public List<CountryLanguage> CountryLanguageGroup { get; set; }
        /// <summary>
        /// The elements are typed object, so nothing here limits what a shared query holds.
        /// </summary>
        public List<object> UserSharedQueries { get; set; }
        public List<Category> Categories { get; set; }
        public List<OwnFieldItem> OwnFieldItems { get; set; }
        public List<string> CheckInColumns { get; set; }
        public List<Operator> Operators { get; set; }
        public string countryVal { get; set; }
        public string country { get; set; }
        public string languageVal { get; set; }
        public string language { get; set; }
        public string distanceUnitVal { get; set; }
        public string countryIsoCode { get; set; }
        public string distanceUnit { get; set; }
        public string dataAreaVal { get; set; }
        public string dataArea { get; set; }
        public bool continueWithAccount { get; set; }
        public bool hasOwnData { get; set; }
        public bool isOwndataEditAllowed { get; set; }
        public bool hasHierarchies { get; set; }
        public bool hasCustNotifications { get; set; }
        public string dataStatus { get; set; }
        public string mapLegend { get; set; }
        public string upd_message { get; set; }
        public string upd_url { get; set; }
        public string mapLegendCritId { get; set; }
        public int distance4ShopsNearMe { get; set; }
        public int distance4Search { get; set; }
        public bool capturePictures { get; set; }
        public bool restrictedCNBasicData { get; set; }
        public bool searchByCaltaviaInMap { get; set; }
    }
    public class Operator
    {
        public string DataType { get; set; }
        public List<Oplist> oplist { get; set; }
    }

    /// <summary>
    /// Oplist is the only class in this file marked Serializable.
    /// </summary>
    [Serializable]
    public class Oplist
    {
        public string OperatorSymbol { get; set; }
        public string OperatorName { get; set; }
    }
}
