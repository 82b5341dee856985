/*
 * Holds the shared SQL Server connections as static properties and builds SqlClient connection
 * strings, either by filtering an OLE DB style string or from SqlParams. Callers set the
 * properties, and the other helpers read LinqCon from here, so it must be set before they run.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Linq;
using LinqToDB.Data;

namespace Db.Utils
{
    public static class Connection
    {
        #region SQLCon

        public static SqlConnection SQLCon { get; set; }
        #endregion

        #region LinqCon

        public static DataConnection LinqCon { get; set; }

        #endregion

        public static string GetConnectionString(string berConnectionString)
        {
            return ConvertOLEtoSQL(berConnectionString);
        }

        public static string GetConnectionStringForTempDB(string berConnectionString)
        {
            // The builder adds or replaces the catalog before the result passes through the same
            // filtering as GetConnectionString.
            OleDbConnectionStringBuilder berConSB = new OleDbConnectionStringBuilder(berConnectionString);
            berConSB["Initial Catalog"] = "tempdb";

            return ConvertOLEtoSQL(berConSB.ToString());
        }

        /// <summary>
        /// Visszaadja az initial catalog-ot. Ha nincs, akkor "master"-rel tér vissza.
        /// </summary>
        public static string GetInitialCatalog(string berConnectionString)
        {
            OleDbConnectionStringBuilder berConSB = new OleDbConnectionStringBuilder(berConnectionString);
            object ic = berConSB["Initial Catalog"];

            return (ic == null) ? "master" : ic.ToString();
        }

        private static string ConvertOLEtoSQL(string conStr)
        {
            var sql_keywords = new List<string>() { "Integrated Security", "Persist Security Info", "Initial Catalog", "Data Source", "Password", "User ID" };
            // Example: "Provider=x; Data Source=srv;Initial Catalog=db;User ID=u" keeps the last
            // three parts and returns "Data Source=srv;Initial Catalog=db;User
            // ID=u;Pooling=false".
            var conparts = conStr.Split(';').Select(e => e.Trim()).ToList();
            string result = string.Empty;
            // Prefix match ignores case and the spaces around each part, so " Password=x" and
            // "password=x" are kept.
            var keptParts = conparts.Where(e => sql_keywords.Any(x => e.StartsWith(x, StringComparison.OrdinalIgnoreCase))).ToList();
            foreach (var item in keptParts) { if (result != string.Empty) { result += ";"; }; result += item; }
            // Pooling is turned off here as in MakeConnectionString; when no part is kept the
            // result starts with the semicolon.
            result += ";Pooling=false";

            return result;
        }

        public static string MakeConnectionString(SqlParams sqlParams, string initial_Catalog = "master")
        {
            // An empty server name gives an empty string rather than a string without a data
            // source.
            if (sqlParams.SqlServer == string.Empty)
            {
                return string.Empty;
            }

            SqlConnectionStringBuilder result = new SqlConnectionStringBuilder();
            result.DataSource = sqlParams.SqlServer;
            // Windows authentication clears user and password, while a SQL login keeps them and
            // sets Persist Security Info.
            result.IntegratedSecurity = sqlParams.Sspi;
            result.PersistSecurityInfo = !sqlParams.Sspi;
            result.UserID = sqlParams.Sspi ? "" : sqlParams.User;
            result.Password = sqlParams.Sspi ? "" : sqlParams.Pw;
            result.InitialCatalog = initial_Catalog;
            result.Pooling = false;

            return result.ConnectionString;
        }
    }
}
