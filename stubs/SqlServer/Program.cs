// Stand-in for Microsoft SQL Server, which can't be had here. It speaks as much TDS 7.4 as
// Mono's System.Data.SqlClient uses: PRELOGIN (answered with no encryption), LOGIN7 (checked
// against the user and password given at start), SQL batches and RPC sp_executesql with typed
// parameters, answered with result sets, DONE tokens and ERROR tokens. Every statement runs in
// SQLite (Mono.Data.Sqlite) after rewriting the few T-SQL forms the program's queries use.
//
// Usage: mono SqlServerStandIn.exe PORT USER PASSWORD [SQL_FILE ...]
//   PORT 0 takes a free port; the files (schema, rows) are run in order before the first login.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: SqlServerStandIn.exe PORT USER PASSWORD [SQL_FILE ...]");
                return 1;
            }
            Database db = new Database();
            foreach (string file in args.Skip(3))
            {
                db.ExecuteScript(File.ReadAllText(file));
            }

            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("SQL Server stand-in ready on 127.0.0.1:{0}", ((IPEndPoint)listener.LocalEndpoint).Port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Session session = new Session(client, db, args[1], args[2]);
                new Thread(session.Run) { IsBackground = true }.Start();
            }
        }
    }
}
