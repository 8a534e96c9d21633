/*
 * Builds the per-role queries behind submission lists and item charts. Administrators filter by
 * the batch owner's organisation. Super users take the batches they posted or whose owner names
 * them as super user, unioned with the regular user's set. The chart helpers pass each role's item
 * query through ToGraphics. The submission list is composed as an IQueryable and handed to
 * Paginator with the page, order and filters, so it does not run against the database in this
 * method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElnoLix.BL.Model;
using ElnoLix.CommonModels.Models;
using ElnoLix.DL;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Enums;

namespace ElnoLix.BL.Managers
{
    /// <summary>
    /// The items and submissions each role sees: an administrator sees the organisation's, a
    /// super user his own, his users' and his teams', the others theirs and their teams'.
    /// </summary>
    public partial class PostManager
    {
        /// <summary>
        /// A submission with several batches yields one row for each, and the left join keeps
        /// submissions that have no batch.
        /// </summary>
        public Paginator<DocumentSubmissionDetails> GetDocumentSubmissionsForUser(UserProfile user, int page, int numberOfItems, string orderBy, bool isAcsending, Dictionary<string, object> filters = null)
        {
            // Left joins and aggregates only: the SQLite provider has no APPLY joins.
            var query = from ds in GetDocumentSubmissionsForUser(user)
                        join pb in DbContext.PostBatches on (int?)ds.Id equals pb.DocumentSubmissionId into batches
                        from pb in batches.DefaultIfEmpty()
                        let items = DbContext.PostItems.Where(pi => pi.PostBatchId == pb.Id)
                        select new DocumentSubmissionDetails
                        {
                            // RecipientName and Reference take the greatest value over the batch's
                            // items, so a batch with many recipients shows only one of them. Cost
                            // sums over decimal? and falls back to 0, so a batch without items
                            // shows 0 rather than null.
                            Id = ds.Id,
                            CreatedDate = ds.CreatedDate,
                            TypeId = ds.TypeId,
                            StatusId = ds.StatusId,
                            RecipientsCount = ds.TotalItemsCount,
                            ProcessedItemsCount = ds.ProcessedItemsCount,
                            RecipientName = items.Max(pi => pi.Recipient),
                            FileName = ds.DocumentName,
                            Reference = items.Max(pi => pi.Reference),
                            IsColor = pb.IsColour,
                            IsFirstClass = pb.IsFirstClass,
                            ErrorsCount = ds.ErrorsCount,
                            AverageItemProcessingTime = ds.SingleItemTimeInMilliseconds,
                            Cost = items.Sum(pi => (decimal?)pi.Cost) ?? 0,
                            SideType = pb.IsSimplex ? SideTypes.SingleSided : SideTypes.DoubleSided,
                            IsSimplex = pb.IsSimplex,
                            AttachmentsCount = ds.DocumentSubmissionAttachments.Count()
                        };

            // The sort direction is mapped from isAcsending; the query is passed on unexecuted.
            return new Paginator<DocumentSubmissionDetails>(DbContext, page, numberOfItems, orderBy,
                isAcsending ? OrderDirection.Ascending : OrderDirection.Descending, filters, null, query);
        }

        private IQueryable<PostItem> GetPostItemsForAdministrator(int? organisationId)
        {
            return DbContext.PostItems.Where(pi => pi.PostBatch.UserProfile.OrganizationId == organisationId);
        }

        private IQueryable<PostItem> GetPostItemsForSuperUser(Guid userId)
        {
            // A super user's own batches plus those of users who name him as their super user.
            var usersItems = DbContext.PostItems.Where(pi => pi.PostBatch.PostedByUserProfileId == userId || pi.PostBatch.UserProfile.SuperUserId == userId);
            // Union drops items found by both queries, so an item he posted to a team postbox
            // appears once.
            return usersItems.Union(GetPostItemsForRegularUser(userId));
        }

        private IQueryable<ArchivedPostItem> GetArchivedPostItemsForAdministrator(int? organisationId)
        {
            return DbContext.ArchivedPostItems.Where(pi => pi.ArchivedPostBatch.UserProfile.OrganizationId == organisationId);
        }

        private IQueryable<ArchivedPostItem> GetArchivedPostItemsForSuperUser(Guid userId)
        {
            // Same rule as for live items, applied to archived batches.
            var usersItems = DbContext.ArchivedPostItems.Where(pi => pi.ArchivedPostBatch.PostedByUserProfileId == userId || pi.ArchivedPostBatch.UserProfile.SuperUserId == userId);
            return usersItems.Union(GetArchivedPostItemsForRegularUser(userId));
        }

        private IList<PostItemGraphicsModel> GetPostItemsForSystemAdmin(DateTime startDate, DateTime endDate, PostStatusTypes status)
        {
            // A system administrator's chart takes every item, with no role filter.
            return ToGraphics(DbContext.PostItems, startDate, endDate, status);
        }

        private IList<PostItemGraphicsModel> GetPostItemsForAdministrator(int? organisationId, DateTime startDate, DateTime endDate, PostStatusTypes status)
        {
            return ToGraphics(GetPostItemsForAdministrator(organisationId), startDate, endDate, status);
        }

        private IList<PostItemGraphicsModel> GetPostItemsForSuperUser(Guid userId, DateTime startDate, DateTime endDate, PostStatusTypes status)
        {
            return ToGraphics(GetPostItemsForSuperUser(userId), startDate, endDate, status);
        }

        private IList<PostItemGraphicsModel> GetPostItemsForRegularUser(Guid userId, DateTime startDate, DateTime endDate, PostStatusTypes status)
        {
            return ToGraphics(GetPostItemsForRegularUser(userId), startDate, endDate, status);
        }

        /// <summary>
        /// The items created in [startDate, endDate) in the status (every status for All), as chart points.
        /// </summary>
        private static IList<PostItemGraphicsModel> ToGraphics(IQueryable<PostItem> items, DateTime startDate, DateTime endDate, PostStatusTypes status)
        {
            // The range is half-open, so an item stamped exactly at endDate belongs to the next
            // range, and ranges sharing a boundary count it once. AllItems skips the status
            // filter. ToList runs the query here, reading IsFirstClass through the item's batch.
            return items.Where(pi => pi.CreatedDate >= startDate && pi.CreatedDate < endDate
                                     && (status == PostStatusTypes.AllItems || pi.StatusId == (int)status))
                .Select(pi => new PostItemGraphicsModel { CreatedDate = pi.CreatedDate, IsFirstClass = pi.PostBatch.IsFirstClass, Cost = pi.Cost })
                .ToList();
        }
    }
}
