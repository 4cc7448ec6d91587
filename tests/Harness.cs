using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MakeGensenTyosyuhyoPdf.Tests
{
    /// <summary>Runs the program and the stand-ins as processes under Mono, as a user would.</summary>
    internal static class Harness
    {
        public static readonly string BinDir = Path.GetDirectoryName(typeof(Harness).Assembly.Location);
        public static readonly string Home = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "gensen-test-home-" + Process.GetCurrentProcess().Id)).FullName;
        public static readonly string RepoRoot = FindRepoRoot();
        private static readonly string LogPath = Path.Combine(BinDir, "trace.log");

        private static string FindRepoRoot()
        {
            DirectoryInfo dir = new DirectoryInfo(BinDir);
            while (!File.Exists(Path.Combine(dir.FullName, "src", "Sql", "schema.sql"))) dir = dir.Parent;
            return dir.FullName;
        }

        public static Process Start(string exe, IEnumerable<string> args)
        {
            ProcessStartInfo psi = new ProcessStartInfo("mono", string.Join(" ", new[] { exe }.Concat(args).Select(Quote)))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8,
            };
            psi.EnvironmentVariables["LANG"] = "C.UTF-8";
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.EnvironmentVariables["HOME"] = Home;
            return Process.Start(psi);
        }

        private static string Quote(string arg)
        {
            return "\"" + arg.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        /// <summary>Runs the program; returns its exit code, what it printed and what it logged.</summary>
        public static (int Code, string Output, string Log) Run(params string[] args)
        {
            long logStart = File.Exists(LogPath) ? new FileInfo(LogPath).Length : 0;
            using (Process p = Start(Path.Combine(BinDir, "MakeGensenTyosyuhyoPdf.exe"), args))
            {
                string output = p.StandardOutput.ReadToEnd().Trim();
                Assert.True(p.WaitForExit(120000), "the program did not finish");
                string log = "";
                if (File.Exists(LogPath))
                {
                    byte[] all = File.ReadAllBytes(LogPath);
                    log = Encoding.UTF8.GetString(all, (int)logStart, all.Length - (int)logStart);
                }
                return (p.ExitCode, output, log);
            }
        }

        /// <summary>The "name: text" lines of a PDF written by the renderer stand-in, exactly as set.</summary>
        public static List<string> PdfLines(string path)
        {
            string pdf = Encoding.ASCII.GetString(File.ReadAllBytes(path));
            return Regex.Matches(pdf, "<([0-9A-F]*)> Tj").Cast<Match>()
                .Select(m => Encoding.BigEndianUnicode.GetString(Enumerable.Range(0, m.Groups[1].Length / 2)
                    .Select(i => Convert.ToByte(m.Groups[1].Value.Substring(i * 2, 2), 16)).ToArray()))
                .ToList();
        }

        public static string NewOutputDir()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "gensen-out-" + Guid.NewGuid().ToString("N"))).FullName;
        }
    }

    /// <summary>A stand-in run as a process for one test: started, awaited until it says it is ready, killed.</summary>
    internal abstract class StandIn : IDisposable
    {
        private Process process;

        /// <returns>the line in which the stand-in says it is ready</returns>
        protected string Launch(string exe, IEnumerable<string> args)
        {
            process = Harness.Start(Path.Combine(Harness.BinDir, exe), args);
            string ready = process.StandardOutput.ReadLine();
            Assert.True(ready != null && ready.Contains("ready"), exe + " did not start");
            return ready;
        }

        /// <summary>A file of the given content under the tests' HOME.</summary>
        protected static string TempFile(string extension, string content)
        {
            string file = Path.Combine(Harness.Home, Guid.NewGuid().ToString("N") + extension);
            File.WriteAllText(file, content);
            return file;
        }

        public void Dispose()
        {
            if (!process.HasExited) process.Kill();
            process.Dispose();
        }
    }

    /// <summary>The SQL Server stand-in on a free port, loaded with the schema, the sample rows and any extra SQL.</summary>
    internal sealed class SqlServer : StandIn
    {
        public const string User = "sa", Password = "Passw0rd";

        public SqlServer(params string[] extraSql)
        {
            List<string> args = new List<string> { "0", User, Password,
                Path.Combine(Harness.RepoRoot, "src", "Sql", "schema.sql"), Path.Combine(Harness.RepoRoot, "stubs", "sample-data.sql") };
            args.AddRange(extraSql.Select(sql => TempFile(".sql", sql)));
            string ready = Launch("SqlServerStandIn.exe", args);
            Server = "127.0.0.1," + ready.Substring(ready.LastIndexOf(':') + 1);
        }

        public string Server { get; private set; }

        /// <summary>The program's eight arguments for one slip.</summary>
        public string[] Args(int id, string outputDir, int fileType, string password = Password)
        {
            return new[] { "-" + id, "-" + outputDir, "-", "-" + Server, "-GENSEN", "-" + User, "-" + password, "-" + fileType };
        }
    }

    /// <summary>The OMSS stand-in on a free port, its client certificate installed under the tests' HOME.</summary>
    internal sealed class Omss : StandIn
    {
        private readonly JObject data;

        /// <param name="change">changes to the sample data file before the start</param>
        public Omss(Action<JObject> change = null)
        {
            data = JObject.Parse(File.ReadAllText(Path.Combine(Harness.RepoRoot, "stubs", "Omss", "omss-data.json")));
            change?.Invoke(data);
            string file = TempFile(".json", data.ToString());

            ProcessStartInfo psi = new ProcessStartInfo("bash", "\"" + Path.Combine(Harness.RepoRoot, "stubs", "Omss", "install-cert.sh") + "\" " + (string)data["tenant_key"]) { UseShellExecute = false };
            psi.EnvironmentVariables["HOME"] = Harness.Home;
            using (Process install = Process.Start(psi)) { install.WaitForExit(); Assert.Equal(0, install.ExitCode); }

            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port;
            Launch("OmssStandIn.exe", new[] { port.ToString(), file });
        }

        public string Url { get; private set; }

        /// <summary>SQL that turns OMSS on and points its setting at this stand-in.</summary>
        public string TurnOnSql
        {
            get { return "UPDATE INDM_OMSS_SETTING SET RIYOU_FLG = 1, URL = N'" + Encrypt(Url) + "';"; }
        }

        /// <summary>Blowfish ECB with PKCS7, Base64: the form of every stored setting and number.</summary>
        private static string Encrypt(string plain)
        {
            PaddedBufferedBlockCipher cipher = new PaddedBufferedBlockCipher(new BlowfishEngine());
            cipher.Init(true, new KeyParameter(Convert.FromBase64String("v/4jQAtA/I/ZjodNqweEvw==")));
            return Convert.ToBase64String(cipher.DoFinal(Encoding.ASCII.GetBytes(plain)));
        }

        /// <summary>A listing ("Employees" or "Families?employeepersonid=...") as the service holds it now.</summary>
        public JArray List(string what, string name)
        {
            using (WebClient web = new WebClient())
            {
                string tenant = "tenant_key=" + (string)data["tenant_key"];
                string certificate = (string)JObject.Parse(web.DownloadString(Url + "/api/authentication/certificatetoken?" + tenant))["certificate_token"];
                string login = new JObject { ["certificate_token"] = certificate, ["access_key"] = data["access_key"],
                    ["useraccount"] = data["useraccount"], ["password"] = data["password"] }.ToString();
                web.Headers["Content-Type"] = "application/json";
                web.Headers["Authorization"] = (string)JObject.Parse(web.UploadString(Url + "/api/authentication/accesstoken?" + tenant, login))["access_token"];
                return (JArray)JObject.Parse(web.DownloadString(Url + "/api/HumanResource/" + what + (what.Contains("?") ? "&" : "?") + tenant))[name];
            }
        }
    }
}
