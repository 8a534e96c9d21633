// Stand-in for the address services the business logic calls, which can't be had here: the postcode lookup
// (settings LocalPostcodes / Postcodes + PostCodePath), Loqate Cleanse (LoqateCleanseAPIURL) and the Elasticsearch
// index of postal addresses (ElasticSearchUrl, ElasticIndexName) that gives the delivery point suffix.
// Start: mono AddressServices.exe <data file> [port]   (listens on http://127.0.0.1:<port>/, default 5100).
//
// Data file (JSON): an array of addresses, each with Line1..Line5, PostTown, Postcode and DeliveryPointSuffix.
// Routes:
//   GET  /postcodes/<postcode>   {"status":200,"result":{"postcode","outcode","incode"}} for a postcode of the file
//                                (spaces and case ignored), else 404 {"status":404,"error":"Postcode not found"}
//   POST /loqate                 form field Addresses (the address lines): {"Items":[{Outcome, Line1..Line5, PostTown,
//                                Postcode}]}, the address of the file whose postcode is in the lines and that shares
//                                the most words with them ("Match"), or Outcome "NoMatch"
//   GET  /                       the Elasticsearch node's version (the client checks it first)
//   POST /<index>/_search        every address that shares a word with the query's text values, scored by the
//                                number of query words it holds, best first: hits with _score and
//                                _source.DeliveryPointSuffix
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;

namespace AddressServices
{
    public class Address
    {
        public string Line1 { get; set; }
        public string Line2 { get; set; }
        public string Line3 { get; set; }
        public string Line4 { get; set; }
        public string Line5 { get; set; }
        public string PostTown { get; set; }
        public string Postcode { get; set; }
        public string DeliveryPointSuffix { get; set; }

        /// <summary>The postcode without spaces, upper case.</summary>
        [JsonIgnore]
        public string Compact => Server.Compact(Postcode);

        [JsonIgnore]
        public HashSet<string> Words => new HashSet<string>(Server.Words(string.Join(" ", Line1, Line2, Line3, Line4, Line5, PostTown, Postcode, Compact)));
    }

    public class Server : IDisposable
    {
        private readonly List<Address> addresses;
        private readonly HttpListener listener = new HttpListener();

        public Server(string dataFile, int port)
        {
            addresses = JsonConvert.DeserializeObject<List<Address>>(File.ReadAllText(dataFile));
            Url = $"http://127.0.0.1:{port}/";
            listener.Prefixes.Add(Url);
        }

        public string Url { get; }

        /// <summary>"METHOD path body" of each request, in order.</summary>
        public ConcurrentQueue<string> Requests { get; } = new ConcurrentQueue<string>();

        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: AddressServices.exe <data file> [port]");
                Environment.Exit(2);
            }
            using (var server = new Server(args[0], args.Length > 1 ? int.Parse(args[1]) : 5100))
            {
                server.Start();
                Console.WriteLine("Address services stand-in listening on " + server.Url);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Start()
        {
            listener.Start();
            listener.BeginGetContext(OnContext, null);
        }

        public void Dispose() => listener.Close();

        internal static string Compact(string postcode) => Regex.Replace(postcode ?? "", @"\s", "").ToUpperInvariant();

        internal static IEnumerable<string> Words(string text) => Regex.Split(text.ToLowerInvariant(), @"[^a-z0-9]+").Where(w => w.Length > 0);

        // Accepted asynchronously: a thread blocked in GetContext crashes Mono when an AppDomain that started the server unloads.
        private void OnContext(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(result);
                listener.BeginGetContext(OnContext, null);
            }
            catch (Exception)
            {
                return;
            }
            try
            {
                Handle(context);
            }
            catch (Exception e)
            {
                Reply(context, 500, new JObject { ["error"] = e.Message });
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            string path = request.Url.AbsolutePath;
            string body = new StreamReader(request.InputStream).ReadToEnd();
            Requests.Enqueue($"{request.HttpMethod} {path} {body}");
            Console.WriteLine($"{DateTime.UtcNow:O} {request.HttpMethod} {path}");
            if (request.HttpMethod == "GET" && path.StartsWith("/postcodes/"))
            {
                string postcode = Compact(Uri.UnescapeDataString(path.Substring(11)));
                if (postcode.Length < 5 || !addresses.Any(a => a.Compact == postcode))
                {
                    Reply(context, 404, new JObject { ["status"] = 404, ["error"] = "Postcode not found" });
                    return;
                }
                string outcode = postcode.Substring(0, postcode.Length - 3), incode = postcode.Substring(postcode.Length - 3);
                Reply(context, 200, new JObject { ["status"] = 200, ["result"] = new JObject { ["postcode"] = outcode + " " + incode, ["outcode"] = outcode, ["incode"] = incode } });
            }
            else if (request.HttpMethod == "POST" && path == "/loqate")
            {
                string sent = HttpUtility.ParseQueryString(body)["Addresses"] ?? "";
                var best = Ranked(sent).FirstOrDefault(a => a.Item1.Compact.Length > 0 && Compact(sent).Contains(a.Item1.Compact))?.Item1;
                var item = best == null ? new JObject() : JObject.FromObject(best);
                item.Remove("DeliveryPointSuffix");
                item.AddFirst(new JProperty("Outcome", best == null ? "NoMatch" : "Match"));
                Reply(context, 200, new JObject { ["Items"] = new JArray(item) });
            }
            else if (request.HttpMethod == "GET" && path == "/")
            {
                context.Response.Headers["X-Elastic-Product"] = "Elasticsearch";
                Reply(context, 200, new JObject { ["version"] = new JObject { ["number"] = "7.17.5", ["build_flavor"] = "default" }, ["tagline"] = "You Know, for Search" });
            }
            else if (request.HttpMethod == "POST" && path.EndsWith("/_search"))
            {
                string text = string.Join(" ", JToken.Parse(body).SelectTokens("$..*").Where(t => t.Type == JTokenType.String));
                var hits = Ranked(text).Select(a => new JObject
                {
                    ["_index"] = path.Trim('/').Split('/')[0], ["_id"] = addresses.IndexOf(a.Item1).ToString(), ["_score"] = a.Item2,
                    ["_source"] = new JObject { ["DeliveryPointSuffix"] = a.Item1.DeliveryPointSuffix }
                }).ToList();
                Reply(context, 200, new JObject
                {
                    ["took"] = 0, ["timed_out"] = false,
                    ["hits"] = new JObject { ["total"] = new JObject { ["value"] = hits.Count, ["relation"] = "eq" }, ["max_score"] = hits.FirstOrDefault()?["_score"], ["hits"] = new JArray(hits) }
                });
            }
            else
            {
                Reply(context, 404, new JObject { ["error"] = "No such route: " + request.HttpMethod + " " + path });
            }
        }

        /// <summary>The addresses that hold any word of the text, with the number of its words they hold, most first.</summary>
        private List<Tuple<Address, double>> Ranked(string text)
        {
            var words = Words(text).Distinct().ToList();
            return addresses.Select(a => { var own = a.Words; return Tuple.Create(a, (double)words.Count(own.Contains)); })
                .Where(a => a.Item2 > 0).OrderByDescending(a => a.Item2).ToList();
        }

        private static void Reply(HttpListenerContext context, int status, JObject payload)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(payload.ToString(Formatting.None));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
