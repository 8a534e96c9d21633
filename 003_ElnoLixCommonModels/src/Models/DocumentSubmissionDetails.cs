/*
 * Holds the details of one document submission as a plain data object with no behaviour, since
 * every property is settable and no value is checked or computed here.
 */
using System;
using ElnoLix.Utilities.Enums;

namespace ElnoLix.CommonModels.Models;

public class DocumentSubmissionDetails
{
    public int Id { get; set; }
    public DateTime CreatedDate { get; set; }
    public int TypeId { get; set; }
    public int StatusId { get; set; }
    /// <summary>
    /// Nullable, so an unset count stays null instead of reading as zero.
    /// </summary>
    public int? RecipientsCount { get; set; }
    public int ProcessedItemsCount { get; set; }
    public string RecipientName { get; set; }
    public string FileName { get; set; }
    public string Reference { get; set; }
    public bool? IsColor { get; set; }
    public bool? IsFirstClass { get; set; }
    public int ErrorsCount { get; set; }
    public long AverageItemProcessingTime { get; set; }
    public decimal Cost { get; set; }
    public SideTypes SideType { get; set; }
    public bool? IsSimplex { get; set; }
    public int AttachmentsCount { get; set; }
}
