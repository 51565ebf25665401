/*
 * One own-data column row: two ids, a sort value kept as a string, the column's value, name,
 * description and type, and an integer length.
 */
namespace BelteNex.Services.Models
{
    public class OwnData
    {
        public string cind_cli_id { get; set; }
        public string cind_dbcli_id { get; set; }
        public string sort { get; set; }
        public string ColValue { get; set; }
        public string ColName { get; set; }
        public string ColDesc { get; set; }
        public string ColType { get; set; }
        public int ColLength { get; set; }
    }
}
