/*
 * Loads text resources from an assembly and runs SQL text into DataTables through
 * Connection.LinqCon. GetDataTableFromResource chains the two, turning resource text into a query
 * result.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;
using LinqToDB.Data;

namespace Db.Utils
{
    public static class SqlHelper
    {
        public static string GetSqlFromResource(string resourceName)
        {
            string strqry = string.Empty;
            // The part before the first dot names the assembly, e.g. "Db.Queries.list.sql" loads
            // assembly Db and then asks it for the full resource name.
            string[] part = resourceName.Split('.');

            // The domain is unloaded in the finally block, including when loading or reading
            // fails.
            AppDomain newDomain = AppDomain.CreateDomain(part[0]);

            try
            {
                Assembly resourceAssembly = newDomain.Load(part[0]);
                var resNames = resourceAssembly.GetManifestResourceNames();
                using (Stream res = resourceAssembly.GetManifestResourceStream(resourceName))
                {
                    if (res != null)
                    {
                        // Names containing .csv are read in the system default encoding, and their
                        // lower-case accented vowels are replaced by plain ones, e.g. "bér"
                        // becomes "ber"; upper-case letters stay as they are.
                        if (resourceName.Contains(".csv"))
                        {
                            strqry = new StreamReader(res, System.Text.Encoding.Default).ReadToEnd();
                            strqry = strqry.Replace("á", "a").Replace("é", "e").Replace("í", "i").Replace("ó", "o")
                                            .Replace("ü", "u").Replace("ű", "u").Replace("ö", "o").Replace("ő", "o").Replace("ú", "u");
                        }
                        else { strqry = new StreamReader(res).ReadToEnd(); }
                    }
                }
            }
            finally { AppDomain.Unload(newDomain); }

            // A missing resource returns an empty string.
            return strqry;
        }

        public static DataTable GetDataTableFromResource(string resourceName)
        {
            string strqry = GetSqlFromResource(resourceName);
            return GetDataTableFromString(strqry);
        }

        public static DataTable GetDataTableFromString(string strqry)
        {
            DataTable result = new DataTable();

            // A null or empty string, e.g. from a missing resource, gives an empty table.
            if (!string.IsNullOrEmpty(strqry))
            {
                using (DataReaderAsync reader = Connection.LinqCon.ExecuteReader(strqry))
                {
                    // Load reads the reader's rows into the table, and the using block disposes
                    // the reader afterwards.
                    result.Load(reader.Reader);
                }
            }

            return result;
        }
    }
}
