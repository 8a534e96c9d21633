/*
 * Gives failure reasons for processing a document or post item, each with a Description label.
 * Some labels are short tags and others are full sentences.
 */
using System.ComponentModel;

namespace ElnoLix.Utilities.Enums
{
    /// <summary>
    /// Values are explicit and have gaps. 44 to 49 are unused before DBSaveError at 50. Take new
    /// numbers from unused values.
    /// </summary>
    public enum ReasonTypes
    {
        /// <summary>
        /// FileSystemException at 1 shows as App Exception, so its label does not mention the file
        /// system.
        /// </summary>
        [Description("App Exception")]
        FileSystemException = 1,

        [Description("Invalid file type")]
        NotAcceptedDocumentType = 2,

        [Description("Exceeded max file size")]
        NotAcceptedDocumentSize = 3,

        [Description("Failed to convert")]
        CannotConvertToPdf = 4,

        [Description("Invalid page count")]
        PageCountError = 5,

        [Description("Failed to split")]
        CannotSplitDocument = 6,

        [Description("Failed to validate dimension")]
        CannotValidateDimension = 7,

        [Description("Invalid page dimensions")]
        DimensionViolation = 8,

        [Description("Failed to verify address")]
        CannotVerifyAddress = 9,

        [Description("Invalid address")]
        AddressViolation = 10,

        [Description("Failed to send preferences")]
        CannotSendPreferences = 11,

        [Description("Failed to upload file")]
        CannotUpload = 12,

        [Description("Failed to send emails")]
        CannotSendEmails = 13,

        /// <summary>
        /// InsufficientBalance at 14, InsufficientFunds at 18 and TopupMessageGeneralWrongStatus at
        /// 42 carry similar labels but are distinct values, so a check against one does not catch
        /// the others.
        /// </summary>
        [Description("Insufficient balance")]
        InsufficientBalance = 14,

        [Description("Invalid split")]
        PageSplitError = 15,

        [Description("International postage not allowed")]
        InternationalAddressViolation = 16,

        /// <summary>
        /// FailedToUploadToOpus at 17 shows only as Processing error.
        /// </summary>
        [Description("Processing error")]
        FailedToUploadToOpus = 17,

        [Description("Insufficient funds")]
        InsufficientFunds = 18,

        [Description("Failed to receive preferences")]
        CannotGetPreferences = 19,

        [Description("Incorrect PDF format")]
        PdfFormatError = 20,

        [Description("Cannot add document integrity barcodes")]
        DocumentIntegrityBarcodes = 21,

        [Description("Cannot process rules")]
        RulesError = 22,

        [Description("Cannot process custom attachments")]
        CustomAttachmentsError = 23,

        /// <summary>
        /// PAFAddressError at 24 and EnforcedFailureDueToMissingPafAddressMatch at 51 both name PAF
        /// address handling but hold separate values.
        /// </summary>
        [Description("Cannot validate the address")]
        PAFAddressError = 24,

        /// <summary>
        /// This label and those at 35, 36, 37 and 42 are full sentences ending in a full stop.
        /// </summary>
        [Description("The file is password protected. Please check its contents and try again.")]
        PasswordProtectedPDF = 25,

        [Description("Attachment is in the wrong format")]
        AttachementInWrongFormat = 26,

        [Description("Cannot add EasyMailer overlay")]
        EasyMailerOverlay = 27,

        [Description("Item failed by workflow")]
        ItemFailedByWorkflow = 28,

        [Description("Mailmerge template not found")]
        MailmergeTemplateNotFound = 29,

        [Description("Automatic missing PDF")]
        AutomaticMissingPDF = 30,

        [Description("Failed to write PDF")]
        PdfDocumentWriteError = 31,

        /// <summary>
        /// The mailmerge reasons take 29 and 32 to 34, with 30 and 31 between them used for other
        /// causes.
        /// </summary>
        [Description("Mailmerge get placeholders failed")]
        MailmergeGetPlaceholdersFailed = 32,

        [Description("Mailmerge placeholder replace failed")]
        MailmergePlaceholderReplaceFailed = 33,

        [Description("Mailmerge PDF upload failed")]
        MailmergePDFUploadFailed = 34,

        [Description("Archived while in processing.")]
        ArchivedWhileInProcessing = 35,

        [Description("The file you are attempting to upload contains unsupported fonts. Please reach out to Support or edit the file.")]
        PdfFontNotFound = 36,

        /// <summary>
        /// PasswordProtectedPDFAttachment at 37 is separate from PasswordProtectedPDF at 25, which
        /// splits the case of the main file from the case of an attachment.
        /// </summary>
        [Description("Cannot process as one of the attachments is password protected.")]
        PasswordProtectedPDFAttachment = 37,

        [Description("Failed to flatten")]
        Flatten = 38,

        [Description("Failed to validate split")]
        Splitability = 39,

        [Description("Invalid document")]
        InvalidDocument = 40,

        /// <summary>
        /// OrganizationRuleOrderDataExtraction at 41 shows as Failed by organisation rule, with no
        /// mention of data extraction.
        /// </summary>
        [Description("Failed by organisation rule")]
        OrganizationRuleOrderDataExtraction = 41,

        [Description("Insufficient funds. Please top up.")]
        TopupMessageGeneralWrongStatus = 42,

        [Description("Postage repayment required")]
        PostageRepaymentRequired = 43,

        /// <summary>
        /// DBSaveError and the member after it hold 50 and 51, so the next number past them is 52.
        /// </summary>
        [Description("Can not update DB")]
        DBSaveError = 50,

        [Description("Enforced failure due to missing PAF address match")]
        EnforcedFailureDueToMissingPafAddressMatch = 51
    }
}
