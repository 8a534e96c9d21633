/*
 * Gives each request and response its SOAP body layout: members are written in ascending Order
 * inside the operation's wrapper element, and all are qualified by the namespace in
 * PosterUploadMessage.Ns. Responses inherit ResponseCode and ErrorMessage at Orders 0 and 1, so
 * each operation-specific response member starts at Order 2 and is written after them. Requests
 * extend PosterUploadMessage only to reach that constant. Item, Manifest and ManifestBatch are
 * data contracts nested inside bodies and serialized by DataContractSerializer.
 */
namespace ElnoLix.BL.RoyalMail
{
    using System.Runtime.Serialization;
    using System.ServiceModel;

    // Message contracts of the carrier's eManifest service (IPosterUpload). Each request and
    // response is wrapped in an element named after its operation; every response carries the
    // service's ResponseCode (0 is success) and ErrorMessage.

    public abstract class PosterUploadMessage
    {
        /// <summary>
        /// The same string is repeated as a literal in every WrapperNamespace and DataContract
        /// Namespace, so changing the namespace means changing those literals too.
        /// </summary>
        protected const string Ns = "http://rm-manifest.com/2014/01/service";
    }

    /// <summary>
    /// Body members are fields rather than properties, which message contracts serialize just the
    /// same, and derived responses add their own members after these two.
    /// </summary>
    public abstract class PosterUploadResponse : PosterUploadMessage
    {
        /// <summary>
        /// Order 0 writes the code as the first element of every response body, ahead of
        /// ErrorMessage.
        /// </summary>
        [MessageBodyMember(Namespace = Ns, Order = 0)]
        public int ResponseCode;

        [MessageBodyMember(Namespace = Ns, Order = 1)]
        public string ErrorMessage;
    }

    /// <summary>
    /// DateTime members are written as xs:dateTime, and each value's Kind decides the suffix: Utc
    /// adds Z, Local adds the machine's offset, and Unspecified adds none.
    /// </summary>
    [MessageContract(WrapperName = "CreateManifest", WrapperNamespace = "http://rm-manifest.com/2014/01/service", IsWrapped = true)]
    public class CreateManifestRequest : PosterUploadMessage
    {
        [MessageBodyMember(Namespace = Ns, Order = 0)]
        public int ParticipantId;
        [MessageBodyMember(Namespace = Ns, Order = 1)]
        public int SupplyChainId;
        [MessageBodyMember(Namespace = Ns, Order = 2)]
        public string SAPAccountNo;
        [MessageBodyMember(Namespace = Ns, Order = 3)]
        public System.DateTime SubmissionDate;
        [MessageBodyMember(Namespace = Ns, Order = 4)]
        public System.DateTime HandoverDate;
    }

    /// <summary>
    /// ManifestId at Order 2 is the key that the batch-creation request and the manifest review,
    /// confirm and activity requests send back.
    /// </summary>
    [MessageContract(WrapperName = "CreateManifestResponse", WrapperNamespace = "http://rm-manifest.com/2014/01/service", IsWrapped = true)]
    public class CreateManifestResponse : PosterUploadResponse
    {
        [MessageBodyMember(Namespace = Ns, Order = 2)]
        public int ManifestId;
        [MessageBodyMember(Namespace = Ns, Order = 3)]
        public System.DateTime SubmissionDeadline;
    }

    /// <summary>
    /// Both ids are ints, so a caller that leaves one unset sends its default 0, because every
    /// value-type body member is written.
    /// </summary>
    [MessageContract(WrapperName = "CreateBatch", WrapperNamespace = "http://rm-manifest.com/2014/01/service", IsWrapped = true)]
    public class CreateBatchRequest : PosterUploadMessage
    {
        [MessageBodyMember(Namespace = Ns, Order = 0)]
        public int ManifestId;
        [MessageBodyMember(Namespace = Ns, Order = 1)]
        public int SupplyChainId;
    }

    [MessageContract(WrapperName = "CreateBatchResponse", WrapperNamespace = "http://rm-manifest.com/2014/01/service", IsWrapped = true)]
    public class CreateBatchResponse : PosterUploadResponse
    {
        /// <summary>
        /// BatchId is the key that AppendToBatch, RemoveItemsFromBatch, SubmitBatch, CancelBatch
        /// and RescheduleBatch send.
        /// </summary>
        [MessageBodyMember(Namespace = Ns, Order = 2)]
        public int BatchId;
    }

