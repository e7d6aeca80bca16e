/*
 * Tells whether a DataSet exists and holds at least one table.
 */
using System.Data;

namespace XFrame.Util
{
    public static class DataTableUtils
    {
        public static bool HasTables(DataSet ds)
        {
            return ds != null && ds.Tables.Count > 0;
        }
    }
}
