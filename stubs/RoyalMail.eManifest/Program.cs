// Stand-in for Royal Mail's eManifest (poster upload) SOAP service, which can't be had here.
// Start: mono RoyalMail.eManifest.exe [port]   (listens on http://127.0.0.1:<port>/, default 5090; point the client
// endpoint "RoyalMail.IPosterUpload" at that address).
// It answers the SOAP 1.1 operations CreateManifest, CreateBatch, AppendToBatch, SubmitBatch, ReviewManifest and
// ConfirmManifest, keeps the manifests, their batches and the items appended to them in memory, and answers a
// request it can't accept with a non-zero ResponseCode and an ErrorMessage, as the service does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace RoyalMail.eManifest
{
    /// <summary>
    /// A background thread accepts HTTP requests and queues each on the thread pool, where Answer
    /// takes the first element in the SOAP Body and runs Handle under a lock on the manifests
    /// dictionary, so the shared dictionaries and the id counter change one request at a time.
    /// Manifests and batches draw ids from one counter that starts at 1000, so the first manifest
    /// is 1001 and a batch created next is 1002. A request Handle refuses gets ResponseCode 1 with
    /// status 200, while an unparsable body, a missing HandoverDate or an unknown operation becomes
    /// a SOAP Fault with status 500.
    /// </summary>
    public class ManifestBatch
    {
        public int BatchId;
        public int ManifestId;
        public bool Submitted;
        public List<XElement> Items = new List<XElement>();
    }

    public class Manifest
    {
        public int ManifestId;
        public int SupplyChainId;
        public DateTime HandoverDate;
        public bool Confirmed;
        public List<ManifestBatch> Batches = new List<ManifestBatch>();
    }

    public class Server : IDisposable
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Ns = "http://rm-manifest.com/2014/01/service";
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<int, Manifest> manifests = new Dictionary<int, Manifest>();
        private readonly Dictionary<int, ManifestBatch> batches = new Dictionary<int, ManifestBatch>();
        private int lastId = 1000;

        public Server(int port)
        {
            Url = $"http://127.0.0.1:{port}/";
            listener.Prefixes.Add(Url);
        }

        public string Url { get; }

        /// <summary>The manifests received so far, by id.</summary>
        public IReadOnlyDictionary<int, Manifest> Manifests { get { lock (manifests) return new Dictionary<int, Manifest>(manifests); } }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); } catch (Exception) { return; }
                    ThreadPool.QueueUserWorkItem(_ => Answer(context));
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose() => listener.Close();

        private void Answer(HttpListenerContext context)
        {
            XElement reply;
            try
            {
                var request = XDocument.Load(context.Request.InputStream).Root.Element(Soap + "Body").Elements().First();
                lock (manifests)
                    reply = Handle(request.Name.LocalName, request);
            }
            catch (Exception e)
            {
                reply = new XElement(Soap + "Fault", new XElement("faultcode", "s:Client"), new XElement("faultstring", e.Message));
                context.Response.StatusCode = 500;
            }
            var body = Encoding.UTF8.GetBytes(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", Soap),
                new XElement(Soap + "Body", reply)).ToString(SaveOptions.DisableFormatting));
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        private static int Int(XElement request, string name) => (int?)request.Element(Ns + name) ?? 0;

        private static XElement Response(string operation, string error, params object[] content) =>
            new XElement(Ns + operation + "Response", new XElement(Ns + "ResponseCode", error == null ? 0 : 1),
                new XElement(Ns + "ErrorMessage", error ?? ""), error == null ? content : null);

        private XElement Handle(string operation, XElement request)
        {
            Manifest manifest;
            ManifestBatch batch;
            switch (operation)
            {
                case "CreateManifest":
                    if (Int(request, "ParticipantId") <= 0 || Int(request, "SupplyChainId") <= 0 || string.IsNullOrEmpty((string)request.Element(Ns + "SAPAccountNo")))
                        return Response(operation, "Participant, supply chain and SAP account are required.");
                    var handover = (DateTime)request.Element(Ns + "HandoverDate");
                    manifest = new Manifest { ManifestId = ++lastId, SupplyChainId = Int(request, "SupplyChainId"), HandoverDate = handover };
                    manifests[manifest.ManifestId] = manifest;
                    return Response(operation, null, new XElement(Ns + "ManifestId", manifest.ManifestId),
                        new XElement(Ns + "SubmissionDeadline", handover.Date.AddHours(18)));
                case "CreateBatch":
                    if (!manifests.TryGetValue(Int(request, "ManifestId"), out manifest) || manifest.Confirmed)
                        return Response(operation, "No open manifest with this id.");
                    if (manifest.SupplyChainId != Int(request, "SupplyChainId"))
                        return Response(operation, "The supply chain is not the manifest's.");
                    batch = new ManifestBatch { BatchId = ++lastId, ManifestId = manifest.ManifestId };
                    batches[batch.BatchId] = batch;
                    manifest.Batches.Add(batch);
                    return Response(operation, null, new XElement(Ns + "BatchId", batch.BatchId));
                case "AppendToBatch":
                    if (!batches.TryGetValue(Int(request, "BatchId"), out batch) || batch.Submitted)
                        return Response(operation, "No open batch with this id.");
                    var items = request.Element(Ns + "Items")?.Elements().ToList() ?? new List<XElement>();
                    if (items.Count != Int(request, "BlockCount"))
                        return Response(operation, "The block count is not the number of items.");
                    var bad = items.FirstOrDefault(i => Int(i, "EIBItemId") <= 0 || string.IsNullOrWhiteSpace((string)i.Element(Ns + "PostCode"))
                        || !new[] { "EBR", "EBS" }.Contains((string)i.Element(Ns + "Product")));
                    if (bad != null)
                        return Response(operation, $"Item {Int(bad, "EIBItemId")}: an item id, a postcode and a product are required.");
                    batch.Items.AddRange(items);
                    return Response(operation, null);
                case "SubmitBatch":
                    if (!batches.TryGetValue(Int(request, "BatchId"), out batch) || batch.Submitted)
                        return Response(operation, "No open batch with this id.");
                    if (batch.Items.Count != Int(request, "TotalItemCount"))
                        return Response(operation, $"The batch holds {batch.Items.Count} items.");
                    batch.Submitted = true;
                    return Response(operation, null);
                case "ReviewManifest":
                    if (!manifests.TryGetValue(Int(request, "ManifestId"), out manifest))
                        return Response(operation, "No manifest with this id.");
                    return Response(operation, null, new XElement(Ns + "Manifest",
                        new XElement(Ns + "Batches", manifest.Batches.Where(b => b.Submitted).Select(b => new XElement(Ns + "ManifestBatch",
                            new XElement(Ns + "BatchId", b.BatchId), new XElement(Ns + "ItemCount", b.Items.Count)))),
                        new XElement(Ns + "ManifestId", manifest.ManifestId)));
                case "ConfirmManifest":
                    if (!manifests.TryGetValue(Int(request, "ManifestId"), out manifest) || manifest.Confirmed)
                        return Response(operation, "No open manifest with this id.");
                    manifest.Confirmed = true;
                    return Response(operation, null);
                default:
                    throw new NotSupportedException($"The operation {operation} is not offered here.");
            }
        }

        public static void Main(string[] args)
        {
            using (var server = new Server(args.Length > 0 ? int.Parse(args[0]) : 5090))
            {
                server.Start();
                Console.WriteLine("eManifest stand-in listening on " + server.Url);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
