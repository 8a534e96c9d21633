/*
 * Maps integer rule codes to rule-processing objects. GetRuleProcess compares the code with
 * RuleType members cast to int and returns a new instance on every call, and GetReceiveRuleProcess
 * does the same for ReceiveRuleType with inbound document rules. An unrecognised code returns null
 * from either method, so callers must check the result.
 */
using System;
using ElnoLix.BL.Workflows.Domain;
using ElnoLix.BL.Workflows;
namespace ElnoLix.BL.Factories
{
    /// <summary>
    /// Factory for all rule types
    /// </summary>
    public class RuleProcessFactory
    {
        /// <summary>
        /// Gets rule process for the given type
        /// </summary>
        /// <param name="ruleType">The rule Type</param>
        public IRuleProcess GetRuleProcess(int ruleType)
        {
            // Several case labels map to classes whose names differ from the enum member, such as
            // AddPostageClass1 to SetPostageFirstClass or BypassPreSorting to BypassPostTray, so
            // trace a rule by its case label.
            switch (ruleType)
            {
                case (int)RuleType.AddAttachment:
                    return new AddAttachment();
                case (int)RuleType.AddAttachmentWithBlank:
                    return new AddAttachmentWithBlank();
                case (int)RuleType.AddCoverFirstPage:
                    return new AddCoverFirstPage();;
                case (int)RuleType.AddCoverFrontFacing:
                    return new AddCoverFrontFacing();
                case (int)RuleType.AddImage:
                    return new AddImage();
                case (int)RuleType.AddText:
                    return new AddText();
                case (int)RuleType.AddPostageClass1:
                    return new SetPostageFirstClass();
                case (int)RuleType.AddPostageClass2:
                    return new SetPostageSecondClass(); 
                case (int)RuleType.AddPrintDuplex:
                    return new SetPrintDuplex(); ;
                case (int)RuleType.AddPrintSimplex:
                    return new SetPrintSimplex(); ;
                case (int)RuleType.AddPrintMono:
                    return new SetPrintMono(); 
                case (int)RuleType.AddPrintColor:
                    return new SetPrintColor(); ;
                case (int)RuleType.AddWatchZone:
                    return new SetWatchzone(); ;
                case (int)RuleType.AddWhiteZone:
                    return new SetWhitezone(); ;
                case (int)RuleType.BypassPreSorting:
                    return new BypassPostTray();
                case (int)RuleType.TagOfflineInsert:
                    return new TagOfflineInsert();
                case (int)RuleType.TagBRE:
                    return new TagBre();
                case (int)RuleType.StockCustom:
                    return new TagCustomStock();
                case (int)RuleType.OuterCustom:
                    return new TagCustomOuter();
                case (int)RuleType.PAFChecker:
                    return new PAFAddressChecker();
                case (int)RuleType.AddCoverWithRelArea:
                    return new AddCoverLetterAndRelocateAddress();

                case (int)RuleType.ChangePostTrayWaitingTime:
                    return new ChangePostTrayWaitingTime();

                case (int)RuleType.ExtractCustomData:
                    return new ExtractCustomData();

                case (int)RuleType.AddCoverOverlayFirstPage:
                    return new AddCoverOverlayFirstPage();

                case (int)RuleType.AddCoverOverlayFrontFacing:
                    return new AddCoverOverlayFrontFacing();

                case (int)RuleType.LockAddressPosition:
                    return new LockAdressPosition();

                case (int)RuleType.FailDocument:
                    return new FailDocument();

                case (int)RuleType.MatchAndMerge:
                    return new MatchAndMerge();

                // Codes with no case give null rather than throwing, which leaves the caller to
                // decide how to handle an unsupported rule.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Inbound rules use a separate enum and base type, so a code must be passed to the method
        /// that matches its enum; the integer alone does not tell the two enums apart here.
        /// </summary>
        public InboundDocumentRuleBase GetReceiveRuleProcess(int ruleType)
        {
            // Only SplitAndUploadToS3 is handled; every other code falls through to the null
            // return.
            switch (ruleType)
            {
                case (int)ReceiveRuleType.SplitAndUploadToS3:
                    return new SplitAndUploadToS3();
            }

            return null;
        }
    }
}
