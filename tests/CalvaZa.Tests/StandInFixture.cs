/*
 * Runs a separate SQL Server stub process for the xUnit "database" collection. It listens on the
 * port in the ConnectionString appSetting and keeps its data in a new temporary file. When the
 * collection ends, it is killed and that file and its -wal and -shm files are deleted. Db opens a
 * new connection from the same setting on each call, so tests can read or change rows directly.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using CalvaZa.Common;
using Xunit;

namespace CalvaZa.Tests
{
	/// <summary>
	/// Starts the SQL Server stand-in (stubs/SqlServer) on a fresh database file, at the port that
	/// the test's ConnectionString names, and stops it at the end.
	/// </summary>
	public sealed class StandInFixture : IDisposable
	{
		private readonly Process l_Server;
		private readonly string l_Database;

		public StandInFixture()
		{
			string strRoot = AppDomain.CurrentDomain.BaseDirectory;
			// Walks up from the output folder to the folder holding Enterprise.sln; trimming the
			// slash makes GetDirectoryName drop a whole segment.
			while (!File.Exists(Path.Combine(strRoot, "Enterprise.sln")))
			{
				strRoot = Path.GetDirectoryName(strRoot.TrimEnd('/'));
			}
			// The output folder's parent name, e.g. "Debug" for bin/Debug/net10.0/, picks the stub
			// build of the same configuration.
			string strConfiguration = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/')).Parent.Name;
			l_Database = Path.Combine(Path.GetTempPath(), "calvaza-tests-" + Guid.NewGuid().ToString("N") + ".db");
			int intPort = int.Parse(Regex.Match(AppConfig.UdfConfig["ConnectionString"], @"127\.0\.0\.1,(\d+)").Groups[1].Value);
			Directory.CreateDirectory(AppConfig.UdfConfig["AccessoriesPath"]);

			l_Server = Process.Start(new ProcessStartInfo("dotnet",
				"\"" + Path.Combine(strRoot, "stubs/SqlServer/bin", strConfiguration, "net10.0/SqlServer.dll") + "\" " + intPort + " \"" + l_Database + "\" \"" + Path.Combine(strRoot, "src/Sql/schema.sql") + "\"")
				{ UseShellExecute = false });
			// Polls up to 300 times, 100 ms apart (about 30 seconds), and returns once a TCP
			// connection succeeds.
			for (int i = 0; i < 300; i++)
			{
				try
				{
					using (new TcpClient("127.0.0.1", intPort)) { return; }
				}
				catch (SocketException)
				{
					Thread.Sleep(100);
				}
			}
			throw new InvalidOperationException("the SQL Server stand-in did not start");
		}

		public void Dispose()
		{
			// Waiting for exit first means the process no longer holds the files being deleted.
			l_Server.Kill();
			l_Server.WaitForExit();
			foreach (string strSuffix in new[] { "", "-wal", "-shm" })
			{
				File.Delete(l_Database + strSuffix);
			}
		}
	}

	/// <summary>
	/// Direct reads and writes of the test database, for what the library's classes do not show.
	/// </summary>
	public static class Db
	{
		public static int Count(string strSql)
		{
			using (SqlConnection objConnection = new SqlConnection(AppConfig.UdfConfig["ConnectionString"]))
			{
				objConnection.Open();
				return (int)new SqlCommand(strSql, objConnection).ExecuteScalar();
			}
		}

		// Title and number of each row, in the order of the number: "B1,C2,A3"
		public static string Order(string strTable, string strWhere, string strColumn)
		{
			DataTable objTable = new DataTable();
			new SqlDataAdapter("SELECT Title," + strColumn + " FROM " + strTable + " WHERE " + strWhere + " ORDER BY " + strColumn, AppConfig.UdfConfig["ConnectionString"]).Fill(objTable);
			string strOrder = "";
			foreach (DataRow objRow in objTable.Rows)
			{
				// Title and number are joined with no separator.
				strOrder += (strOrder == "" ? "" : ",") + objRow[0] + objRow[1];
			}
			return strOrder;
		}

		public static void Exec(string strSql)
		{
			using (SqlConnection objConnection = new SqlConnection(AppConfig.UdfConfig["ConnectionString"]))
			{
				objConnection.Open();
				new SqlCommand(strSql, objConnection).ExecuteNonQuery();
			}
		}
	}

	/// <summary>
	/// Test classes marked [Collection("database")] share one fixture instance.
	/// </summary>
	[CollectionDefinition("database")]
	public class DatabaseCollection : ICollectionFixture<StandInFixture>
	{
	}
}
