// Stands in for the Stripe billing API (api.stripe.com/v1) that Stripe.net calls: customers, card payment methods,
// setup intents and payment intents, kept in memory. Point Stripe.net at it through its own setting, the client's
// api base: StripeConfiguration.StripeClient = new StripeClient(key, apiBase: server.Url) (the business logic's
// PaymentManager does so with its appSetting StripeApiBase).
// Start: mono StripeBilling.exe [port]   (listens on http://127.0.0.1:<port>/, default 5110; declines every payment).
// It answers unpaid: a payment intent confirmed on creation is declined (HTTP 402, error type Decline, "card_error"
// unless set) until the caller sets Decline to null; cards appear only when the caller attaches one (AttachCard),
// as the customer's browser would through a setup intent.
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace StripeBilling
{
    public class BillingServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly ConcurrentDictionary<string, JObject> objects = new ConcurrentDictionary<string, JObject>();
        private int sequence;

        /// <summary>The error type a confirmed payment is declined with; null lets payments through.</summary>
        public string Decline { get; set; } = "card_error";

        public string Url { get; }

        /// <summary>Listens on a port of 127.0.0.1 that is free now.</summary>
        public BillingServer() : this(FreePort())
        {
        }

        public BillingServer(int port)
        {
            Url = $"http://127.0.0.1:{port}";
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public static void Main(string[] args)
        {
            using (var server = new BillingServer(args.Length > 0 ? int.Parse(args[0]) : 5110))
            {
                Console.WriteLine("Stripe billing stand-in listening on " + server.Url + "/ (every payment is declined)");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        /// <summary>Attaches a new card to the customer, as a completed setup intent does.</summary>
        public string AttachCard(string customerId, string brand = "visa", string last4 = "4242")
        {
            var card = Add("pm", "payment_method");
            card["type"] = "card";
            card["customer"] = customerId;
            card["card"] = new JObject { ["brand"] = brand, ["last4"] = last4, ["exp_month"] = 12, ["exp_year"] = DateTime.UtcNow.Year + 2 };
            card["metadata"] = new JObject();
            return (string)card["id"];
        }

        public JObject Get(string id) => objects.TryGetValue(id, out var o) ? o : null;

        private JObject Add(string prefix, string type)
        {
            // Ids are sequential, so the third object made gives "pm_000003" if it is a card,
            // unlike Stripe's random ids; created is Unix seconds plus the sequence number, so a
            // later object sorts after an earlier one even within the same second, where Stripe
            // gives the plain second.
            var id = $"{prefix}_{Interlocked.Increment(ref sequence):D6}";
            return objects[id] = new JObject { ["id"] = id, ["object"] = type, ["created"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + sequence, ["livemode"] = false };
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); } catch { return; }
                try { Answer(context); } catch (Exception ex) { Reply(context, 500, Error("api_error", ex.Message)); }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var form = Parse(request.HttpMethod == "POST" ? new StreamReader(request.InputStream).ReadToEnd() : request.Url.Query);
            var parts = request.Url.AbsolutePath.Trim('/').Split('/').Skip(1).ToArray();
            var collection = parts.ElementAtOrDefault(0);
            var id = parts.ElementAtOrDefault(1);
            var action = parts.ElementAtOrDefault(2);

            if (id == null && request.HttpMethod == "GET")
            {
                var type = collection.TrimEnd('s');
                var data = new JArray(objects.Values.Where(o => (string)o["object"] == type
                    && (form["customer"] == null || (string)o["customer"] == form["customer"])
                    && (form["type"] == null || (string)o["type"] == form["type"])).OrderByDescending(o => (long)o["created"]));
                // A list returns every match in one page, filtered only by customer and type;
                // has_more is false and limit or starting_after are ignored, whereas Stripe pages
                // its lists (10 items by default).
                Reply(context, 200, new JObject { ["object"] = "list", ["data"] = data, ["has_more"] = false, ["url"] = "/v1/" + collection });
                return;
            }
            if (id == null)
            {
                Create(context, collection, form);
                return;
            }
            var target = Get(id);
            if (target == null)
            {
                Reply(context, 404, Error("invalid_request_error", $"No such object: '{id}'"));
                return;
            }
            if (action == "detach") target["customer"] = null;
            if (action == "cancel") target["status"] = "canceled";
            if (action == null && request.HttpMethod == "POST") Merge(target, form);
            Reply(context, 200, target);
        }

        private void Create(HttpListenerContext context, string collection, NameValueCollection form)
        {
            switch (collection)
            {
                case "customers":
                    Reply(context, 200, Merge(Add("cus", "customer"), form));
                    return;
                case "setup_intents":
                    var setup = Merge(Add("seti", "setup_intent"), form);
                    setup["client_secret"] = setup["id"] + "_secret";
                    setup["status"] = "requires_payment_method";
                    Reply(context, 200, setup);
                    return;
                case "payment_intents":
                    var intent = Merge(Add("pi", "payment_intent"), form);
                    intent["client_secret"] = intent["id"] + "_secret";
                    intent["status"] = "requires_payment_method";
                    if (form["confirm"] == "true")
                    {
                        if (Decline != null)
                        {
                            var error = Error(Decline, "Your card was declined.");
                            error["error"]["payment_intent"] = intent;
                            Reply(context, 402, error);
                            return;
                        }
                        intent["status"] = "succeeded";
                    }
                    Reply(context, 200, intent);
                    return;
                default:
                    Reply(context, 404, Error("invalid_request_error", "Unrecognized request URL"));
                    return;
            }
        }

        /// <summary>Reads a form or query string (System.Web's parser is not used: under Mono it swaps the process's config).</summary>
        private static NameValueCollection Parse(string text)
        {
            var form = new NameValueCollection();
            foreach (var pair in text.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split(new[] { '=' }, 2);
                form[WebUtility.UrlDecode(parts[0])] = WebUtility.UrlDecode(parts.ElementAtOrDefault(1) ?? "");
            }
            return form;
        }

        /// <summary>Copies form fields ("metadata[key]" into the metadata object) onto the object.</summary>
        private static JObject Merge(JObject target, NameValueCollection form)
        {
            foreach (string key in form.Keys)
            {
                if (key == null) continue;
                if (key.StartsWith("metadata["))
                {
                    var metadata = target["metadata"] as JObject ?? (JObject)(target["metadata"] = new JObject());
                    metadata[key.Substring(9).TrimEnd(']')] = form[key];
                }
                else if (!key.Contains("[")) target[key] = long.TryParse(form[key], out var n) ? (JToken)n : form[key];
            }
            if (target["metadata"] == null) target["metadata"] = new JObject();
            return target;
        }

        private static JObject Error(string type, string message) =>
            new JObject { ["error"] = new JObject { ["type"] = type, ["message"] = message } };

        private static void Reply(HttpListenerContext context, int status, JObject body)
        {
            var bytes = Encoding.UTF8.GetBytes(body.ToString());
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        public void Dispose() => listener.Close();
    }
}
