/*
 * Declares the document submission lifecycle: create a submission under a post batch with
 * attachments, update it, change status in bulk, save collected data and errors, cancel it, and
 * query its post items, processed items, attachments and errors. Models and DL entities are both
 * used, so callers get DocumentSubmissionModel for single reads and updates but raw entities for
 * status lists, attachments and errors. Several queries return IQueryable, letting callers add
 * further filtering or paging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElnoLix.BL.Model;
using ElnoLix.CommonModels.Models;
using ElnoLix.DL;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Enums;

namespace ElnoLix.BL.Managers.Contracts
{
    public interface IDocumentSubmissionManager
    {
        DocumentSubmissionModel GetById(int documentSubmissionId);
        /// <summary>
        /// The status argument defaults to Submitted when the caller omits it.
        /// </summary>
        DocumentSubmissionModel Create(DocumentSubmissionModel model,
            int postBatchId,
             IEnumerable<string> attachments,
            DocumentSubmissionStatusTypes documentSubmissionStatus = DocumentSubmissionStatusTypes.Submitted);
        void SaveCollectedData(int documentSubmissionId, Dictionary<string, string> collectedData);
        /// <summary>
        /// The submission id is nullable, and filters defaults to null; paging, sort column and
        /// direction follow the same shape as other paginated queries.
        /// </summary>
        Paginator<PostItem> GetPostItemsByDocumentSubmissionPaginated(
              int? documentSubmissionId,
              UserProfile userProfile
            , int page
            , int numberOfItems
            , string orderBy
            , bool isAcsending
            , Dictionary<string, object> filters = null);
        IEnumerable<DocumentSubmission> GetByStatus(DocumentSubmissionStatusTypes statusType);
        void Update(DocumentSubmissionModel model);
        /// <summary>
        /// Takes submission entities, not ids, despite the parameter name, and applies one status
        /// to all of them.
        /// </summary>
        void UpdateDocumentSubmissionsStatus(IEnumerable<DocumentSubmission> documentSubmissionIds
                                    , DocumentSubmissionStatusTypes statusType);
        IEnumerable<DocumentSubmissionError> GetErrorsByDocumentSubmission(DocumentSubmissionModel documentSubmission);
        IEnumerable<DocumentSubmissionAttachment> GetDocumentSubmissionAttachments(int documentSubmissionId);
        DocumentSubmissionAttachment GetDocumentSubmissionAttachmentById(int documentSubmissionAttachmentId);
        void UpdateDocumentSubmissionAttachment(DocumentSubmissionAttachment documentSubmissionAttachment);
        IQueryable<DocumentSubmissionError> GetDocumentSubmissionErrors(int documentSubmissionId);
        DocumentSubmission CreateAnonymusDocumentSubmission(DocumentSubmission documentSubmission);
        /// <summary>
        /// Both processed-item queries take an optional maxItemsCount, left null when the caller
        /// does not give a limit.
        /// </summary>
        IQueryable<PostItemModel> GetProcessedItemsByDocumenetSubmissionId(int documentSubmissionId, int? maxItemsCount = null);
        IQueryable<PostItemModel> GetProcessedDataItemsByDocumenetSubmissionId(int documentSubmissionId, int? maxItemsCount = null);
        void SaveErrors(DocumentSubmissionModel documentSubmission, List<FileError> fileErrors);
        /// <summary>
        /// Records one error reason against a submission with a start and end page.
        /// </summary>
        void AddDocumentSubmissionError(int documentSubmissionId, string reason, int startPage, int endPage);
        IQueryable<PostItem> GetItemsByDocumentSubmissionId(int documentSubmissionId);
        /// <summary>
        /// Cancel records the acting user's id, and the abandoned flag defaults to false.
        /// </summary>
        void Cancel(int documentSubmissionId, Guid currentUserId, bool abandoned = false);
        DocumentSubmission CreateDocumentSubmissionByDataItem(DataItem dataItem);
        /// <summary>
        /// Returns a count of processing merge submissions for one organization.
        /// </summary>
        int GetProcessingMergeSubmissionsCount(int organizationId);
    }
}
