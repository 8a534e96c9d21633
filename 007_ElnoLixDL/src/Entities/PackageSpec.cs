/*
 * Holds the limits, prices and switches of a package: archive length in days, cut-off time type,
 * running submission and user limits, decimal prices and fees for inbound and outbound work, and
 * boolean flags for the features available. Postage to Europe and to the rest of the world is
 * priced in weight bands, each property naming its gram range in its name.
 */
namespace ElnoLix.DL.Entities
{
    public class PackageSpec
    {
        public int Id { get; set; }
        public int ArchiveLengthDays { get; set; }
        public int CutOffTimeType { get; set; }
        public int RunningSubmissions { get; set; }
        public decimal FastTrackingPrice { get; set; }
        public decimal InboundPricePerPage { get; set; }
        public decimal DREReceivePrice { get; set; }
        public decimal InboundRequestOriginalPrice { get; set; }
        public decimal ManualHandlingFee { get; set; }
        public decimal MonthlyAccountFee { get; set; }
        public int MaximumUserCount { get; set; }
        public bool CloudPost { get; set; }
        public bool DigitalInserts { get; set; }
        public bool DigitalLetterhead { get; set; }
        public bool Driver { get; set; }
        public bool MailmarkTracking { get; set; }
        public bool PostBox { get; set; }
        public bool ReturnedPostMgt { get; set; }
        public bool SendA4 { get; set; }
        public bool SendC5 { get; set; }
        public bool SendPostCards { get; set; }
        public decimal BREPrice { get; set; }
        public decimal BundlingFee { get; set; }
        public decimal C4Fee { get; set; }
        public decimal DREPrice { get; set; }
        public decimal FailDocumentFee { get; set; }
        public decimal OfflineInsertPrice { get; set; }
        public decimal PostToUkFirstClassPrice { get; set; }
        public decimal PostToUkSecondClassPrice { get; set; }
        /// <summary>
        /// Black and colour printing each carry a per-page price and a separate single-sided
        /// additional-page price.
        /// </summary>
        public decimal PrintBlackPerPagePrice { get; set; }
        public decimal PrintBlackSingleSidedPerAdditionalPagePrice { get; set; }
        public decimal PrintColourPerPagePrice { get; set; }
        public decimal PrintColourSingleSidedPerAdditionalPagePrice { get; set; }
        /// <summary>
        /// Each region has five bands covering 11 to 750 g, with no band below 11 g in this class;
        /// for example, an item of 150 g matches only the 101to250g property of its region.
        /// </summary>
        public decimal PostToEurope11to20gPrice { get; set; }
        public decimal PostToEurope21to100gPrice { get; set; }
        public decimal PostToEurope101to250gPrice { get; set; }
        public decimal PostToEurope251to500gPrice { get; set; }
        public decimal PostToEurope501to750gPrice { get; set; }
        public decimal PostToRestOfWorld11to20gPrice { get; set; }
        public decimal PostToRestOfWorld21to100gPrice { get; set; }
        public decimal PostToRestOfWorld101to250gPrice { get; set; }
        public decimal PostToRestOfWorld251to500gPrice { get; set; }
        public decimal PostToRestOfWorld501to750gPrice { get; set; }
    }
}
