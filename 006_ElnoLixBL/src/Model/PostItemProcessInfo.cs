using ElnoLix.Utilities.Enums;
using System.Collections.Generic;

namespace ElnoLix.BL.Model
{
    /// <summary>
    /// Working state passed between file-processing steps for a single item: paths, split settings,
    /// address, envelope and rule data.
    /// </summary>
    public class PostItemProcessInfo
    {
        public int PostItemId { get; set; }
        public string OriginalFileName { get; set; }
        public string Path { get; set; }
        public string FilePath { get; set; }
        public string SplitPath { get; set; }
        public int BatchId { get; set; }
        public int SplitPageCount { get; set; }
        public string SplitKeyword { get; set; }
        public bool IsSplitByKeyword { get; set; }
        public bool IsSplittedByPage { get; set; }
        /// <summary>
        /// Split settings held as the data-layer entity, not a BL model.
        /// </summary>
        public DL.Entities.SplitConfiguration SplitConfiguration { get; set; }
        public string Tag { get; set; }

        public string FileName { get; set; }

        public PostItemAddressInfo PostItemAddressInfo { get; set; }

        /// <summary>
        /// Country destination
        /// </summary>
        public bool? InternationalPost { get; set; }

        public EnvelopeModel Envelope { get; set; }

        public string UseTextRuleBucket { get; set; }

        public string UseTextRuleFolder { get; set; }

        public bool PAFAddressChecker { get; set; }

        public string BatchIdFromClient { get; set; }

        public int PageCount { get; set; }

        public string ProcessingFolder { get; set; }

        public List<string> Attachments { get; set; }

        public DocumentSubmissionModel DocumentSubmission { get; set; }

        /// <summary>
        /// True only for Eu or International; false when the address info or its destination
        /// code is missing.
        /// </summary>
        public bool IsInternationalPostage => this.PostItemAddressInfo?.DestinationCode == DestinationCode.Eu || this.PostItemAddressInfo?.DestinationCode == DestinationCode.International;

        // This property is used just in BL in manual change of source address
        // It is mandatory to have special property which can avoid address change because of selecting bypassing post tray
        public bool BypassPostTray { get; set; }

        public bool IsEasyMailer { get; set; }

        /// <summary>
        /// We use it while posting the document, when a delivery type is Driver, if IsAddressLocked is true we don't have to
        /// check the document address.
        /// </summary>
        public bool IsAddressLocked { get; set; }

        /// <summary>
        /// To identify the batch of atleast 9 for digital
        /// </summary>
        public double FileSize { get; set; }

        /// <summary>
        /// Set when the item is produced by match-and-merge processing.
        /// </summary>
        public bool IsForMatchAndMerging { get; set; } = false;

        /// <summary>
        /// Rule that produced this item; 0 when none.
        /// </summary>
        public int RuleId { get; set; }

        public bool? CreatedFromDataItem { get; set; }

        public int? CreatedFromDataItemId { get; set; }
    }
}
