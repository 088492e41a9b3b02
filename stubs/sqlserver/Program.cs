// A stand-in for SQL Server for this project's tests and runs: a TDS server on 127.0.0.1 that runs the T-SQL it is sent
// on PostgreSQL. Usage:
//   sqlserver --pg "<Npgsql connection string>" [--port 1433] [--trace]      serve
//   sqlserver --pg "<...>" --init <db> [--load <dir>]                         recreate database <db> and load <dir>/**/*.sql
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlStandIn
{
	public static class Program
	{
		public static string PgConn = "Host=127.0.0.1;Port=5432;Username=postgres";
		public static bool Trace;

		public static int Main(string[] args)
		{
			int port = 1433;
			string init = null, load = null;
			for (int i = 0; i < args.Length; i++)
			{
				switch (args[i])
				{
					case "--port": port = int.Parse(args[++i]); break;
					case "--pg": PgConn = args[++i]; break;
					case "--init": init = args[++i]; break;
					case "--load": load = args[++i]; break;
					case "--trace": Trace = true; break;
					default: Console.Error.WriteLine("unknown argument " + args[i]); return 2;
				}
			}
			if (init != null)
			{
				try { Session.Init(init.ToLowerInvariant(), load); return 0; }
				catch (Exception e) { Console.Error.WriteLine("error: " + (e is Npgsql.PostgresException pe ? pe.MessageText : e.Message)); return 1; }
			}
			var l = new TcpListener(IPAddress.Loopback, port);
			l.Start();
			Console.WriteLine("sqlserver stand-in listening on 127.0.0.1:" + port);
			while (true)
			{
				var c = l.AcceptTcpClient();
				c.NoDelay = true;
				new Thread(() => { using (c) new Session(c.GetStream()).Run(); }) { IsBackground = true }.Start();
			}
		}
	}
}
