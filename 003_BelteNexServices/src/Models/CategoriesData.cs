/*
 * One category field row: an integer categ_id plus category, description, value and sort-help
 * strings.
 */
namespace BelteNex.Services.Models
{
    public class CategoriesData
    {
        public int categ_id { get; set; }
        public string fld_categ { get; set; }
        public string fld_desc { get; set; }
        public string fld_value { get; set; }
        public string fld_helpsort { get; set; }
    }
}