    [MessageContract(WrapperName = "AppendToBatch", WrapperNamespace = "http://rm-manifest.com/2014/01/service", IsWrapped = true)]
    public class AppendToBatchRequest : PosterUploadMessage
    {
        [MessageBodyMember(Namespace = Ns, Order = 0)]
        public int BatchId;
        /// <summary>
        /// BlockCount travels next to Items but is set independently; nothing here derives it from
        /// the array.
        /// </summary>
        [MessageBodyMember(Namespace = Ns, Order = 1)]
        public int BlockCount;
        /// <summary>
        /// Each entry is an Item data contract, so its members follow DataContractSerializer
        /// ordering.
        /// </summary>
        [MessageBodyMember(Namespace = Ns, Order = 2)]
        public Item[] Items;
    }

    /// <summary>
    /// Declares nothing beyond the inherited code and message, so success is read from ResponseCode
    /// alone.
    /// </summary>
    [MessageContract(WrapperName = "AppendToBatchResponse", WrapperNamespace = "http://rm-manifest.com/2014/01/service", IsWrapped = true)]
    public class AppendToBatchResponse : PosterUploadResponse
    {

    }

    [MessageContract(WrapperName = "RemoveItemsFromBatch", WrapperNamespace = "http://rm-manifest.com/2014/01/service", IsWrapped = true)]
    public class RemoveItemsFromBatchRequest : PosterUploadMessage
    {
        /// <summary>
        /// The batch id is the only body member, so the request identifies the whole batch rather
        /// than chosen items.
        /// </summary>
        [MessageBodyMember(Namespace = Ns, Order = 0)]
        public int BatchId;
    }

    [MessageContract(WrapperName = "RemoveItemsFromBatchResponse", WrapperNamespace = "http://rm-manifest.com/2014/01/service", IsWrapped = true)]
    public class RemoveItemsFromBatchResponse : PosterUploadResponse
    {

    }

    [MessageContract(WrapperName = "SubmitBatch", WrapperNamespace = "http://rm-manifest.com/2014/01/service", IsWrapped = true)]
    public class SubmitBatchRequest : PosterUploadMessage
    {
        [MessageBodyMember(Namespace = Ns, Order = 0)]
        public int BatchId;
        /// <summary>
        /// Supplied by the caller; it is not computed from earlier AppendToBatch calls.
        /// </summary>
        [MessageBodyMember(Namespace = Ns, Order = 1)]
        public int TotalItemCount;
    }

    [MessageContract(WrapperName = "SubmitBatchResponse", WrapperNamespace = "http://rm-manifest.com/2014/01/service", IsWrapped = true)]
    public class SubmitBatchResponse : PosterUploadResponse
    {

    }

    [MessageContract(WrapperName = "CancelBatch", WrapperNamespace = "http://rm-manifest.com/2014/01/service", IsWrapped = true)]
    public class CancelBatchRequest : PosterUploadMessage
    {
        [MessageBodyMember(Namespace = Ns, Order = 0)]
        public int BatchId;
    }

    [MessageContract(WrapperName = "CancelBatchResponse", WrapperNamespace = "http://rm-manifest.com/2014/01/service", IsWrapped = true)]
    public class CancelBatchResponse : PosterUploadResponse
    {

    }

    [MessageContract(WrapperName = "RescheduleBatch", WrapperNamespace = "http://rm-manifest.com/2014/01/service", IsWrapped = true)]
    public class RescheduleBatchRequest : PosterUploadMessage
    {
        /// <summary>
        /// The request carries no new date or time; only the batch is named.
        /// </summary>
        [MessageBodyMember(Namespace = Ns, Order = 0)]
        public int BatchId;
    }

    [MessageContract(WrapperName = "RescheduleBatchResponse", WrapperNamespace = "http://rm-manifest.com/2014/01/service", IsWrapped = true)]
    public class RescheduleBatchResponse : PosterUploadResponse
    {

    }

    [MessageContract(WrapperName = "ReviewManifest", WrapperNamespace = "http://rm-manifest.com/2014/01/service", IsWrapped = true)]
    public class ReviewManifestRequest : PosterUploadMessage
    {
        [MessageBodyMember(Namespace = Ns, Order = 0)]
        public int ManifestId;
    }

    [MessageContract(WrapperName = "ReviewManifestResponse", WrapperNamespace = "http://rm-manifest.com/2014/01/service", IsWrapped = true)]
    public class ReviewManifestResponse : PosterUploadResponse
    {
        /// <summary>
        /// Unlike most responses here, this one returns a payload object: the manifest with its
        /// batches.
        /// </summary>
        [MessageBodyMember(Namespace = Ns, Order = 2)]
        public Manifest Manifest;
    }

    [MessageContract(WrapperName = "ConfirmManifest", WrapperNamespace = "http://rm-manifest.com/2014/01/service", IsWrapped = true)]
    public class ConfirmManifestRequest : PosterUploadMessage
    {
        [MessageBodyMember(Namespace = Ns, Order = 0)]
        public int ManifestId;
    }

