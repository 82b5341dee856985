/*
 * Runs a SQL script, split on GO lines, against SQL Server through a connection string reduced
 * from OLE DB form, and reports the result as 0 for success or 1 for failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Data;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.Linq;

namespace SQLExec
{
    public static class ScriptRunner
    {
        /// <summary>
        /// Scriptet futtat le az SSMS-en.
        /// GO utasítás képes elválasztania szekvenciálisan lefuttatandó programrészeket.
        /// </summary>
        /// <param name="conStr">Az adatbázis elérése</param>
        /// <param name="sqlCmd">Futtatni kívánt SQL kódblock</param>
        /// <returns></returns>
        public static int SSMSExecSQL([MarshalAs(UnmanagedType.BStr)] string conStr,[MarshalAs(UnmanagedType.BStr)] string sqlCmd)
        {
            try
            {
                // Multiline makes ^ and $ match on each line, so only a line holding nothing but
                // GO (in any case, with optional whitespace) splits the script. Batches run in
                // order on one connection without a transaction, so batches before a failing one
                // stay applied.
                string[] SQLCommands = Regex.Split(sqlCmd, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
                string sqlConStr = ConvertOLEtoSQL(conStr);

                using (SqlConnection connection = new SqlConnection(sqlConStr))
                {
                    connection.Open();
                    foreach (string commandString in SQLCommands)
                    {
                        if (commandString.Trim() != "")
                        {
                            using (SqlCommand command = new SqlCommand(commandString, connection))
                            {
                                // A timeout of 0 turns the command timeout off, so long batches
                                // are not cut short.
                                command.CommandTimeout = 0;
                                command.ExecuteNonQuery();
                            }
                        }
                    }
                }
                return 0;
            }
            catch (Exception hiba)
            {
                string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string ScriptHibaOut = Path.Combine(path, "ScriptHiba.txt");
                // Overwrites any earlier file; ASCIIEncoding turns non-ASCII characters of the
                // message into '?'.
                File.WriteAllText(ScriptHibaOut, hiba.Message, new ASCIIEncoding());
                return 1;
            }
        }
        /// <summary>
        /// Keeps only the segments that start with one of the listed keys, in their original order.
        /// For example, "Provider=SQLOLEDB;Data Source=srv;Initial Catalog=db" gives "Data
        /// Source=srv;Initial Catalog=db". The match is case-sensitive, and a segment with a
        /// leading space is dropped.
        /// </summary>
        private static string ConvertOLEtoSQL(string conStr)
        {
            List<string> opt = new List<string> { "Integrated Security", "Persist Security Info", "Initial Catalog", "Data Source", "Password", "User ID" };
            List<string> conlist = conStr.Split(';').ToList<string>();
            string New_SQL_conStr = string.Empty;
            List<string> getList = conlist.Where(w => opt.Any(Ex => w.StartsWith(Ex))).ToList<string>();
            foreach (string st in getList)
            {
                if (New_SQL_conStr != string.Empty) New_SQL_conStr += ";";
                New_SQL_conStr += st;
            }
            return New_SQL_conStr;
        }
    }
}
