/*
 * Lower-case names of request headers that carry batch, address, recipient, postcode, file name,
 * tag, PBID and attachment values.
 */
namespace ElnoLix.CommonModels.Utilities
{
    public class Headers
    {
        /// <summary>
        /// These are const, so their values are copied into each compiled caller, and a change
        /// needs those callers rebuilt.
        /// </summary>
        public const string BatchId = "batchid";
        public const string Address = "address";
        public const string Recipient = "recipient";
        public const string PostCode = "postcode";
        public const string OriginalFileName = "originalfilename";
        public const string Tag = "tag";
        public const string PBID = "pbid";
        public const string CustomAttachments = "custom-attachments";
    }
}