    [MessageContract(WrapperName = "ConfirmManifestResponse", WrapperNamespace = "http://rm-manifest.com/2014/01/service", IsWrapped = true)]
    public class ConfirmManifestResponse : PosterUploadResponse
    {

    }

    [MessageContract(WrapperName = "ReviewUploadActivity", WrapperNamespace = "http://rm-manifest.com/2014/01/service", IsWrapped = true)]
    public class ReviewUploadActivityRequest : PosterUploadMessage
    {
        [MessageBodyMember(Namespace = Ns, Order = 0)]
        public int ManifestId;
    }

    [MessageContract(WrapperName = "ReviewUploadActivityResponse", WrapperNamespace = "http://rm-manifest.com/2014/01/service", IsWrapped = true)]
    public class ReviewUploadActivityResponse : PosterUploadResponse
    {

    }

    /// <summary>
    /// With no body members the wrapper element is sent empty, unlike ReviewUploadActivity, which
    /// scopes the request by ManifestId.
    /// </summary>
    [MessageContract(WrapperName = "ReviewAllUploadActivity", WrapperNamespace = "http://rm-manifest.com/2014/01/service", IsWrapped = true)]
    public class ReviewAllUploadActivityRequest : PosterUploadMessage
    {

    }

    [MessageContract(WrapperName = "ReviewAllUploadActivityResponse", WrapperNamespace = "http://rm-manifest.com/2014/01/service", IsWrapped = true)]
    public class ReviewAllUploadActivityResponse : PosterUploadResponse
    {

    }

    [MessageContract(WrapperName = "RetrieveActiveSupplyChains", WrapperNamespace = "http://rm-manifest.com/2014/01/service", IsWrapped = true)]
    public class RetrieveActiveSupplyChainsRequest : PosterUploadMessage
    {
        /// <summary>
        /// Uses the same participant id that CreateManifestRequest sends at Order 0.
        /// </summary>
        [MessageBodyMember(Namespace = Ns, Order = 0)]
        public int ParticipantId;
    }

    [MessageContract(WrapperName = "RetrieveActiveSupplyChainsResponse", WrapperNamespace = "http://rm-manifest.com/2014/01/service", IsWrapped = true)]
    public class RetrieveActiveSupplyChainsResponse : PosterUploadResponse
    {

    }

    [MessageContract(WrapperName = "RetrieveAllActiveSupplyChains", WrapperNamespace = "http://rm-manifest.com/2014/01/service", IsWrapped = true)]
    public class RetrieveAllActiveSupplyChainsRequest : PosterUploadMessage
    {

    }

    [MessageContract(WrapperName = "RetrieveAllActiveSupplyChainsResponse", WrapperNamespace = "http://rm-manifest.com/2014/01/service", IsWrapped = true)]
    public class RetrieveAllActiveSupplyChainsResponse : PosterUploadResponse
    {

    }

    /// <summary>
    /// With no Order on its DataMembers, DataContractSerializer writes them in ordinal name order
    /// rather than declaration order: Class, ContainerType, DPS, EIBItemId, Format, Machinable,
    /// MailType, NumberOfAddressLines, PostCode, Product, Weight.
    /// </summary>
    [DataContract(Namespace = "http://rm-manifest.com/2014/01/service")]
    public class Item
    {
        [DataMember] public int EIBItemId { get; set; }
        [DataMember] public string Product { get; set; }
        [DataMember] public string Format { get; set; }
        [DataMember] public string Class { get; set; }
        /// <summary>
        /// An int, so a missing weight is sent as 0 rather than left out.
        /// </summary>
        [DataMember] public int Weight { get; set; }
        [DataMember] public string ContainerType { get; set; }
        [DataMember] public string MailType { get; set; }
        [DataMember] public string Machinable { get; set; }
        [DataMember] public int NumberOfAddressLines { get; set; }
        [DataMember] public string PostCode { get; set; }
        [DataMember] public string DPS { get; set; }
    }

    [DataContract(Namespace = "http://rm-manifest.com/2014/01/service")]
    public class Manifest
    {
        [DataMember] public int ManifestId { get; set; }
        /// <summary>
        /// Stays null when the response has no Batches element, because the member is not marked
        /// required.
        /// </summary>
        [DataMember] public ManifestBatch[] Batches { get; set; }
    }

    [DataContract(Namespace = "http://rm-manifest.com/2014/01/service")]
    public class ManifestBatch
    {
        [DataMember] public int BatchId { get; set; }
        /// <summary>
        /// The number of items the service reports for this batch.
        /// </summary>
        [DataMember] public int ItemCount { get; set; }
    }
}
