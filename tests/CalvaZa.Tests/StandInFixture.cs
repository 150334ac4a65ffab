using System;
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

		public StandInFixture()
		{
			string strRoot = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(strRoot, "Enterprise.sln")))
			{
				strRoot = Path.GetDirectoryName(strRoot.TrimEnd('/'));
			}
			string strConfiguration = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/')).Parent.Name;
			string strDatabase = Path.Combine(Path.GetTempPath(), "calvaza-tests-" + Guid.NewGuid().ToString("N") + ".db");
			int intPort = int.Parse(Regex.Match(AppConfig.UdfConfig["ConnectionString"], @"127\.0\.0\.1,(\d+)").Groups[1].Value);
			Directory.CreateDirectory(AppConfig.UdfConfig["AccessoriesPath"]);

			l_Server = Process.Start(new ProcessStartInfo("dotnet",
				"\"" + Path.Combine(strRoot, "stubs/SqlServer/bin", strConfiguration, "net10.0/SqlServer.dll") + "\" " + intPort + " \"" + strDatabase + "\" \"" + Path.Combine(strRoot, "src/Sql/schema.sql") + "\"")
				{ UseShellExecute = false });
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
			l_Server.Kill();
			l_Server.WaitForExit();
		}
	}

	[CollectionDefinition("database")]
	public class DatabaseCollection : ICollectionFixture<StandInFixture>
	{
	}
}
