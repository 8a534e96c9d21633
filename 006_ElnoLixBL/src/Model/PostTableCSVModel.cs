/*
 * Holds one post item row for a table or CSV listing: identifiers, recipient and post code parts,
 * postage and print choices, sender names, pages, cost, status, dates, share state, extracted
 * data, and a MustZone position and size. EncodedId falls back to a Base64 form of Id when nothing
 * is stored. Sender joins the two name parts. IsShared compares ShareEndDate with the current UTC
 * time.
 */
using ElnoLix.Utilities.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace ElnoLix.BL.Model
{
    public class PostTableCSVModel
    {
        public int Id { get; set; }
        public int? DocumentSumbissionId { get; set; }
        /// <summary>
        /// Backing field for EncodedId. When it is null or empty, the getter falls back to encoding
        /// Id.
        /// </summary>
        private string encodedId;
        public string EncodedId
        {
            get
            {
                // The fallback is computed on every read and never stored, so it follows later
                // changes to Id. For example, Id 42 is turned into the string "42" before
                // encoding. Setting the property back to null or empty brings the fallback back.
                if (string.IsNullOrEmpty(encodedId))
                {
                    return ElnoLix.Utilities.Helper.StringHelper.Base64Encode((Id).ToString());

                }
                else return encodedId;
            }
            set
            {
                encodedId = value;
            }
        }
        public string UniqueNumberReference { get; set; }
        public string UniqueDocumentReference { get; set; }
        public DateTime Submitted { get; set; }
        public string Recipient { get; set; }
        public string PostCode { get; set; }
        public string InCode { get; set; }
        public string OutCode { get; set; }        
        public DestinationCode? DestinationCode { get; set; }
        public string Postage { get; set; }
        public string Ink { get; set; }
        public string Printed { get; set; }
        public string Sender
        {
            get
            {
                // string.Format turns null parts into empty strings. A first name alone therefore
                // comes out followed by a trailing space, and two nulls give a single space.
                return string.Format("{0} {1}", this.SenderFirstName, this.SenderLastName);
            }
        }
        public string SenderFirstName { get; set; }
        public string SenderLastName { get; set; }
        public DocumentTypes Type { get; set; }
        public Nullable<int> Pages { get; set; }
        public int AttachmentsCount { get; set; }
        public string Reference { get; set; }
        public int StatusId { get; set; }
        public decimal Cost { get; set; }
        public decimal Weight { get; set; }
        public string PDF { get; set; }
        public string Address { get; set; }
        public bool IsFirstClass { get; set; }
        /// <summary>
        /// Non-nullable, unlike the recall and return dates, so an unset value reads as
        /// DateTime.MinValue.
        /// </summary>
        public DateTime EstDelivery { get; set; }
        public DateTime? ClearSendCertifiedDate { get; set; }
        public string FailedReason { get; set; }
        public string RecalledByUserName { get; set; }
        public DateTime? ReCallDate { get; set; }
        public DateTime? ReturnDate { get; set; }
        public decimal AmountWithVAT { get; set; }
        public bool Archived { get; set; }
        /// <summary>
        /// Non-nullable. An unset value is DateTime.MinValue, which makes IsShared false.
        /// </summary>
        public DateTime ShareEndDate { get; set; }

        /// <summary>
        /// UIHint names the IsChecked display template. The value is recomputed on every read
        /// against DateTime.UtcNow, so it turns false once the end time passes. DateTime comparison
        /// ignores Kind, so ShareEndDate is treated as though it were UTC.
        /// </summary>
        [UIHint("IsChecked")]
        public bool IsShared
        {
            get
            {
                return this.ShareEndDate > DateTime.UtcNow;
            }
        }
        public bool CanRecall { get; set; }
        public bool IsFromTeamBox { get; set; }
        public string OriginalFileId { get; set; }
        public bool IsFastTracked { get; set; }
        public IEnumerable<BL.Model.PostItemExtractedDataModel> ExtractedData { get; set; }
        /// <summary>
        /// Four independent nullable floats, so any subset of the zone can be left unset.
        /// </summary>
        public float? MustZoneX { get; set; }
        public float? MustZoneY { get; set; }
        public float? MustZoneWidth { get; set; }
        public float? MustZoneHeight { get; set; }
        public DateTime? RoyalMailHandoverDate { get; set; }
    }
}
