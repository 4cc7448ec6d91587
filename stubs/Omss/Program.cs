// Stand-in for the OMSS web API, which can't be had here. It serves, from a JSON data file, the
// calls ApiIndividualNumbers makes: certificate token, access token, employees, families,
// individual numbers and the PUTs that assign a matching ID. The tenant key is checked on every
// call and the access token on every HumanResource call. Plain HTTP: the client certificate
// that the program attaches is not seen, so it is not checked here. State lives in memory.
//
// Usage: mono OmssStandIn.exe PORT DATA.json
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace OmssStandIn
{
    internal static class Program
    {
        private static JObject data;
        private static readonly HashSet<string> certificateTokens = new HashSet<string>();
        private static readonly HashSet<string> accessTokens = new HashSet<string>();

        private static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: OmssStandIn.exe PORT DATA.json");
                return 1;
            }
            data = JObject.Parse(File.ReadAllText(args[1]));
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("OMSS stand-in ready on http://127.0.0.1:{0}", args[0]);
            while (true)
            {
                Serve(listener.GetContext());
            }
        }

        private static void Serve(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            int status = 200;
            JToken answer;
            try
            {
                // a GET carries no content: one that announces a body (Content-Length) is refused
                if (request.HttpMethod == "GET" && request.HasEntityBody)
                    throw new HttpException(400, "GET with a body");
                string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
                answer = Route(request, body);
            }
            catch (HttpException ex)
            {
                status = ex.Status;
                answer = new JObject { ["error"] = ex.Message };
            }
            byte[] bytes = Encoding.UTF8.GetBytes(answer.ToString());
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.KeepAlive = false;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static JToken Route(HttpListenerRequest request, string body)
        {
            if (request.QueryString["tenant_key"] != (string)data["tenant_key"])
                throw new HttpException(401, "unknown tenant_key");

            string path = request.Url.AbsolutePath.TrimEnd('/');
            string method = request.HttpMethod;
            if (method == "GET" && path == "/api/authentication/certificatetoken")
                return new JObject { ["certificate_token"] = Issue(certificateTokens) };
            if (method == "POST" && path == "/api/authentication/accesstoken")
            {
                JObject login = JObject.Parse(body);
                if (!certificateTokens.Contains((string)login["certificate_token"] ?? "")
                    || (string)login["access_key"] != (string)data["access_key"]
                    || (string)login["useraccount"] != (string)data["useraccount"]
                    || (string)login["password"] != (string)data["password"])
                    throw new HttpException(401, "authentication failed");
                return new JObject { ["access_token"] = Issue(accessTokens) };
            }

            if (!accessTokens.Contains(request.Headers["Authorization"] ?? ""))
                throw new HttpException(401, "invalid access token");
            if (method == "GET" && path == "/api/HumanResource/Employees")
                return Page("employees", (JArray)data["employees"], request);
            if (method == "GET" && path == "/api/HumanResource/Families")
            {
                string employee = request.QueryString["employeepersonid"];
                return Page("families", new JArray(data["families"].Where(f => (string)f["employeepersonid"] == employee)), request);
            }
            if (method == "GET" && path.StartsWith("/api/HumanResource/IndividualNumbers/"))
            {
                JObject person = Person(path.Substring(path.LastIndexOf('/') + 1), null);
                if ((string)person["matchingid"] == "" || (string)person["matchingid"] != request.QueryString["matchingid"])
                    throw new HttpException(403, "matchingid does not match");
                return new JObject
                {
                    ["individualNumbers"] = new JArray(new JObject
                    {
                        ["personid"] = person["personid"],
                        ["matchingid"] = person["matchingid"],
                        ["individualnumber"] = person["individualnumber"],
                    })
                };
            }
            if (method == "PUT" && path.StartsWith("/api/HumanResource/Employees/MatchingID/"))
                return ChangeMatchingId(Person(path.Substring(path.LastIndexOf('/') + 1), "employees"), JObject.Parse(body)["employees"]);
            if (method == "PUT" && path.StartsWith("/api/HumanResource/Families/MatchingID/"))
                return ChangeMatchingId(Person(path.Substring(path.LastIndexOf('/') + 1), "families"), JObject.Parse(body)["families"]);
            throw new HttpException(404, "not served: " + method + " " + path);
        }

        private static string Issue(HashSet<string> tokens)
        {
            string token = Guid.NewGuid().ToString("N");
            tokens.Add(token);
            return token;
        }

        /// <summary>count items from the offset given as cursor.</summary>
        private static JObject Page(string name, JArray items, HttpListenerRequest request)
        {
            int count = int.Parse(request.QueryString["count"] ?? "100");
            int cursor = int.Parse(request.QueryString["cursor"] ?? "0");
            List<JToken> page = items.Skip(cursor).Take(count).ToList();
            return new JObject
            {
                ["nextcursor"] = cursor + count < items.Count ? (cursor + count).ToString() : "nothavenext",
                [name] = new JArray(page.Select(p => new JObject(((JObject)p).Properties().Where(q => q.Name != "individualnumber")))),
            };
        }

        private static JObject Person(string personId, string list)
        {
            IEnumerable<JToken> people = list == null ? data["employees"].Concat(data["families"]) : data[list];
            JObject person = (JObject)people.FirstOrDefault(p => (string)p["personid"] == personId);
            if (person == null) throw new HttpException(404, "unknown personid " + personId);
            return person;
        }

        private static JObject ChangeMatchingId(JObject person, JToken change)
        {
            JToken entry = change == null ? null : change.FirstOrDefault();
            if (entry == null || string.IsNullOrEmpty((string)entry["newmatchingid"]))
                throw new HttpException(400, "newmatchingid is required");
            if ((string)entry["oldmatchingid"] != (string)person["matchingid"])
                throw new HttpException(409, "oldmatchingid does not match");
            person["matchingid"] = entry["newmatchingid"];
            return new JObject { ["personid"] = person["personid"], ["matchingid"] = person["matchingid"] };
        }

        private class HttpException : Exception
        {
            public HttpException(int status, string message) : base(message) { Status = status; }

            public int Status { get; private set; }
        }
    }
}
