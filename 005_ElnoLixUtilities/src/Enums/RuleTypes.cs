/*
 * Lists the rule kinds, each with an explicit integer value, a DescriptionAttribute label and a
 * ProductCategory attribute that assigns it a ProductCategoryTypes value. The enum holds no logic:
 * label and category are metadata that only code reading the attributes through reflection sees.
 * Because every value is written out, moving members changes no number, but a new member needs a
 * value no other member uses.
 */
using ElnoLix.Utilities.Attributes;
using System.ComponentModel;

namespace ElnoLix.Utilities.Enums
{
    /// <summary>
    /// Values start at 1, so default(RuleTypes), which is 0, matches no member and Enum.IsDefined
    /// returns false for it, as it does for 3 and 22.
    /// </summary>
    public enum RuleTypes
    {
        /// <summary>
        /// A Description does not always repeat its member name word for word, so a lookup by label
        /// must read the attribute, not the name.
        /// </summary>
        [Description("Add attachment(after last page)")]
        [ProductCategory(ProductCategoryTypes.Send)]
        AddAttachmentAfterLastPage = 1,

        [Description("Add attachment(on new sheet)")]
        [ProductCategory(ProductCategoryTypes.Send)]
        AddAttachmentOnNewSheet = 2,

        /// <summary>
        /// The sequence skips from 2 to 4 here; casting 3 to RuleTypes still compiles and gives an
        /// unnamed value whose ToString() is "3".
        /// </summary>
        [Description("Add letterhead watermark(first side only)")]
        [ProductCategory(ProductCategoryTypes.Send)]
        AddLetterheadWatermarkFirstSideOnly = 4,

        [Description("Add letterhead watermark(every front facing side)")]
        [ProductCategory(ProductCategoryTypes.Send)]
        AddLetterheadWatermarkEeveryFrontFacingSide = 5,

        [Description("Add image")]
        [ProductCategory(ProductCategoryTypes.Send)]
        AddImage = 6,

        [Description("Add text")]
        [ProductCategory(ProductCategoryTypes.Send)]
        AddText = 7,

        [Description("Set watchzone")]
        [ProductCategory(ProductCategoryTypes.Send)]
        SetWatchzone = 8,

        [Description("Set whitezone")]
        [ProductCategory(ProductCategoryTypes.Send)]
        SetWhitezone = 9,

        [Description("Set print to black")]
        [ProductCategory(ProductCategoryTypes.Send)]
        SetPrintToBlack = 10,

        [Description("Set print to colour")]
        [ProductCategory(ProductCategoryTypes.Send)]
        SetPrintToColour = 11,

        [Description("Set printing to single-sided")]
        [ProductCategory(ProductCategoryTypes.Send)]
        SetPrintingToOneSided = 12,

        [Description("Set printing to double-sided")]
        [ProductCategory(ProductCategoryTypes.Send)]
        SetPrintingToTwoSided = 13,

        [Description("Set postage to 2nd Class")]
        [ProductCategory(ProductCategoryTypes.Send)]
        SetPostageToSecondClass = 14,

        [Description("Set postage to 1st Class")]
        [ProductCategory(ProductCategoryTypes.Send)]
        SetPostageToFirstClass = 15,

        [Description("Set Bypass Post Tray")]
        [ProductCategory(ProductCategoryTypes.Send)]
        SetBypassPostTray = 16,

        [Description("Tag offline letterhead")]
        [ProductCategory(ProductCategoryTypes.Send)]
        TagOfflineLetterhead = 17,

        [Description("Tag BRE")]
        [ProductCategory(ProductCategoryTypes.Send)]
        TagBRE = 18,

        [Description("Tag offline insert")]
        [ProductCategory(ProductCategoryTypes.Send)]
        TagOfflineInsert = 19,

        [Description("Tag custom outer")]
        [ProductCategory(ProductCategoryTypes.Send)]
        TagCustomOuter = 20,

        [Description("Tag custom stock")]
        [ProductCategory(ProductCategoryTypes.Send)]
        TagCustomStock = 21,

        /// <summary>
        /// The sequence skips 22, going from TagCustomStock = 21 to 23.
        /// </summary>
        [Description("Add cover letter and relocate address")]
        [ProductCategory(ProductCategoryTypes.Send)]
        AddCoverLetterRelocateAddress = 23,

        [Description("Change post tray waiting time")]
        [ProductCategory(ProductCategoryTypes.Send)]
        ChangePostTrayWaitingTime = 24,

        [Description("Extract custom data")]
        [ProductCategory(ProductCategoryTypes.Send)]
        ExtractCustomData = 25,

        [Description("Add letterhead overlay(first side only)")]
        [ProductCategory(ProductCategoryTypes.Send)]
        AddLetterheadOverlayFirstSideOnly = 26,

        [Description("Add letterhead overlay(every front facing side)")]
        [ProductCategory(ProductCategoryTypes.Send)]
        AddLetterheadOverlayEeveryFrontFacingSide = 27,

        /// <summary>
        /// Checked member by member, this is the only rule tagged ProductCategoryTypes.Receive;
        /// every other member carries Send, so filtering on Receive yields just this one.
        /// </summary>
        [Description("Enable split and upload to S3")]
        [ProductCategory(ProductCategoryTypes.Receive)]
        SplitAndUploadToS3 = 28,

        [Description("Lock address position")]
        [ProductCategory(ProductCategoryTypes.Send)]
        LockAddressPosition = 29,

        [Description("Fail document")]
        [ProductCategory(ProductCategoryTypes.Send)]
        FailDocument = 30,

        [Description("Match and Merge")]
        [ProductCategory(ProductCategoryTypes.Send)]
        MatchAndMerge = 31,

        /// <summary>
        /// At 32 this is the highest value; a member added after it needs a comma here and an
        /// unused value.
        /// </summary>
        [Description("Require approval")]
        [ProductCategory(ProductCategoryTypes.Send)]
        RequireApproval = 32
    }
}
