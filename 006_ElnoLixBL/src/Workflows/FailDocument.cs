/*
 * Fails a post item after a data-extraction rule. It sets the item's status to QualityCheckFailed,
 * records the error reason, updates the price and charges for it, then adds a FileError to the
 * shared result. A missing post item leaves the result unchanged.
 */
using ElnoLix.BL.Managers;
using ElnoLix.BL.Managers.API;
using ElnoLix.BL.Workflows.Domain;
using ElnoLix.CommonModels.Models;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Enums;
using System;
using System.IO;

namespace ElnoLix.BL.Workflows
{
    public class FailDocument : PostProcessingRuleBase
    {
        private readonly PostManager _postManager;
        private PostItemStatusManager _postItemStatusManager;
        private PostAPIManager _postAPIManager;

        public FailDocument()
        {
            _postManager = new PostManager();
            _postItemStatusManager = new PostItemStatusManager();
            _postAPIManager = new PostAPIManager();
        }

        public override RuleProcessResult Run(RuleSettings settings, RuleProcessResult previousResult)
        {
            var postItem = _postManager.GetPostItemById(settings.PostItemId);
            if (postItem != null)
            {
                // The batch's user profile supplies the organization id used for the status
                // change.
                var organization = postItem.PostBatch.UserProfile;

                _postItemStatusManager.SetPostItemStatus(postItem, PostStatusTypes.QualityCheckFailed, organization.OrganizationId);
                _postManager.SetErrorType(postItem.Id, ReasonTypes.OrganizationRuleOrderDataExtraction);

                _postAPIManager.UpdateItemPriceForFailDocumentWorkflow(postItem.Id);
                _postAPIManager.ChargeForFailDocumentWorkflow(postItem.Id);

                // Takes the last two underscore parts of the file name as start and end pages,
                // e.g. "doc_3_5.pdf" gives 3 and 5; for a split batch, fewer than two parts throws.
                string[] fileNamePageParts = Path.GetFileNameWithoutExtension(settings.FileName).Split('_');
                // Only split batches read page numbers from the file name. For other batches page1
                // and page2 stay null and the FileError gets 0 for both.
                bool isSplit = postItem.PostBatch.IsSplittedByKeyword || postItem.PostBatch.IsSplittedByPage;
                string page1 = isSplit ? fileNamePageParts[fileNamePageParts.Length - 2] : null, page2 = isSplit ? fileNamePageParts[fileNamePageParts.Length - 1] : null;

                // Example: a non-split "report.pdf" yields start and end page 0. For split items,
                // int.Parse also throws if either part is not a whole number.
                FileError fileError = new FileError
                {
                    OriginalFilename = settings.FileName,
                    SplitStartPage = isSplit ? int.Parse(page1) : 0,
                    SplitEndPage = isSplit ? int.Parse(page2) : 0,
                    Reason = ReasonTypes.OrganizationRuleOrderDataExtraction.GetDescription()
                };
                // The error is appended to the chain's FileErrors list, so several failing rules
                // add several entries.
                previousResult.FileErrors.Add(fileError);
            }            

            return previousResult;
        }
    }
}
