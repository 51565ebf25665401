/*
 * A ShopsResponse holds TableData tables, each with column names, rows of untyped cell values and
 * a total record count.
 */
using System.Collections.Generic;

namespace BelteNex.Services.ModelClasses
{
    public class TableData
    {
        public List<string> Columns { set; get; }

        public List<List<object>> Rows { set; get; }
        public int TotalRecNumber { get; set; }
    }

    public class ShopsResponse
    {
        public List<TableData> Table { get; set; }
    }
}
