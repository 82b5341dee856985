// Plain stand-in for SQL Server, written for this project's tests: the program. It reads its
// settings, prepares the PostgreSQL database (each SQL Server database is a schema in it) and
// serves TDS on 127.0.0.1 at the configured port, one thread per connection.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Threading;
using Npgsql;

namespace SqlServerStandIn;

sealed class Settings
{
	/// <summary>
	/// Defaults to 14330, not SQL Server's usual 1433.
	/// </summary>
	public int Port { get; set; } = 14330;
	public Dictionary<string, string> Logins { get; set; } = new Dictionary<string, string>();
	public string Postgres { get; set; }
	public string ProductVersion { get; set; } = "15.0.2000.5";
	public string Collation { get; set; } = "SQL_Latin1_General_CP1_CI_AS";
	public string Edition { get; set; } = "Express Edition (64-bit)";
	public bool Log { get; set; }
	/// <summary>
	/// Three numbers, with the fourth part dropped: "15.0.2000.5" gives 15, 0, 2000, and the
	/// padding lets "16" give 16, 0, 0.
	/// </summary>
	public int[] Ver => (ProductVersion + ".0.0").Split('.').Take(3).Select(int.Parse).ToArray();
}

static class Program
{
	static int Main(string[] args)
	{
		Console.WriteLine("SQL Server stand-in: a plain stand-in for SQL Server, written for this project's tests.");
		Console.WriteLine("It serves TDS on 127.0.0.1 and runs the statements on PostgreSQL; it is not SQL Server.");
		string path = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "settings.json");
		var s = Session.S = JsonSerializer.Deserialize<Settings>(File.ReadAllText(path),
			new JsonSerializerOptions { ReadCommentHandling = JsonCommentHandling.Skip, PropertyNameCaseInsensitive = true, AllowTrailingCommas = true });
		Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

		var cs = new NpgsqlConnectionStringBuilder(s.Postgres) { CommandTimeout = 0 };
		using (var c = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(cs.ConnectionString) { Database = "postgres", Pooling = false }.ConnectionString))
		{
			c.Open();
			using var q = new NpgsqlCommand("select 1 from pg_database where datname = $1", c) { Parameters = { new NpgsqlParameter { Value = cs.Database } } };
			if (q.ExecuteScalar() == null) new NpgsqlCommand($"create database \"{cs.Database.Replace("\"", "\"\"")}\"", c).ExecuteNonQuery();
		}
		Session.Admin = NpgsqlDataSource.Create(cs.ConnectionString);
		using (var init = Session.Admin.CreateCommand(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "init.sql")))) init.ExecuteNonQuery();
		using (var names = Session.Admin.CreateCommand("select lname, name from _tds.names"))
		using (var r = names.ExecuteReader())
			while (r.Read()) Session.NameMap[r.GetString(0)] = r.GetString(1);

		foreach (var sig in new[] { PosixSignal.SIGTERM, PosixSignal.SIGINT }) PosixSignalRegistration.Create(sig, _ => Environment.Exit(0));
		// Listens on the loopback address only, so clients on other machines cannot connect.
		var listener = new TcpListener(IPAddress.Loopback, s.Port);
		listener.Start();
		Console.WriteLine($"Listening on 127.0.0.1:{s.Port}; PostgreSQL database '{cs.Database}' on {cs.Host}:{cs.Port}; logins: {string.Join(", ", s.Logins.Keys)}.");
		while (true)
		{
			var client = listener.AcceptTcpClient();
			new Thread(() => new Session(client).Run()) { IsBackground = true }.Start();
		}
	}
}
