/*
 * Carries paging, text search, sort, a date-and-time range, status, user, account, URN and
 * PDF-replacement filters for a post status listing. It also turns displayed column names into
 * sortable property names or paths.
 */
using ElnoLix.Utilities.Enums;
using System;

namespace ElnoLix.BL.Model
{
    public class PostStatusSearchModel
    {
        #region Properties  

        public int draw { get; set; }
        public int start { get; set; }
        public int length { get; set; }
        public string SearchBy { get; set; }
        public string SortBy { get; set; }
        public bool SortDir { get; set; }
        /// <summary>
        /// Each end of the range is split into a DateTime date and a separate TimeSpan time.
        /// </summary>
        public DateTime StartDate { get; set; }
        public TimeSpan StartTime { get; set; }
        public DateTime EndDate { get; set; }
        public TimeSpan EndTime { get; set; }
        public PostStatusTypes Status { get; set; }
        /// <summary>
        /// Nullable filters, so null leaves them unset. This is different from a zero account id or
        /// an empty Guid.
        /// </summary>
        public Guid? SelectedUserId { get; set; }
        public int? SelectedAccountId { get; set; }
        public string URN { get; set; }
        public bool PdfNotReplaced { get; set; }

        /// <summary>
        /// when column header have different name to data
        /// </summary>
        public string SortByFormatted
        {
            get
            {
                // Matching is exact and case-sensitive. Unlisted names and null fall through
                // unchanged. For example, "Pages" becomes "PageCount" and "URN" becomes
                // "UniqueNumberReference".
                switch (SortBy)
                {
                    case "URN":
                        return "UniqueNumberReference";
                    case "Submitted":
                        return "CreatedDate";
                    case "DestinationCodeStr":
                        return "DestinationCode";
                    case "PostCodeStr":
                        return "PostCode";
                    case "Pages":
                        return "PageCount";
                    case "WeightStr":
                        return "Weight";
                    case "CostStr":
                        return "Cost";
                    case "EstDeliveryStr":
                        return "EstDelivery";
                    case "FailedReason":
                        return "Error";
                    case "ReturnDateStr":
                        return "ReturnDate";
                    // The last three cases sort on members of the item's PostBatch. So "Postage"
                    // sorts by PostBatch.IsSecondClass, not by a member named Postage.
                    case "Postage":
                        return "PostBatch.IsSecondClass";
                    case "Ink":
                        return "PostBatch.IsColour";
                    case "Printed":
                        return "PostBatch.IsDuplex";
                    default:
                        return SortBy;
                }
            }
        }
        #endregion
    }

}
