using ElnoLix.Utilities.Enums;

namespace ElnoLix.BL.Workflows.Domain
{
    /// <summary>
    /// Document rule types (a rule action's RuleTypeId) under the names the rule factory uses; the
    /// numbers are the stored ones of <see cref="RuleTypes"/>.
    /// </summary>
    public enum RuleType
    {
        AddAttachment = RuleTypes.AddAttachmentAfterLastPage,
        AddAttachmentWithBlank = RuleTypes.AddAttachmentOnNewSheet,
        AddCoverFirstPage = RuleTypes.AddLetterheadWatermarkFirstSideOnly,
        AddCoverFrontFacing = RuleTypes.AddLetterheadWatermarkEeveryFrontFacingSide,
        AddImage = RuleTypes.AddImage,
        AddText = RuleTypes.AddText,
        AddWatchZone = RuleTypes.SetWatchzone,
        AddWhiteZone = RuleTypes.SetWhitezone,
        AddPrintMono = RuleTypes.SetPrintToBlack,
        AddPrintColor = RuleTypes.SetPrintToColour,
        AddPrintDuplex = RuleTypes.SetPrintingToTwoSided,
        AddPrintSimplex = RuleTypes.SetPrintingToOneSided,
        AddPostageClass2 = RuleTypes.SetPostageToSecondClass,
        AddPostageClass1 = RuleTypes.SetPostageToFirstClass,
        BypassPreSorting = RuleTypes.SetBypassPostTray,
        TagBRE = RuleTypes.TagBRE,
        TagOfflineInsert = RuleTypes.TagOfflineInsert,
        OuterCustom = RuleTypes.TagCustomOuter,
        StockCustom = RuleTypes.TagCustomStock,
        PAFChecker = 22,
        AddCoverWithRelArea = RuleTypes.AddCoverLetterRelocateAddress,
        ChangePostTrayWaitingTime = RuleTypes.ChangePostTrayWaitingTime,
        ExtractCustomData = RuleTypes.ExtractCustomData,
        AddCoverOverlayFirstPage = RuleTypes.AddLetterheadOverlayFirstSideOnly,
        AddCoverOverlayFrontFacing = RuleTypes.AddLetterheadOverlayEeveryFrontFacingSide,
        LockAddressPosition = RuleTypes.LockAddressPosition,
        FailDocument = RuleTypes.FailDocument,
        MatchAndMerge = RuleTypes.MatchAndMerge
    }

    /// <summary>
    /// Receive (inbound) rule types.
    /// </summary>
    public enum ReceiveRuleType
    {
        SplitAndUploadToS3 = RuleTypes.SplitAndUploadToS3
    }

    /// <summary>
    /// The date formats a stamped text may hold; each is replaced by the stamping time in that format.
    /// </summary>
    public static class RuleDateFormat
    {
        public static readonly string[] AvailableFormats =
        {
            "dd/MM/yyyy", "MM/dd/yyyy", "yyyy-MM-dd", "dd-MM-yyyy", "dd.MM.yyyy", "dd MMMM yyyy", "MMMM dd, yyyy"
        };
    }
}
