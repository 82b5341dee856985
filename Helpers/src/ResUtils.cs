/*
 * Drops any earlier copy of the stored procedure, recreates it from an embedded SQL script, then
 * executes it, all through the shared LinqToDB connection.
 */
using Db.Utils;
using LinqToDB.Data;

namespace Helpers
{
    public static class ResUtils
    {
        public static int SynonymaRendezes(string noparam)
        {
            // Removing the old procedure first lets the embedded script run again; the method
            // returns 1 once all three statements have run.
            Db.Utils.Connection.LinqCon.Execute("IF OBJECT_ID('sp_RefreshSynomys', 'P') is not null drop procedure sp_RefreshSynomys");
            //Execs sql             
            Db.Utils.Connection.LinqCon.Execute(SqlHelper.GetSqlFromResource("Helpers.Res.sp_RefreshSynomys.sql"));
            Db.Utils.Connection.LinqCon.Execute("exec sp_RefreshSynomys");
            return 1;
        }


    }
}
