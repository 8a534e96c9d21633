/*
 * Names document processing steps, numbered 0 to 22, from recording in the database through
 * conversion, splitting, validation and upload to success, failure and cleanup moves.
 */
namespace CyneTro.Utilities.Enums
{
    internal enum ProcessSteps
    {
        RecordInDatabase = 0,
        CreateProcessingBatchFloders = 1,
        MoveToBatch = 2,
        StartToProcess = 3,
        DocumentTypeValidation = 4,
        DocumentSizeValidation = 5,
        ConvertTpPdf = 6,
        MoveToConverted = 7,
        ValidatePageCountAndSplitability = 8,
        SplitDocument = 9,
        MoveToSplited = 10,
        DimentionValidation = 11,
        AddressVerification = 12,
        SendPreferences = 13,
        StartUploading = 14,
        MoveToUploaded = 15,
        EndUploading = 16,
        MoveToSuccess = 17,
        MoveToFailed = 18,
        MoveToOriginal = 19,
        DeleteBatchDirectory = 20,
        SuccessfullyCompleted = 21,
        /// <summary>
        /// Values are explicit, so reordering members keeps their numbers, and a new member needs
        /// an unused value.
        /// </summary>
        MoveToInvalid = 22
    }
}
