/*
 * Exposes every eManifest operation twice: a synchronous method that hands the request message
 * straight to the WCF channel, and an Async twin that runs that same blocking channel call inside
 * Task.Run. Both forms return the response message untouched, so checking ResponseCode is left to
 * callers. A fault or communication exception is thrown directly by the synchronous form, and the
 * Async form stores it in the returned task, where it surfaces when the task is awaited.
 */
namespace ElnoLix.BL.RoyalMail
{
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Threading.Tasks;

    /// <summary>
    /// Client of the carrier's eManifest service (the proxy of IPosterUpload). The endpoint comes from the
    /// client configuration named "RoyalMail.IPosterUpload" or is given with its binding. The asynchronous calls
    /// run the service operation on the thread pool: Mono's WCF client reads no message contract through a
    /// Task operation.
    /// </summary>
    public class PosterUploadClient : ClientBase<IPosterUpload>, IPosterUpload
    {
        /// <summary>
        /// Takes the binding and address from the application's client configuration instead of
        /// from code.
        /// </summary>
        public PosterUploadClient() { }

        /// <summary>
        /// Uses the supplied binding and address directly, so no configuration entry is read for
        /// the endpoint.
        /// </summary>
        public PosterUploadClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress) { }

        /// <summary>
        /// Opens a manifest; the ManifestId in its response is what the CreateBatch,
        /// ReviewManifest, ConfirmManifest and ReviewUploadActivity requests carry.
        /// </summary>
        public CreateManifestResponse CreateManifest(CreateManifestRequest request) => Channel.CreateManifest(request);
        /// <summary>
        /// Task.Run frees the caller's thread, but a pool thread stays blocked for the whole round
        /// trip.
        /// </summary>
        public Task<CreateManifestResponse> CreateManifestAsync(CreateManifestRequest request) => Task.Run(() => Channel.CreateManifest(request));
        /// <summary>
        /// Needs a ManifestId from CreateManifest; the BatchId it returns addresses every later
        /// batch operation.
        /// </summary>
        public CreateBatchResponse CreateBatch(CreateBatchRequest request) => Channel.CreateBatch(request);
        public Task<CreateBatchResponse> CreateBatchAsync(CreateBatchRequest request) => Task.Run(() => Channel.CreateBatch(request));
        /// <summary>
        /// Adds items to an existing batch by BatchId; the client does not check Items against
        /// BlockCount.
        /// </summary>
        public AppendToBatchResponse AppendToBatch(AppendToBatchRequest request) => Channel.AppendToBatch(request);
        public Task<AppendToBatchResponse> AppendToBatchAsync(AppendToBatchRequest request) => Task.Run(() => Channel.AppendToBatch(request));
        public RemoveItemsFromBatchResponse RemoveItemsFromBatch(RemoveItemsFromBatchRequest request) => Channel.RemoveItemsFromBatch(request);
        public Task<RemoveItemsFromBatchResponse> RemoveItemsFromBatchAsync(RemoveItemsFromBatchRequest request) => Task.Run(() => Channel.RemoveItemsFromBatch(request));
        /// <summary>
        /// TotalItemCount is whatever the caller sets; nothing here counts the items appended
        /// earlier.
        /// </summary>
        public SubmitBatchResponse SubmitBatch(SubmitBatchRequest request) => Channel.SubmitBatch(request);
        public Task<SubmitBatchResponse> SubmitBatchAsync(SubmitBatchRequest request) => Task.Run(() => Channel.SubmitBatch(request));
        public CancelBatchResponse CancelBatch(CancelBatchRequest request) => Channel.CancelBatch(request);
        public Task<CancelBatchResponse> CancelBatchAsync(CancelBatchRequest request) => Task.Run(() => Channel.CancelBatch(request));
        public RescheduleBatchResponse RescheduleBatch(RescheduleBatchRequest request) => Channel.RescheduleBatch(request);
        public Task<RescheduleBatchResponse> RescheduleBatchAsync(RescheduleBatchRequest request) => Task.Run(() => Channel.RescheduleBatch(request));
        /// <summary>
        /// The response carries a Manifest whose batches report their ItemCount, which a caller can
        /// compare with the totals it submitted.
        /// </summary>
        public ReviewManifestResponse ReviewManifest(ReviewManifestRequest request) => Channel.ReviewManifest(request);
        public Task<ReviewManifestResponse> ReviewManifestAsync(ReviewManifestRequest request) => Task.Run(() => Channel.ReviewManifest(request));
        public ConfirmManifestResponse ConfirmManifest(ConfirmManifestRequest request) => Channel.ConfirmManifest(request);
        public Task<ConfirmManifestResponse> ConfirmManifestAsync(ConfirmManifestRequest request) => Task.Run(() => Channel.ConfirmManifest(request));
        public ReviewUploadActivityResponse ReviewUploadActivity(ReviewUploadActivityRequest request) => Channel.ReviewUploadActivity(request);
        public Task<ReviewUploadActivityResponse> ReviewUploadActivityAsync(ReviewUploadActivityRequest request) => Task.Run(() => Channel.ReviewUploadActivity(request));
        public ReviewAllUploadActivityResponse ReviewAllUploadActivity(ReviewAllUploadActivityRequest request) => Channel.ReviewAllUploadActivity(request);
        public Task<ReviewAllUploadActivityResponse> ReviewAllUploadActivityAsync(ReviewAllUploadActivityRequest request) => Task.Run(() => Channel.ReviewAllUploadActivity(request));
        /// <summary>
        /// Asks for the supply chains of one ParticipantId, the same id that CreateManifest sends;
        /// its response declares only the inherited code and message.
        /// </summary>
        public RetrieveActiveSupplyChainsResponse RetrieveActiveSupplyChains(RetrieveActiveSupplyChainsRequest request) => Channel.RetrieveActiveSupplyChains(request);
        public Task<RetrieveActiveSupplyChainsResponse> RetrieveActiveSupplyChainsAsync(RetrieveActiveSupplyChainsRequest request) => Task.Run(() => Channel.RetrieveActiveSupplyChains(request));
        public RetrieveAllActiveSupplyChainsResponse RetrieveAllActiveSupplyChains(RetrieveAllActiveSupplyChainsRequest request) => Channel.RetrieveAllActiveSupplyChains(request);
        public Task<RetrieveAllActiveSupplyChainsResponse> RetrieveAllActiveSupplyChainsAsync(RetrieveAllActiveSupplyChainsRequest request) => Task.Run(() => Channel.RetrieveAllActiveSupplyChains(request));
    }
}
