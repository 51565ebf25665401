/*
 * Pairs a country value with a language value and prints both.
 */
namespace BelteNex.Services.Models
{
    public class LanguageCountry
    {
        public string languageVal { get; set; }
        public string countryVal { get; set; }

        public LanguageCountry()
        {
        }
        /// <summary>
        /// The arguments come country first, then language, which is the reverse of the order of
        /// the properties.
        /// </summary>
        public LanguageCountry(string countryValue, string languageValue)
        {

            this.countryVal = countryValue;
            this.languageVal = languageValue;
        }

        public override string ToString()
        {
            // Example: country "X" and language "Y" give " countryVal: X languageVal: Y", with a
            // leading space.
            return string.Format(" countryVal: {0} languageVal: {1}", countryVal, languageVal);
        }
    }
}
