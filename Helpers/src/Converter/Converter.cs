/*
 * Turns a list of key/value collections, such as dictionaries, into a DataTable with one column
 * per key of the first item and one row per item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Helpers.Converter
{
    public static class Converter
    {
        public static DataTable ToDataTable<T>(List<T> items)
        {
            DataTable dtDataTable = new DataTable();

            // An empty list gives a table with no columns.
            if (items.Count < 1)
                return dtDataTable;

            //Get all the properties
            var Props = ((IEnumerable)items[0]).Cast<dynamic>();
            Props.Select(p => p.Key).ToList().ForEach(col => {
                dtDataTable.Columns.Add(col);
            });

            items.Cast<dynamic>().ToList().ForEach(data =>
            {
                DataRow dr = dtDataTable.NewRow();
                ((IEnumerable)data).Cast<dynamic>().ToList().ForEach(Col =>
                {
                    // A key missing from the first item has no column, so setting it throws.
                    dr[Col.Key] = Col.Value;
                });

                dtDataTable.Rows.Add(dr);
            });

            return dtDataTable;
        }
    }
}
