namespace ElnoLix.BL.Model
{
    /// <summary>
    /// Limits, enabled features and unit prices of a package; every price is a decimal amount per
    /// item, page or fee.
    /// </summary>
    public class PackageSpecModel
    {
        public int Id { get; set; }
        /// <summary>
        /// Number of days items stay in the archive for this package.
        /// </summary>
        public int ArchiveLengthDays { get; set; }

        /// <summary>
        /// Upper limit of users an organisation on this package may have.
        /// </summary>
        public int MaximumUserCount { get; set; }

        /// <summary>
        /// flat fee. Can be 0 for some packages
        /// </summary>
        public decimal MonthlyAccountFee { get; set; }

        // PostBox delivery method will be enabled or remained for posting items
        public bool PostBox { get; set; }

        // Driver delivery method will be enabled or remained for posting items
        public bool Driver { get; set; }

        // CloudPost delivery method will be enabled or remained for posting items
        public bool CloudPost { get; set; }

        /// <summary>
        /// Enables Mailmark tracking for items sent under this package.
        /// </summary>
        public bool MailmarkTracking
        {
            get; set;
        }

        /// <summary>
        /// Each Send flag allows the matching envelope or item format under this package.
        /// </summary>
        public bool SendC5
        {
            get; set;
        }

        public bool SendA4
        {
            get; set;
        }

        public bool SendPostCards
        {
            get; set;
        }

        // Returned post panel is visible or not for normal users.
        public bool ReturnedPostMgt
        {
            get; set;
        }

        // Will digital inserts be visible or not.
        public bool DigitalInserts
        {
            get; set;
        }

        // Digital letter heading checkbox will be visible in editor or not.
        public bool DigitalLetterhead
        {
            get; set;
        }

        // If 1 all posts post before midnight will be posted to the next working day.
        // 2 All posts posted before 12:00 noon will be posted to the next working day.
        // 3 No cut off time. Always the next working day.
        public int CutOffTimeType { get; set; }

        #region Prices

        #region Mailling

        /// <summary>
        /// Post to UK first class. 1-100g. Base price is 100g includes printing,paper and envelope
        /// </summary>
        public decimal PostToUkFirstClassPrice { get; set; } // Mono normal

        /// <summary>
        /// Post to UK second class. 1-100g. Base price is 100g includes printing,paper and envelope
        /// </summary>
        public decimal PostToUkSecondClassPrice { get; set; } // "Colour" normal

        /// <summary>
        ///  Post to Europe price for weights between 11-20g
        /// </summary>
        public decimal PostToEurope11to20gPrice { get; set; }

        /// <summary>
        /// Post to Europe price for weights between 21-100g
        /// </summary>
        public decimal PostToEurope21to100gPrice { get; set; }

        /// <summary>
        /// Post to Europe price for weights between 101-250g. + base price(100g)
        /// </summary>
        public decimal PostToEurope101to250gPrice { get; set; }

        /// <summary>
        /// Post to Europe price for weights between 251-500g. + base price(100g)
        /// </summary>
        public decimal PostToEurope251to500gPrice { get; set; }

        /// <summary>
        /// Post to Europe price for weights between 501-750g. + base price(100g)
        /// </summary>
        public decimal PostToEurope501to750gPrice { get; set; }

        /// <summary>
        /// Post to Rest of world price for weights between 11-20g
        /// </summary>
        public decimal PostToRestOfWorld11to20gPrice { get; set; }

        /// <summary>
        /// Post to Rest of world price for weights between 21-100g
        /// </summary>
        public decimal PostToRestOfWorld21to100gPrice { get; set; }

        /// <summary>
        /// Post to Rest of world price for weights between 101-250g. + base price(100g)
        /// </summary>
        public decimal PostToRestOfWorld101to250gPrice { get; set; }

        /// <summary>
        /// Post to Rest of world price for weights between 251-500g. + base price(100g)
        /// </summary>
        public decimal PostToRestOfWorld251to500gPrice { get; set; }

        /// <summary>
        /// Post to Rest of world price for weights between 501-750g. + base price(100g)
        /// </summary>
        public decimal PostToRestOfWorld501to750gPrice { get; set; }

        #endregion Mailling

        #region Printing

        // Weight for the rest of the pages = 11 - A3 printing price per page
        /// <summary>
        ///  Weight for the rest of the pages = 11 - A3 printing price per page
        /// </summary>
        public decimal PrintBlackPerPagePrice { get; set; }

        // A3 printing price for single sided, covers base price
        /// <summary>
        /// A3 printing price for single sided, covers base price
        /// </summary>
        public decimal PrintBlackSingleSidedPerAdditionalPagePrice { get; set; }

        // Weight for the rest of the pages = 12 - A4 (Colour) printing price per page
        /// <summary>
        /// Weight for the rest of the pages = 12 - A4 (Colour) printing price per page
        /// </summary>
        public decimal PrintColourPerPagePrice { get; set; }

        /// <summary>
        ///  12.1 - A4 (Colour) printing price for single sided, covers base price
        /// </summary>
        public decimal PrintColourSingleSidedPerAdditionalPagePrice { get; set; }

        #endregion Printing

        /// <summary>
        /// Handling fee for Driver and Trio offline insert
        /// </summary>
        public decimal OfflineInsertPrice { get; set; }

        /// <summary>
        /// Manual handling fee for all items
        /// </summary>
        public decimal ManualHandlingFee { get; set; }

        /// <summary>
        /// Price for fast tracking item
        /// </summary>
        public decimal FastTrackingPrice { get; set; }

        /// <summary>
        /// Business Reply Envelope price. Note: Covers only First clas mail item
        /// </summary>
        public decimal BREPrice { get; set; }

        /// <summary>
        /// Direct Response Envelope price. Note: Covers only Second class mail item
        /// </summary>
        public decimal DREPrice { get; set; }

        /// <summary>
        /// Direct Response Envelope price. Note: Covers only Second class mail item
        /// </summary>
        public decimal DREReceivePrice { get; set; }

        /// <summary>
        /// C4 Envelope price. Covers Colour and Mono doc types. => Cost of a new C4 size enclosure added
        /// </summary>
        public decimal C4Fee { get; set; }

        // Inbound due to costing scenario , this field should not be mapped in the entity model classes.
        #region Inbound

        /// <summary>
        ///  Due to costing scenario, this field should not be mapped in the entity model classes.
        /// </summary>
        public decimal InboundPricePerPage { get; set; }

        /// <summary>
        /// Due to costing scenario, this field should not be mapped in the entity model classes.
        /// </summary>
        public decimal InboundRequestOriginalPrice { get; set; }

        #endregion Inbound

        /// <summary>
        /// Charged when a document fails processing.
        /// </summary>
        public decimal FailDocumentFee
        {
            get; set;
        }

        /// <summary>
        /// Charged when items are bundled together.
        /// </summary>
        public decimal BundlingFee
        {
            get; set;
        }

        #endregion Prices
    }
}
