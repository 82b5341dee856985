using System;
using System.Data.SqlClient;
using Db.Utils;
using LinqToDB.Data;
using Xunit;

namespace Bridario.Tests
{
    /// <summary>
    /// Shared test fixture: a database of its own on the SQL Server stand-in for one test class
    /// (IClassFixture&lt;SqlServerFixture&gt;), made at the start and dropped at the end.
    /// BRIDARIO_TEST_SQL holds the server's connection string (.ci/run sets it, e.g.
    /// "Data Source=127.0.0.1,14344;User ID=sa;Password=x"); without it [SqlFact] tests are skipped.
    /// Classes that set the code's process-wide statics (Connection.LinqCon, L4NWrapper.LogFilePath,
    /// IoHelper.BasePath), and those that show windows (Mono's Windows Forms hangs when two
    /// threads show them at once), join [Collection(SqlServerFixture.Serial)], which runs alone.
    /// </summary>
    public class SqlServerFixture : IDisposable
    {
        public const string Serial = "Serial";
        public static readonly string Server = Environment.GetEnvironmentVariable("BRIDARIO_TEST_SQL");

        public readonly string Database = "t" + Guid.NewGuid().ToString("N").Substring(0, 16);

        /// <summary>The queue the payroll program hands a job's parameters XML through (TestSupport.Call).</summary>
        public const string QueueTable = "create table Queue_Paramters (Id uniqueidentifier primary key, Paramter nvarchar(max))";

        /// <summary>The settings table s_beallitasok with ufn_GetConfig and scsp_SetConfig, as the payroll database has them.</summary>
        public static readonly string[] ConfigObjects =
        {
            "create table s_beallitasok (BeallitasNev nvarchar(100), BeallitasErtek nvarchar(max))",
            "create function dbo.ufn_GetConfig(@name nvarchar(100)) returns nvarchar(max) as begin return (select BeallitasErtek from s_beallitasok where BeallitasNev = @name) end",
            @"create procedure dbo.scsp_SetConfig @name nvarchar(100), @value nvarchar(max) as
              if exists (select 1 from s_beallitasok where BeallitasNev = @name) update s_beallitasok set BeallitasErtek = @value where BeallitasNev = @name
              else insert into s_beallitasok (BeallitasNev, BeallitasErtek) values (@name, @value)",
        };

        public SqlServerFixture()
        {
            if (Server != null) ExecuteIn("master", $"create database {Database}");
        }

        public static string ConnectionString(string database) =>
            new SqlConnectionStringBuilder(Server) { InitialCatalog = database, Pooling = false }.ConnectionString;

        /// <summary>Runs each T-SQL batch in the given database.</summary>
        public static void ExecuteIn(string database, params string[] batches)
        {
            using (var db = new DataConnection("SqlServer", ConnectionString(database)))
                foreach (string batch in batches) db.Execute(batch);
        }

        public void Execute(params string[] batches) => ExecuteIn(Database, batches);

        /// <summary>Runs one statement in this database, the values as parameters (@name for values.name).</summary>
        public void ExecuteWith(string sql, object values)
        {
            using (var db = new DataConnection("SqlServer", ConnectionString(Database))) db.Execute(sql, values);
        }

        /// <summary>Puts a setting into this database's s_beallitasok (ConfigObjects).</summary>
        public void Setting(string name, string value) => ExecuteWith("insert into s_beallitasok values (@name, @value)", new { name, value });

        /// <summary>Opens this database as Connection.LinqCon, the connection the code under test uses.</summary>
        public DataConnection Open()
        {
            Connection.LinqCon?.Dispose();
            return Connection.LinqCon = new DataConnection("SqlServer", ConnectionString(Database));
        }

        public virtual void Dispose()
        {
            Connection.LinqCon?.Dispose();
            Connection.LinqCon = null;
            // The code under test may have opened pooled connections (ScriptRunner does).
            SqlConnection.ClearAllPools();
            if (Server != null) ExecuteIn("master", $"drop database {Database}");
        }
    }

    [CollectionDefinition(SqlServerFixture.Serial, DisableParallelization = true)]
    public class SerialCollection { }

    /// <summary>A fact that needs the SQL Server stand-in: skipped when BRIDARIO_TEST_SQL is not set.</summary>
    public sealed class SqlFactAttribute : FactAttribute
    {
        public SqlFactAttribute()
        {
            if (SqlServerFixture.Server == null) Skip = "BRIDARIO_TEST_SQL is not set";
        }
    }
}
