/*
 * One field row: description, value, expression, integer order and category, all plain settable
 * properties.
 */
namespace BelteNex.Services.Models
{
    public class BasicData
    {
        public string fld_desc { get; set; }
        public string fld_value { get; set; }
        public string fld_expr { get; set; }
        public int fld_order { get; set; }
        public string fld_categ { get; set; }
    }
}
