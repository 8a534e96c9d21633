/*
 * Reads, filters, counts, changes and archives post items and their batches through the shared
 * database context, and moves or deletes their PDF files in S3 storage. Role checks come first:
 * system administrators see every row, administrators see their organisation, super users see
 * themselves and their assigned users, and other users see their own batches plus team boxes they
 * may view. Read methods mostly return deferred queries, so callers add filters, sorting and
 * paging before anything runs. Write methods decode base64 item ids, set statuses through the
 * status manager and then save. ArchivePostItems copies old batches and items into the archive
 * tables, repoints their child rows, deletes the originals and finally rebuilds indexes.
 */
#region

using System;
using System.Linq;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Entity;
using System.Linq.Expressions;
using Z.EntityFramework.Extensions;
using LinqKit;
using ElnoLix.BL.Extensions;
using ElnoLix.BL.Loggers;
using ElnoLix.BL.Managers.Contracts;
using ElnoLix.BL.Mapper;
using ElnoLix.BL.Model;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Enums;
using ElnoLix.Utilities.Helper;

#endregion

namespace ElnoLix.BL.Managers
{
    public partial class PostManager : BaseManager, IPostManager
    {
        /// <summary>
        /// Moves and deletes item PDFs between the buckets named by the configuration fields below.
        /// It is used by recall and reject.
        /// </summary>
        private S3StorageManager s3StorageManager;
        /// <summary>
        /// Writes under the "post-manager" name. It records recall, archive and team-box events,
        /// and the errors that the catch blocks swallow.
        /// </summary>
        private NLogLogger logger;
        /// <summary>
        /// Status changes in reject, approve, update and return go through this manager rather than
        /// being set directly. RecallItemsApi is the exception and assigns StatusId itself.
        /// </summary>
        private PostItemStatusManager postItemStatusManager;
        /// <summary>
        /// Builds the webhook requests that RecallItemsApi bulk-inserts once all selected items are
        /// processed.
        /// </summary>
        private WebhooksManager webhooksManager;

        /// <summary>
        /// Recalled PDFs move from this bucket to the error bucket on the next line, and
        /// RejectItems deletes from this one.
        /// </summary>
        private readonly string amazonBucketName = System.Configuration.ConfigurationManager.AppSettings["AmazonBucketName"];
        private readonly string amazonBucketNameError = System.Configuration.ConfigurationManager.AppSettings["AmazonBucketNameError"];
        /// <summary>
        /// Kept as text and parsed only in ArchivePostItems. A missing key gives null there and
        /// int.Parse throws before any batch is archived.
        /// </summary>
        private readonly string postItemsArchiveDays = System.Configuration.ConfigurationManager.AppSettings["PostItemsArchiveDays"];

        /// <summary>
        /// Each collaborator is created here rather than passed in, so every PostManager instance
        /// has its own storage client, logger and managers.
        /// </summary>
        public PostManager()
        {
            s3StorageManager = new S3StorageManager(null, null, null);
            logger = new NLogLogger("post-manager");
            postItemStatusManager = new PostItemStatusManager();
            webhooksManager = new WebhooksManager();
        }

        /// <summary>
        /// The result is a deferred query over live items only, so items that were moved to the
        /// archive tables no longer appear for that batch.
        /// </summary>
        public IQueryable<PostItem> GetPostItemsByBatchId(int batchId)
        {
            return DbContext.PostItems.Where(x => x.PostBatchId == batchId);
        }

        /// <summary>
        /// Gets post items by security
        /// If admin, get account's items
        /// If regular user get user's items
        /// </summary>
        /// <param name="user"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public IQueryable<PostItem> GetPostItemsByUserAndStatus(UserProfile user, PostStatusTypes status, bool getAll = false)
        {
            // A null user gets an empty in-memory queryable instead of an exception, so callers
            // can still chain and count.
            if (user == null)
            {
                return Enumerable.Empty<PostItem>().AsQueryable();
            }
            // AllItems returns the user's whole visible set with no status filter and, unlike the
            // branches below, no archive-window date cut.
            if (status == PostStatusTypes.AllItems)
            {
                return GetAllPostItemsByUser(user, getAll);
            }

            // The window comes from the organisation's package. With ArchiveLengthDays 30, only
            // items created after UTC now minus 30 days remain for non-admin roles.
            var archivePackageAllowedDays = user.Organization.Package.PackageSpec.ArchiveLengthDays;
            var archieveDate = DateTime.UtcNow.AddDays(-archivePackageAllowedDays);

            // Both kinds of system administrator skip the date window and see every item in the
            // status.
            if (user.AspRoleId == (int) UserRoles.SystemAdministrator || user.AspRoleId == (int) UserRoles.ReadOnlySystemAdmin)
            {
                return GetAllPostItemsByUser(user, getAll).WhereInStatus(status);
            }
            return GetAllPostItemsByUser(user, getAll).WhereInStatus(status).Where(pi => pi.CreatedDate > archieveDate);
        }

        /// <summary>
        /// Mirrors GetPostItemsByUserAndStatus over the archive table, using the same null,
        /// AllItems, role and date-window rules. UpdateUserPostItemCounters uses it to build
        /// counter rows.
        /// </summary>
        public IQueryable<ArchivedPostItem> GetArchivedPostItemsByUserAndStatus(UserProfile user, PostStatusTypes status, bool getAll = false)
        {
            if (user == null)
            {
                return Enumerable.Empty<ArchivedPostItem>().AsQueryable();
            }
            if (status == PostStatusTypes.AllItems)
            {
                return GetArchivedAllPostItemsByUser(user, getAll);
            }

            var archivePackageAllowedDays = user.Organization.Package.PackageSpec.ArchiveLengthDays;
            var archieveDate = DateTime.UtcNow.AddDays(-archivePackageAllowedDays);

            if (user.AspRoleId == (int)UserRoles.SystemAdministrator || user.AspRoleId == (int)UserRoles.ReadOnlySystemAdmin)
            {
                return GetArchivedAllPostItemsByUser(user, getAll).WhereInStatus(status);
            }
            return GetArchivedAllPostItemsByUser(user, getAll).WhereInStatus(status).Where(pi => pi.CreatedDate > archieveDate);
        }

        /// <summary>
        /// getAll or a system-admin role returns the whole table. Other roles are checked in the
        /// order Administrator, SuperUser, then any remaining role as a regular user.
        /// </summary>
        public IQueryable<PostItem> GetAllPostItemsByUser(UserProfile user, bool getAll = false)
        {
            if (getAll || user.AspRoleId == (int) UserRoles.SystemAdministrator || user.AspRoleId == (int) UserRoles.ReadOnlySystemAdmin)
            {
                return DbContext.PostItems;
            }
            if (user.AspRoleId == (int) UserRoles.Administrator)
            {
                return GetPostItemsForAdministrator(user.OrganizationId);
            }
            if (user.AspRoleId == (int) UserRoles.SuperUser)
            {
                return GetPostItemsForSuperUser(user.Id);
            }
            return GetPostItemsForRegularUser(user.Id);
        }

        /// <summary>
        /// Same role order as GetAllPostItemsByUser, applied to ArchivedPostItems. The per-role
        /// helpers follow the archived batch navigation instead of the live batch.
        /// </summary>
        public IQueryable<ArchivedPostItem> GetArchivedAllPostItemsByUser(UserProfile user, bool getAll = false)
        {
            if (getAll || user.AspRoleId == (int)UserRoles.SystemAdministrator || user.AspRoleId == (int)UserRoles.ReadOnlySystemAdmin)
            {
                return DbContext.ArchivedPostItems;
            }
            if (user.AspRoleId == (int)UserRoles.Administrator)
            {
                return GetArchivedPostItemsForAdministrator(user.OrganizationId);
            }
            if (user.AspRoleId == (int)UserRoles.SuperUser)
            {
                return GetArchivedPostItemsForSuperUser(user.Id);
            }
            return GetArchivedPostItemsForRegularUser(user.Id);
        }

        /// <summary>
        /// The shared set, described at GetSharedPostItems, is not limited by user. Only a specific
        /// status narrows it.
        /// </summary>
        public IQueryable<PostItem> GetSharedPostItemsByStatus(PostStatusTypes status)
        {
            if (status == PostStatusTypes.AllItems)
            {
                return GetSharedPostItems();
            }
            return GetSharedPostItems().WhereInStatus(status);
        }

        /// <summary>
        /// Reads a stored counter instead of counting archived rows. UpdateUserPostItemCounters in
        /// this class writes rows only for Processing and Error, and a missing row gives 0.
        /// </summary>
        public int GetArchivedItemsByUserAndStatusCount(UserProfile userProfile, PostStatusTypes status)
        {
            var counter = DbContext.ArchivedPostItemsCounters.FirstOrDefault(x => x.UserProfileId == userProfile.Id && x.StatusId == (int)status);

            return counter != null ? counter.ItemsCount : 0;
        }


        /// <summary>
        /// Loads unbilled items of the config's organisation into memory. They are those with no
        /// InvoiceRef that are Processing, returned, or in Error with the postage-repayment reason.
        /// Rule matching then runs in memory.
        /// </summary>
        public List<PostItem> GetPostItems(InvoiceConfiguration config)
        {
            var all = DbContext.PostItems.Where(p => string.IsNullOrEmpty(p.InvoiceRef) &&
                                                     p.PostBatch.UserProfile.OrganizationId == config.OrganizationId &&
                                                     (p.StatusId == (int) PostStatusTypes.Processing || 
                                                       p.StatusId == (int) PostStatusTypes.UndeliverableAsAddressed ||
                                                       (p.StatusId == (int)PostStatusTypes.Error && 
                                                       p.DocumentErrorTypeId == (int)ReasonTypes.PostageRepaymentRequired)))
                .ToList();

            var resultItems = new List<PostItem>();
            // Only this config's own rules pick items from the loaded list.
            resultItems = GetPostItemsForInvoiceConfig(config, all, resultItems);

            // An item matched by several rules is added several times, and Distinct leaves one
            // copy.
            return resultItems.Distinct().ToList();
        }

        /// <summary>
        /// The count comes from document submissions still in progress, not from post items, so it
        /// reflects items already processed inside unfinished submissions.
        /// </summary>
        public int GetProcessingPostItemsCount(UserProfile userProfile)
        {
            var submissions = GetProcessingDocumentSubmissions(userProfile);
            // Returns 0 early so Sum never runs over an empty set of submissions.
            if (!submissions.Any())
            {
                return 0;
            }
            return submissions.Sum(x => x.ProcessedItemsCount);
        }

        public IQueryable<DocumentSubmissionModel> GetProcessingDocumentSubmissions(UserProfile userProfile)
        {
            var allDocumentSubmissionsForUser = GetDocumentSubmissionsForUser(userProfile)
                .Where(x => x.StatusId == (int) DocumentSubmissionStatusTypes.Processing || x.StatusId == (int) DocumentSubmissionStatusTypes.Received ||
                x.StatusId == (int)DocumentSubmissionStatusTypes.Submitted);

            // A submission still waits while its processed plus errored items fall short of the
            // total. For example, total 10, processed 6 and errors 1 gives 7, so it stays listed,
            // while 9 processed and 1 error drops it.
            var processingDocumentSubmissionsWhichWaitsForItemsToFinishProcessing = allDocumentSubmissionsForUser.Where(x => x.TotalItemsCount != x.ProcessedItemsCount + x.ErrorsCount);

            var documentSubmissionModels = processingDocumentSubmissionsWhichWaitsForItemsToFinishProcessing.To<DocumentSubmissionModel>();

            return documentSubmissionModels;
        }

        /// <summary>
        /// Organisation and status filters come from config, but rules are collected from every
        /// entry in configs, so an item matching any of them is returned.
        /// </summary>
        public List<PostItem> GetPostItems(InvoiceConfiguration config, List<InvoiceConfiguration> configs)
        {
            var all = DbContext.PostItems.Where(p => string.IsNullOrEmpty(p.InvoiceRef) &&
                                                     p.PostBatch.UserProfile.OrganizationId == config.OrganizationId &&
                                                     (p.StatusId == (int)PostStatusTypes.Processing ||
                                                       p.StatusId == (int)PostStatusTypes.UndeliverableAsAddressed ||
                                                       (p.StatusId == (int)PostStatusTypes.Error &&
                                                       p.DocumentErrorTypeId == (int)ReasonTypes.PostageRepaymentRequired)))
                .ToList();

            var resultItems = new List<PostItem>();
            // resultItems is passed along, so each config adds to what earlier ones found.
            foreach (var conf in configs)
            {
                resultItems = GetPostItemsForInvoiceConfig(conf, all, resultItems);
            }

            var filteredItems = resultItems.Distinct().ToList();

            return filteredItems;
        }


        /// <summary>
        /// Rules are ORed: every comma-separated value of every rule appends its matches from
        /// allPostItems to resultItems. Values are trimmed, and only the Tag rule compares
        /// case-sensitively.
        /// </summary>
        private List<PostItem> GetPostItemsForInvoiceConfig(InvoiceConfiguration config,
            List<PostItem> allPostItems, List<PostItem> resultItems)
        {
            foreach (var rule in config.Rules)
            {
                switch (rule.RuleTypeId)
                {
                    // Reference hashes are matched as underscore-delimited tokens, so the value
                    // "ab12" looks for "_ab12_" inside the reference and "xab12" alone does not
                    // match.
                    case InvoiceRuleTypes.ReferenceHash:
                        foreach (var referenceHash in rule.Constraint.Split(','))
                        {
                            var reference = $"_{referenceHash.Trim()}_";
                            resultItems.AddRange(allPostItems.Where(p => p.Reference != null && p.Reference.Contains(reference)));
                        }
                        break;
                    // Case-insensitive substring match of the trimmed value anywhere in the
                    // reference.
                    case InvoiceRuleTypes.ReferenceValue:
                        foreach (var referenceVal in rule.Constraint.Split(','))
                        {
                            resultItems.AddRange(allPostItems.Where(p => p.Reference != null && p.Reference.ToLower().Contains(referenceVal.Trim().ToLower())));
                        }
                        break;
                    // Compares "first last" in lower case with the trimmed value, so "Ann Lee"
                    // matches a poster named Ann Lee, but "Lee" alone does not.
                    case InvoiceRuleTypes.User:
                        foreach (var user in rule.Constraint.Split(','))
                        {
                            resultItems.AddRange(allPostItems.Where(p => $"{p.PostBatch.UserProfile.FirstName.ToLower()} {p.PostBatch.UserProfile.LastName.ToLower()}" == user.Trim().ToLower()));
                        }
                        break;
                    // Case-insensitive substring match on the recipient text. Items with no
                    // recipient are skipped.
                    case InvoiceRuleTypes.Recipient:
                        foreach (var recipient in rule.Constraint.Split(','))
                        {
                            resultItems.AddRange(allPostItems.Where(p => p.Recipient != null && p.Recipient.ToLower().Contains(recipient.Trim().ToLower())));
                        }
                        break;
                    // Substring match on the tag that keeps case, so "Urgent" does not match a tag
                    // "urgent".
                    case InvoiceRuleTypes.Tag:
                        foreach (var tag in rule.Constraint.Split(','))
                        {
                            resultItems.AddRange(allPostItems.Where(p => p.Tag != null && p.Tag.Contains(tag.Trim())));
                        }
                        break;
                }
            }

            // A config with no rules selects every loaded item. The assignment replaces
            // resultItems, including anything earlier configs had added in the multi-config
            // overload.
            if (config.Rules.Count == 0)
            {
                resultItems = allPostItems;
            }

            // Removes repeats of an item added by more than one rule or value.
            return resultItems.Distinct().ToList();
        }

        /// <summary>
        /// Like GetPostItems, but also takes items in PostRoom, PostMan and PostVan status, and
        /// keeps only those created between fromDate and toDate with both ends inclusive.
        /// </summary>
        public List<PostItem> GetPostItemsForInvoice(InvoiceConfiguration config, DateTime fromDate, DateTime toDate)
        {
            var all = DbContext.PostItems.Where(p => string.IsNullOrEmpty(p.InvoiceRef) &&
                                                     p.PostBatch.UserProfile.OrganizationId == config.OrganizationId &&
                                                     (p.StatusId == (int)PostStatusTypes.Processing ||
                                                       p.StatusId == (int)PostStatusTypes.UndeliverableAsAddressed ||
                                                       p.StatusId == (int) PostStatusTypes.PostRoom ||
                                                       p.StatusId == (int) PostStatusTypes.PostMan ||
                                                       p.StatusId == (int) PostStatusTypes.PostVan ||
                                                       (p.StatusId == (int)PostStatusTypes.Error &&
                                                       p.DocumentErrorTypeId == (int)ReasonTypes.PostageRepaymentRequired)) &&
                                                     (p.CreatedDate >= fromDate && p.CreatedDate <= toDate))
                .ToList();

            var resultItems = new List<PostItem>();
            resultItems = GetPostItemsForInvoiceConfig(config, all, resultItems);

            return resultItems.Distinct().ToList();
        }

        /// <summary>
        /// Live items typed as the base class, so callers can treat them like archived ones.
        /// </summary>
        public IQueryable<PostItemBase> GetAllPostItems()
        {
            return DbContext.PostItems;
        }

        /// <summary>
        /// Archived counterpart of GetAllPostItems, with the same base type.
        /// </summary>
        public IQueryable<PostItemBase> GetAllArchivedPostItems()
        {
            return DbContext.ArchivedPostItems;
        }

        /// <summary>
        /// Only getAll or SystemAdministrator takes the system-admin path here. ReadOnlySystemAdmin
        /// is not listed, so unless it is Administrator or SuperUser it reaches the regular-user
        /// branch.
        /// </summary>
        public IList<PostItemGraphicsModel> GetAllPostItemsByUser(UserProfile user, DateTime startDate, DateTime endDate, PostStatusTypes status, bool getAll = false)
        {
            if (getAll || user.AspRoleId == (int)UserRoles.SystemAdministrator)
            {
                return GetPostItemsForSystemAdmin(startDate, endDate, status);
            }
            if (user.AspRoleId == (int)UserRoles.Administrator)
            {
                return GetPostItemsForAdministrator(user.OrganizationId, startDate, endDate, status);
            }
            if (user.AspRoleId == (int)UserRoles.SuperUser)
            {
                return GetPostItemsForSuperUser(user.Id, startDate, endDate, status);
            }
            return GetPostItemsForRegularUser(user.Id, startDate, endDate, status);
        }

        /// <summary>
        /// Both out values get the same number: the count after search filtering but before paging.
        /// </summary>
        public IList<PostItemBase> GetFilteredPostItemsForSystemAdmin(PostStatusSearchModel model, out int totalResultsCount, out int filteredResultsCount)
        {
            // An empty search gives a predicate that matches every row.
            var whereClause = BuildDynamicWhereClause(model.SearchBy);
            // Sort and search run before Skip and Take, so paging applies to the sorted, filtered
            // rows. start and length are the row offset and page size.
            var result = GetFilteredPostItemsForSystemAdmin(model.SelectedUserId, model.SelectedAccountId, model.StartDate, model.EndDate, model.Status, model.URN, model.PdfNotReplaced)
                .OrderBy(model.SortByFormatted, model.SortDir)
                .Where(whereClause)
                .Skip(model.start)
                .Take(model.length).ToList();
            // Builds and runs the base query a second time to count without paging.
            totalResultsCount = GetFilteredPostItemsForSystemAdmin(model.SelectedUserId, model.SelectedAccountId, model.StartDate, model.EndDate, model.Status, model.URN, model.PdfNotReplaced).Where(whereClause).Count();
            filteredResultsCount = totalResultsCount;
            return result;
        }

        /// <summary>
        /// Looks the envelope up by the name stored on the item. When none matches, null goes to
        /// the mapper.
        /// </summary>
        public EnvelopeModel GetEnvelope(PostItemBase item)
        {
            var entityEnvelope = DbContext.Envelopes.FirstOrDefault(e => e.Name == item.Envelope);
            return Mapper.GetMappedObject<Envelope, EnvelopeModel>(entityEnvelope);
        }

        /// <summary>
        /// Builds an OR of every field or label that matches the lower-cased search text. Text
        /// fields are searched for the term, while enum labels and fixed words are tested the other
        /// way, by whether the label contains the term.
        /// </summary>
        private Expression<Func<PostItemBase, bool>> BuildDynamicWhereClause(string searchValue)
        {
            // Started with true so that an empty search still matches everything. LinqKit replaces
            // this start value with the first Or.
            var predicate = PredicateBuilder.New<PostItemBase>(true);

            if (!string.IsNullOrWhiteSpace(searchValue))
            {
                searchValue = searchValue.ToLower();

                predicate = predicate.Or(i => i.UniqueNumberReference != null && i.UniqueNumberReference.ToLower().Contains(searchValue));
                // Destination codes are matched by their description text, so partial words select
                // the enum value whose description contains them.
                if (TypeHelper.ToDescription(DestinationCode.PostTray).ToLower().Contains(searchValue))
                {
                    predicate = predicate.Or(i => i.DestinationCode != null && i.DestinationCode == DestinationCode.PostTray);
                }

                if (TypeHelper.ToDescription(DestinationCode.Van).ToLower().Contains(searchValue))
                {
                    predicate = predicate.Or(i => i.DestinationCode != null && i.DestinationCode == DestinationCode.Van);
                }

                if (TypeHelper.ToDescription(DestinationCode.Room).ToLower().Contains(searchValue))
                {
                    predicate = predicate.Or(i => i.DestinationCode != null && i.DestinationCode == DestinationCode.Room);
                }

                if (TypeHelper.ToDescription(DestinationCode.Man).ToLower().Contains(searchValue))
                {
                    predicate = predicate.Or(i => i.DestinationCode != null && i.DestinationCode == DestinationCode.Man);
                }

                predicate = predicate.Or(i => i.PostCode != null && i.PostCode.ToLower().Contains(searchValue));

                // The fixed label must contain the term. "1" or "st" selects first class, "sided"
                // selects both simplex and duplex, and "1st class" selects neither.
                if ("1st".ToLower().Contains(searchValue))
                {
                    predicate = predicate.Or(i => i.PostItemPostBatch.IsFirstClass);
                }
                if ("2nd".ToLower().Contains(searchValue))
                {
                    predicate = predicate.Or(i => i.PostItemPostBatch.IsSecondClass);
                }
                if ("Black".ToLower().Contains(searchValue))
                {
                    predicate = predicate.Or(i => i.PostItemPostBatch.IsMono);
                }
                if ("Colour".ToLower().Contains(searchValue))
                {
                    predicate = predicate.Or(i => i.PostItemPostBatch.IsColour);
                }
                if ("Single-sided".ToLower().Contains(searchValue))
                {
                    predicate = predicate.Or(i => i.PostItemPostBatch.IsSimplex);
                }
                if ("Double-sided".ToLower().Contains(searchValue))
                {
                    predicate = predicate.Or(i => i.PostItemPostBatch.IsDuplex);
                }

                // Numbers are turned into text, so "3" matches page counts 3, 13 or 30 and any
                // weight or cost whose text contains it.
                predicate = predicate.Or(i => i.PageCount.ToString().ToLower().Contains(searchValue));
                predicate = predicate.Or(i => i.Weight.ToString().ToLower().Contains(searchValue));
                predicate = predicate.Or(i => i.Reference != null && i.Reference.ToLower().Contains(searchValue));
                predicate = predicate.Or(i => i.Cost.ToString().ToLower().Contains(searchValue));

                // Status labels work like destination codes. Each status whose description
                // contains the term is added as an exact StatusId match.
                if (TypeHelper.ToDescription(PostStatusTypes.Processing).ToLower().Contains(searchValue))
                {
                    predicate = predicate.Or(i => i.StatusId == (int)PostStatusTypes.Processing);
                }
                if (TypeHelper.ToDescription(PostStatusTypes.Error).ToLower().Contains(searchValue))
                {
                    predicate = predicate.Or(i => i.StatusId == (int)PostStatusTypes.Error);
                }
                if (TypeHelper.ToDescription(PostStatusTypes.PostTray).ToLower().Contains(searchValue))
                {
                    predicate = predicate.Or(i => i.StatusId == (int)PostStatusTypes.PostTray);
                }
                if (TypeHelper.ToDescription(PostStatusTypes.PostRoom).ToLower().Contains(searchValue))
                {
                    predicate = predicate.Or(i => i.StatusId == (int)PostStatusTypes.PostRoom);
                }
                if (TypeHelper.ToDescription(PostStatusTypes.PostVan).ToLower().Contains(searchValue))
                {
                    predicate = predicate.Or(i => i.StatusId == (int)PostStatusTypes.PostVan);
                }
                if (TypeHelper.ToDescription(PostStatusTypes.PostMan).ToLower().Contains(searchValue))
                {
                    predicate = predicate.Or(i => i.StatusId == (int)PostStatusTypes.PostMan);
                }
                if (TypeHelper.ToDescription(PostStatusTypes.UndeliverableAsAddressed).ToLower().Contains(searchValue))
                {
                    predicate = predicate.Or(i => i.StatusId == (int)PostStatusTypes.UndeliverableAsAddressed);
                }

                // The error text is searched as well, which covers recall and rejection reasons
                // stored in Error.
                predicate = predicate.Or(i => i.Error != null && i.Error.ToLower().Contains(searchValue));
            }

            return predicate;
        }

        /// <summary>
        /// Combines live and archived items that match the date range and optional account, user,
        /// status and URN. Null ids, AllItems and a blank URN each switch their filter off.
        /// </summary>
        public IQueryable<PostItemBase> GetFilteredPostItemsForSystemAdmin(Guid? userId, int? accountId, DateTime startDate, DateTime endDate, PostStatusTypes status, string urn, bool pdfNotReplaced = false)
        {
            // Both bounds become UTC before comparing with CreatedDate. A Local or Unspecified
            // value is shifted by the machine's offset.
            startDate = startDate.ToUniversalTime();
            endDate = endDate.ToUniversalTime();
            // Computed once outside the queries, so a blank URN is sent as a constant and not as a
            // string test inside the query.
            bool IsUrnNullOrWhiteSpace = string.IsNullOrWhiteSpace(urn);
            IEnumerable<PostItemBase> postItems = DbContext.PostItems.Where(post => post.CreatedDate >= startDate && post.CreatedDate <= endDate
                                            && (!accountId.HasValue || post.PostBatch.UserProfile.OrganizationId == accountId)
                                            && (post.StatusId == (int)status || status == PostStatusTypes.AllItems)
                                            && (!userId.HasValue || post.PostBatch.UserProfile.Id == userId)
                                            && (IsUrnNullOrWhiteSpace || post.UniqueNumberReference == urn));
            IEnumerable<PostItemBase> archivedPostItems = DbContext.ArchivedPostItems.Where(post => post.CreatedDate >= startDate && post.CreatedDate <= endDate
                                            && (!accountId.HasValue || post.ArchivedPostBatch.UserProfile.OrganizationId == accountId)
                                            && (post.StatusId == (int)status || status == PostStatusTypes.AllItems)
                                            && (!userId.HasValue || post.ArchivedPostBatch.UserProfile.Id == userId)
                                            && (IsUrnNullOrWhiteSpace || post.UniqueNumberReference == urn));

            // The two queries are typed IEnumerable, so Union runs in memory after both filtered
            // result sets are loaded. Later sorting, search and paging then run on those loaded
            // rows.
            var finalQueryResult = postItems.Union(archivedPostItems).AsEnumerable();

            // Keeps items whose PDF was never marked as updated: a null flag counts as not
            // replaced.
            if (pdfNotReplaced)
            {
                finalQueryResult = finalQueryResult.Where(itm => !itm.PdfUpdated.HasValue || !itm.PdfUpdated.Value);
            }

            return finalQueryResult.AsQueryable();
        }

        /// <summary>
        /// Picks the item set by role, then counts each delivery status. Sysadmins see all items,
        /// tempPermission users see the shared set, and everyone else sees their own set inside the
        /// archive window.
        /// </summary>
        public PostStatiticsModel GetPostViewmodel(UserProfile user, bool tempPermission)
        {
            var archivePackageAllowedDays = user.Organization.Package.PackageSpec.ArchiveLengthDays;
            var archieveDate = DateTime.UtcNow.AddDays(-archivePackageAllowedDays);

            IQueryable<PostItem> items;
            if (user.AspRoleId == (int) UserRoles.SystemAdministrator || user.AspRoleId == (int) UserRoles.ReadOnlySystemAdmin)
            {
                items = GetAllPostItemsByUser(user);
            }
            else if (tempPermission)
            {
                items = GetSharedPostItems();
            }
            else
            {
                // Items in these four delivery statuses are counted even when older than the
                // archive window. Other statuses must fall inside it.
                int[] alwaysShownStatus = {(int) PostStatusTypes.PostTray, (int) PostStatusTypes.PostRoom, (int) PostStatusTypes.PostVan, (int) PostStatusTypes.PostMan};
                items = GetAllPostItemsByUser(user).Where(x => x.CreatedDate > archieveDate || alwaysShownStatus.Contains(x.StatusId));
            }

            // Processing comes from unfinished document submissions, not from the items above, so
            // it does not depend on tempPermission or the archive window.
            var processingStatusCount = GetProcessingPostItemsCount(user);

            // Each status count is a separate database query. AsNoTracking avoids loading entities
            // into the change tracker.
            var trayStatusCount = items.AsNoTracking().Count(pi => pi.StatusId == (int) PostStatusTypes.PostTray);
            var roomStatusCount = items.AsNoTracking().Count(pi => pi.StatusId == (int) PostStatusTypes.PostRoom);
            var vanStatusCount = items.AsNoTracking().Count(pi => pi.StatusId == (int) PostStatusTypes.PostVan);
            var manStatusCount = items.AsNoTracking().Count(pi => pi.StatusId == (int) PostStatusTypes.PostMan);
            var returnedStatusCount = items.AsNoTracking().Count(pi => pi.StatusId == (int) PostStatusTypes.UndeliverableAsAddressed);

            // Error items are not part of the total. For example, processing 5, tray 2, room 1,
            // van 0, man 0 and returned 3 gives 11.
            return new PostStatiticsModel
            {
                AllItemsCount = processingStatusCount + trayStatusCount + roomStatusCount + vanStatusCount + manStatusCount + returnedStatusCount,
                ProcessingCount = processingStatusCount,
                PostTrayCount = trayStatusCount,
                PostRoomCount = roomStatusCount,
                PostVanCount = vanStatusCount,
                PostManCount = manStatusCount,
                ReturnedCount = returnedStatusCount,
            };
        }

        /// <summary>
        /// The batch navigation is loaded along with each item, and the id list becomes an IN
        /// filter.
        /// </summary>
        public IQueryable<PostItem> GetPostItemsByIds(IEnumerable<int> postItemIds)
        {
            return DbContext.PostItems.Include("PostBatch").Where(x => postItemIds.Contains(x.Id));
        }

        /// <summary>
        /// Returns null when no live item has the id. Archived items are not searched.
        /// </summary>
        public PostItem GetPostItemById(int postItemId)
        {
            return DbContext.PostItems.Include("PostBatch").FirstOrDefault(x => x.Id == postItemId);
        }

        /// <summary>
        /// Recalls post item
        /// </summary>
        /// <param name="selectedPostItems">The selected post items.</param>
        /// <param name="currentUser"></param>
        public void RecallItems(string[] selectedPostItems, UserProfile currentUser)
        {
            try
            {
                // Errors are logged with the decoded ids and then swallowed, so callers of this
                // wrapper never see a failure, and the per-item result is discarded.
                var result = RecallItemsApi(selectedPostItems, currentUser);
            }
            catch (Exception ex)
            {
                // The ids are decoded again only for the log text. If decoding itself fails here,
                // that exception does escape.
                logger.LogError("Error recalling post items. ItemIds: "+ string.Join(",", selectedPostItems.Select(x => StringHelper.Base64Decode(x))), ex);
            }
        }

        /// <summary>
        /// Recalls each item whose status allows it and whose user check passes, and reports each
        /// hash as recalled or failed. Changes, webhooks and file moves are applied per item, but
        /// database writes happen only in the bulk calls after the loop.
        /// </summary>
        public RecallItemsModel RecallItemsApi(string[] selectedPostItems, UserProfile currentUser)
        {
            try
            {
                var batchesToUpdate = new List<PostItemBase>();
                var webhooksToAdd = new List<WebhookPostItemRequest>();
                var model = new RecallItemsModel();
                foreach (var postItemHash in selectedPostItems)
                {
                    // Each hash must decode to an integer id. Anything else throws and ends the
                    // whole request through the catch below.
                    var postItemId = int.Parse(StringHelper.Base64Decode(postItemHash));

                    // A missing id makes Find return null, so the status check throws and the
                    // whole request fails.
                    var item = DbContext.PostItems.Find(postItemId);
                    // Only PostTray, Submitted and AwaitingPreviewApproval items can be recalled.
                    // Any other status is reported as failed without a user check.
                    if (item.StatusId != (int) PostStatusTypes.PostTray && item.StatusId != (int) PostStatusTypes.Submitted &&
                        item.StatusId != (int) PostStatusTypes.AwaitingPreviewApproval)
                    {
                        model.RecallFailedItems.Add(postItemHash);
                    }
                    else
                    {
                        // Recall turns the item into an Error with reason "Recall", zero cost and
                        // the recall time, so it is no longer charged.
                        if (item.CanBeRecalledByUser(currentUser))
                        {
                            item.RecalledByUserProfileId = currentUser.Id;
                            item.StatusId = (int) PostStatusTypes.Error;
                            item.Error = "Recall";
                            item.Cost = 0;
                            item.ReCallDate = DateTime.UtcNow;
                            item.UpdatedDate = DateTime.UtcNow;
                            batchesToUpdate.Add(item);

                            // The webhook is built for the Error status in the poster's
                            // organisation. A null request means nothing needs to be sent.
                            var webhookRequest = webhooksManager.CreateWebhookRequest(DbContext, item, PostStatusTypes.Error, item.PostItemPostBatch.UserProfile.OrganizationId);
                            if (webhookRequest != null)
                            {
                                webhooksToAdd.Add(webhookRequest);
                            }

                            // The PDF moves to the error bucket. A missing file is only logged,
                            // and the item still counts as recalled.
                            var success = s3StorageManager.MoveFile(item.PDFId, amazonBucketName, amazonBucketNameError);
                            if (!success)
                            {
                                logger.LogInfo($"Could not find {item.PDFId} in bucket {amazonBucketName}");
                            }

                            if (item.PostBatch.PostBox?.IsTeamBox == true)
                            {
                                logger.LogInfo($"Team item was recalled. Post item ID '{postItemId}' was recalled by user ID '{currentUser.Id}'");
                            }
                            model.SuccessfullyRecalledItems.Add(postItemHash);
                        }
                        else
                        {
                            model.RecallFailedItems.Add(postItemHash);
                        }
                    }
                }
                // Updates go out in one bulk call and webhook rows in another after all items are
                // processed. An exception earlier in the loop skips both, while file moves already
                // made stay.
                DbContext.BulkUpdate(batchesToUpdate);
                DbContext.BulkInsert(webhooksToAdd);
                return model;
            }
            catch (Exception ex)
            {
                logger.LogError("Erorr recalling items.", ex);
                // Only the message is kept in the new exception, and the original exception is
                // available only in the log.
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// Rejects post items
        /// </summary>
        /// <param name="selectedPostItem">The selected post item.</param>
        public string RejectItems(string selectedPostItem, Guid currentUserId, bool abandoned = false)
        {
            {
                // Returns the item's URN when it cannot be rejected and an empty string on
                // success, so callers tell the cases apart by emptiness.
                var postItemId = int.Parse(StringHelper.Base64Decode(selectedPostItem));
                var batch = DbContext.PostItems.Find(postItemId);
                if(batch.StatusId != (int)PostStatusTypes.PostTray && batch.StatusId != (int)PostStatusTypes.Submitted &&
                    batch.StatusId != (int)PostStatusTypes.AwaitingPreviewApproval)
                {
                    // The same three statuses as recall are accepted, and nothing is changed
                    // otherwise.
                    return batch.UniqueNumberReference;
                }

                batch.RecalledByUserProfileId = currentUserId;

                // The status manager sets Error, and the reason text that follows tells a user
                // rejection from an abandoned preview approval.
                batch = (PostItem)postItemStatusManager.SetPostItemStatus(batch, PostStatusTypes.Error, batch.PostBatch.UserProfile.OrganizationId);
                batch.Error = abandoned ? "Preview Approval Abandoned" : "Rejected by user";
                batch.Cost = 0;
                batch.ReCallDate = DateTime.UtcNow;
                batch.UpdatedDate = DateTime.UtcNow;

                // The PDF is deleted before the save, and PDFId is then replaced with "--", so
                // this item no longer points at a stored file.
                s3StorageManager.DeleteFile(batch.PDFId, amazonBucketName);

                batch.PDFId = "--";

                // History is written only after the item change is saved.
                DbContext.SaveChanges();
                AddPostHistory(batch.Id, PostStatusTypes.Error);
                return string.Empty;
            }
        }

        /// <summary>
        /// Every listed item moves to PostTray with no status check, and one SaveChanges writes
        /// them all. An unknown id makes Find return null, which throws before the save.
        /// </summary>
        public void ApproveItems(string[] selectedPostItems)
        {
            foreach (var postItemHash in selectedPostItems)
            {
                var postItemId = int.Parse(StringHelper.Base64Decode(postItemHash));
                var batch = DbContext.PostItems.Find(postItemId);
                batch = (PostItem)postItemStatusManager.SetPostItemStatus(batch, PostStatusTypes.PostTray, batch.PostBatch.UserProfile.OrganizationId);
                batch.UpdatedDate = DateTime.UtcNow;
            }
            DbContext.SaveChanges();
        }

        /// <summary>
        /// When address details are given they overwrite the item's address, recipient, post code
        /// parts and sort codes before it moves to PostTray. The PostCode object must be present
        /// then.
        /// </summary>
        public void ApproveItem(string id, PostItemAddressInfo addressInfo)
        {
            var postItemId = int.Parse(StringHelper.Base64Decode(id));
            var batch = DbContext.PostItems.Find(postItemId);

            if (addressInfo != null)
            {
                batch.Address = addressInfo.Address;
                batch.Recipient = addressInfo.Recipient;
                batch.PostCode = addressInfo.PostCode.Postcode;
                batch.InCode = addressInfo.PostCode.Incode;
                batch.OutCode = addressInfo.PostCode.Outcode;
                batch.SSCResidue = addressInfo.SSCResidue;
                batch.SSCDirect = addressInfo.SSCDirect;
                batch.DestinationCode = addressInfo.DestinationCode;
            }

            batch = (PostItem)postItemStatusManager.SetPostItemStatus(batch, PostStatusTypes.PostTray, batch.PostBatch.UserProfile.OrganizationId);
            batch.UpdatedDate = DateTime.UtcNow;
            DbContext.SaveChanges();
        }

        /// <summary>
        /// Sets any status on live or archived items and writes reason into Error, replacing
        /// earlier text with the empty default when no reason is given. All changes are saved in
        /// one call at the end.
        /// </summary>
        public void UpdateItemsStatus(string[] selectedPostItems, int status, Guid currentUserId, string reason = "")
        {
                foreach (var postItemHash in selectedPostItems)
                {
                    var postItemId = int.Parse(StringHelper.Base64Decode(postItemHash));
                    var batch = (PostItemBase) DbContext.PostItems.Find(postItemId);
                    // Ids not found among live items are looked up in the archive table. An id in
                    // neither table throws at the next step.
                    if (batch == null)
                    {
                        batch = DbContext.ArchivedPostItems.Find(postItemId);
                    }
                    batch = postItemStatusManager.SetPostItemStatus(batch, (PostStatusTypes)status, batch.PostItemPostBatch.UserProfile.OrganizationId);
                    // StatusId is assigned again after the status manager returns, so the
                    // requested value is what gets saved.
                    batch.StatusId = status;
                    batch.Error = reason;

                    // A return to sender also stamps ReturnDate in UTC.
                    if (status == (int)PostStatusTypes.UndeliverableAsAddressed)
                    {
                        batch.ReturnDate = DateTime.UtcNow;
                    }
                }
                DbContext.SaveChanges();
        }

        /// <summary>
        /// Marks items as returned by URN and collects the URNs whose lookup or status change
        /// threw. A URN with no live item is skipped silently and not reported.
        /// </summary>
        public List<string> ReturnItems(string[] urns, string reason)
        {
            var errors = new List<string>();
            foreach (var urn in urns)
            {
                try
                {
                    var postItem = DbContext.PostItems.FirstOrDefault(pi => pi.UniqueNumberReference == urn);
                    // The Id check skips items that have not been stored yet.
                    if (postItem != null && postItem.Id > 0)
                    {
                        postItem = (PostItem)postItemStatusManager.SetPostItemStatus(postItem, PostStatusTypes.UndeliverableAsAddressed, postItem.PostBatch.UserProfile.OrganizationId);
                        postItem.Error = reason;
                        postItem.ReturnDate = DateTime.UtcNow;
                    }
                }
                catch
                {
                    // The item stays untouched, and the loop continues with the next URN.
                    errors.Add(urn);
                }

                // Saves after every URN outside the try, so a failing save escapes the method and
                // stops the remaining URNs.
                DbContext.SaveChanges();
            }

            return errors;
        }

        /// <summary>
        /// Decides whether user may open the PDF with key pdfKey. When the final ownership check
        /// denies access, email receives the owner's address, and it stays empty otherwise.
        /// </summary>
        public bool CanViewPdf(UserProfile user, bool canViewSharedPDF, string pdfKey, out string email)
        {
            email = string.Empty;
            // Full system administrators pass before any lookup, even for keys that match nothing.
            if (user.AspRoleId == (int) UserRoles.SystemAdministrator)
            {
                return true;
            }
            // The key is searched in live items, then archived items, then data items, and a key
            // found in none returns false.
            PostItemBase itm = DbContext.PostItems.FirstOrDefault(i => i.PDFId == pdfKey);
            DataItem dataItem = null;
            if (itm == null)
            {
                itm = DbContext.ArchivedPostItems.FirstOrDefault(i => i.PDFId == pdfKey);
                if (itm == null)
                {
                    dataItem = DbContext.DataItems.FirstOrDefault(i => i.PDFId == pdfKey);
                    if (dataItem == null)  
                    {
                        return false;
                    }
                }
            }
            // Share details and batch come from whichever record was found, and itm is null when
            // only a data item matched.
            var shareDetails = itm != null? itm.ShateDetails : dataItem.ShateDetails;
            PostBatchBase batch = itm != null ? itm.PostItemPostBatch : dataItem.PostBatch;
            // A share that has not yet expired grants access only when the caller also allows
            // shared viewing.
            if (shareDetails != null && (shareDetails.EndDate > DateTime.UtcNow) && canViewSharedPDF)
            {
                return true;
            }
            // Checks run in order: poster, poster's super user, then an administrator of the
            // poster's organisation.
            if (user.Id == batch.PostedByUserProfileId)
            {
                return true;
            }
            if (user.AspRoleId == (int) UserRoles.SuperUser && batch.UserProfile.SuperUserId == user.Id)
            {
                return true;
            }
            if (user.AspRoleId == (int) UserRoles.Administrator &&
                batch.UserProfile.OrganizationId == user.OrganizationId)
            {
                return true;
            }
            // Read-only system admins may view only live or archived items in PostTray, Error or
            // AwaitingPreviewApproval, or data items still in match-and-merge processing.
            if (user.AspRoleId == (int)UserRoles.ReadOnlySystemAdmin && itm != null && (itm.StatusId == (int)PostStatusTypes.PostTray || itm.StatusId == (int)PostStatusTypes.Error || itm.StatusId == (int)PostStatusTypes.AwaitingPreviewApproval))
            {
                return true;
            }
            if (user.AspRoleId == (int)UserRoles.ReadOnlySystemAdmin && dataItem != null && dataItem.MatchAndMergeStatus == MatchAndMergeStatuses.InProcessing)
            {
                return true;
            }
            // The last check gets itm, which is null when the key matched only a data item.
            var youCanView = EntityExtensions.CanBeViewedByUser(itm, user);
            if (!youCanView)
            {
                // The owner's email is returned with the denial.
                email = batch.UserProfile.Email;
                return false;
            }

            // Successful views of team-box items are logged with the item id.
            if (batch.PostBox?.IsTeamBox == true)
            {
                logger.LogInfo($"Team item was viewed. Post Item ID '{itm.Id}' viewed by user ID '{user.Id}'");
            }
            return true;
        }

        /// <summary>
        /// Moves batches submitted before the cutoff, and without data items, into the archive
        /// tables in rounds of the oldest 10. It repoints child rows and deletes the originals,
        /// then rebuilds indexes.
        /// </summary>
        public void ArchivePostItems()
        {
            // With PostItemsArchiveDays set to 90, batches submitted more than 90 days before UTC
            // now qualify.
            var archiveDate = DateTime.UtcNow.AddDays(-int.Parse(postItemsArchiveDays));

            // Batches that still have data items are never archived.
            var postBatchesIds = DbContext.PostBatches.Where(x => x.SubmittedDate < archiveDate && !DbContext.DataItems.Any(d => d.PostBatchId == x.Id));

            var postBatches = postBatchesIds.OrderBy(x => x.SubmittedDate).Take(10);

            // postBatches is a query, so each Any and each use runs it again. Progress depends on
            // the batches being deleted at the end of a round. For example, 25 qualifying batches
            // give rounds of 10, 10 and 5.
            while (postBatches.Any())
            {
                try
                {
                    // Batches already present in the archive are skipped, so a round repeated
                    // after a partial failure does not insert them twice.
                    var archivedPostBatch = postBatches.Where(x => !DbContext.ArchivedPostBatches.Any(b => b.Id == x.Id)).ToList().Select(x => Mapper.GetMappedObject<PostBatch, ArchivedPostBatch>(x));
                    // KeepIdentity makes archived rows keep the original ids. The repointing below
                    // depends on this, since it copies PostItemId into ArchivedPostItemId.
                    DbContext.BulkInsert(archivedPostBatch, options => options.InsertKeepIdentity = true);
                }
                catch (Exception ex)
                {
                    logger.LogError("Error inserting to archived post batches", ex);
                }

                try
                {
                    // All live items of this round's batches. This join is re-run by every step
                    // that follows.
                    var postItemJoin = postBatches.Join(DbContext.PostItems, batch => batch.Id, pi => pi.PostBatchId,
                        (batch, pi) => pi);

                    try
                    {

                        // Items already archived are skipped. A failure here leaves the loop, so
                        // no child row is repointed and no original is deleted.
                        var archivedPostItem = postItemJoin.Where(x => !DbContext.ArchivedPostItems.Any(p => p.Id == x.Id)).ToList().Select(x => Mapper.GetMappedObject<PostItem, ArchivedPostItem>(x));
                        DbContext.BulkInsert(archivedPostItem, options => options.InsertKeepIdentity = true);
                    }
                    catch (Exception ex)
                    {
                        logger.LogError("Error inserting to archived post items", ex);
                        break;
                    }

                    try
                    {
                        // Each child table moves the same way: rows of the round's items get
                        // ArchivedPostItemId set to the old id and PostItemId cleared. A failing
                        // table is logged and the next one is still tried.
                        var postItemMailmarkDetails = postItemJoin.Join(DbContext.PostItemMailmarkDetails, postItem => postItem.Id,
                        dd => dd.PostItemId,
                        (postItem, dd) => dd).ToList();
                        foreach (var detail in postItemMailmarkDetails)
                        {
                            detail.ArchivedPostItemId = detail.PostItemId;
                            detail.PostItemId = null;
                        }
                        DbContext.BulkUpdate(postItemMailmarkDetails);
                    }
                    catch (Exception ex)
                    {
                        logger.LogError("Error updating BalanceHistories", ex);
                    }

                    try
                    {
                        var balanceHistories = postItemJoin.Join(DbContext.BalanceHistories, postItem => postItem.Id,
                        bh => bh.PostItemId,
                        (postItem, bh) => bh).ToList();
                        foreach (var balanceHistory in balanceHistories)
                        {
                            balanceHistory.ArchivedPostItemId = balanceHistory.PostItemId;
                            balanceHistory.PostItemId = null;
                        }
                        DbContext.BulkUpdate(balanceHistories);
                    }
                    catch (Exception ex)
                    {
                        logger.LogError("Error updating BalanceHistories", ex);
                    }

                    try
                    {
                        var postItemAttachments = postItemJoin.Join(DbContext.PostItemAttachments, postItem => postItem.Id,
                            att => att.PostItemId,
                            (postItem, att) => att).ToList();
                        foreach (var attachment in postItemAttachments)
                        {
                            attachment.ArchivedPostItemId = attachment.PostItemId;
                            attachment.PostItemId = null;
                        }
                        DbContext.BulkUpdate(postItemAttachments);
                    }
                    catch (Exception ex)
                    {
                        logger.LogError("Error updating PostItemAttachments", ex);
                    }

                    try
                    {
                        var postItemExtractedData = postItemJoin.Join(DbContext.PostItemExtractedData, postItem => postItem.Id,
                            data => data.PostItemId,
                            (postItem, data) => data).ToList();
                        foreach (var data in postItemExtractedData)
                        {
                            data.ArchivedPostItemId = data.PostItemId;
                            data.PostItemId = null;
                        }
                        DbContext.BulkUpdate(postItemExtractedData);
                    }
                    catch (Exception ex)
                    {
                        logger.LogError("Error updating PostItemExtractedData", ex);
                    }

                    try
                    {
                        var dbContextPostItemBatches = postItemJoin.Join(DbContext.PostItemBatches,
                            postItem => postItem.Id,
                            pib => pib.PostItemId,
                            (postItem, pib) => pib).ToList();
                        foreach (var pib in dbContextPostItemBatches)
                        {
                            pib.ArchivedPostItemId = pib.PostItemId;
                            pib.PostItemId = null;
                        }
                        DbContext.BulkUpdate(dbContextPostItemBatches);
                    }
                    catch (Exception ex)
                    {
                        logger.LogError("Error updating PostItemBatches", ex);
                    }

                    try
                    {
                        var postStatusHistories = postItemJoin.Join(DbContext.PostStatusHistory,
                            postItem => postItem.Id,
                            psh => psh.PostItemId,
                            (postItem, psh) => psh).ToList();
                        foreach (var psh in postStatusHistories)
                        {
                            psh.ArchivedPostItemId = psh.PostItemId;
                            psh.PostItemId = null;
                        }
                        DbContext.BulkUpdate(postStatusHistories);
                    }
                    catch (Exception ex)
                    {
                        logger.LogError("Error updating PostStatusHistories", ex);
                    }

                    try
                    {
                        // Items are handled in pages of 50 for raw SQL. For 120 items this gives
                        // 120 / 50 + 1 = 3 pages, starting at positions 0, 50 and 100.
                        var tempRecordSize = postItemJoin.Count() / 50 + 1;

                        for (var index = 0; index < tempRecordSize; index++)
                        {
                            // Ordering by Id keeps Skip stable between pages. Each page reads up
                            // to 51 rows from its start position.
                            var pageList = postItemJoin.OrderBy(x=> x.Id).Skip(index * 50).Take(50 + 1).ToList();

                            var ids = string.Join(", ", pageList.Select(x => x.Id));

                            // A page past the last item has no ids, for example the third page
                            // when there are exactly 100 items, and is skipped so no empty IN list
                            // is sent.
                            if (!string.IsNullOrWhiteSpace(ids))
                            {
                                DbContext.Database.ExecuteSqlCommand($@"
                                        UPDATE [dbo].[DocumentRulePostItems]
                                        SET ArchivedPostItem_Id = PostItem_Id, PostItem_Id = NULL
                                        WHERE PostItem_Id IN ({ids})");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.LogError("Error updating DocumentRulePostItems", ex);
                    }

                    try
                    {
                        var invoicePostItems = postItemJoin.Join(DbContext.InvoicePostItems,
                            postItem => postItem.Id,
                            inv => inv.PostItemId,
                            (postItem, inv) => inv).ToList();
                        foreach (var invoicePostItem in invoicePostItems)
                        {
                            invoicePostItem.ArchivedPostItemId = invoicePostItem.PostItemId;
                            invoicePostItem.PostItemId = null;
                        }
                        DbContext.BulkUpdate(invoicePostItems);
                    }
                    catch (Exception ex)
                    {
                        logger.LogError("Error updating InvoicePostItems", ex);
                    }

                    try
                    {
                        var inboundPostItems = postItemJoin.Join(DbContext.InboundPostItems,
                            postItem => postItem.Id,
                            inb => inb.PostItemId,
                            (postItem, inb) => inb).ToList();
                        foreach (var inboundPostItem in inboundPostItems)
                        {
                            inboundPostItem.ArchivedPostItemId = inboundPostItem.PostItemId;
                            inboundPostItem.PostItemId = null;
                        }
                        DbContext.BulkUpdate(inboundPostItems);
                    }
                    catch (Exception ex)
                    {
                        logger.LogError("Error updating InvoicePostItems", ex);
                    }

                    try
                    {
                        var postItemProductionStatusHistories = postItemJoin.Join(DbContext.PostItemProductionStatusHistories,
                            postItem => postItem.Id,
                            hh => hh.PostItemId,
                            (postItem, hh) => hh).ToList();
                        foreach (var postItemProductionStatusHistory in postItemProductionStatusHistories)
                        {
                            postItemProductionStatusHistory.ArchivedPostItemId = postItemProductionStatusHistory.PostItemId;
                            postItemProductionStatusHistory.PostItemId = null;
                        }
                        DbContext.BulkUpdate(postItemProductionStatusHistories);
                    }
                    catch (Exception ex)
                    {
                        logger.LogError("Error updating PostItemProductionStatusHistories", ex);
                    }

                    try
                    {
                        // Items are deleted before their batches. A failure here or on the batch
                        // delete leaves the loop so the same round is not retried.
                        DbContext.BulkDelete(postItemJoin);
                    }
                    catch (Exception ex)
                    {
                        logger.LogError("Error deleting PostItems", ex);
                        break;
                    }

                    try
                    {
                        DbContext.BulkDelete(postBatches);
                    }
                    catch (Exception ex)
                    {
                        logger.LogError("Error deleting PostBatches", ex);
                        break;
                    }
                }
                catch (Exception esx)
                {
                    logger.LogError("Error inserting to archived post items", esx);
                }
            }

            // The rebuilds run after the loop ends in any way, including after a break, and are
            // not guarded by try.
            logger.LogInfo("Rebuild PK_dbo.PostBatches");
            DbContext.Database.ExecuteSqlCommand("ALTER INDEX [PK_dbo.PostBatches] ON dbo.PostBatches REBUILD");

            logger.LogInfo("Rebuild IX_PostBatchId PostItems");
            DbContext.Database.ExecuteSqlCommand("ALTER INDEX IX_PostBatchId ON dbo.PostItems REBUILD");

            logger.LogInfo("Rebuild IX_PostBatchId ArchivedPostItems");
            DbContext.Database.ExecuteSqlCommand("ALTER INDEX IX_PostBatchId ON dbo.ArchivedPostItems REBUILD");

            logger.LogInfo("Rebuild IX_PostBatchId IX_PostItems_StatusId_CreatedDate, PostBatchId");
            DbContext.Database.ExecuteSqlCommand("ALTER INDEX [IX_PostItems_StatusId_CreatedDate, PostBatchId] ON dbo.PostItems REBUILD");

            logger.LogInfo("Rebuild IX_PostBatchId IX_ArchivedPostItemId PostStatusHistories");
            DbContext.Database.ExecuteSqlCommand("ALTER INDEX [IX_ArchivedPostItemId] ON dbo.PostStatusHistories REBUILD");

            logger.LogInfo("Rebuild IX_PostBatchId IX_PostItemId PostStatusHistories");
            DbContext.Database.ExecuteSqlCommand("ALTER INDEX [IX_PostItemId] ON dbo.PostStatusHistories REBUILD");

            logger.LogInfo("Rebuild IX_PostItems_StatusId PostItems");
            DbContext.Database.ExecuteSqlCommand("ALTER INDEX [IX_PostItems_StatusId] ON dbo.PostItems REBUILD");

            logger.LogInfo("Rebuild IX_StatusId ArchivedPostItems");
            DbContext.Database.ExecuteSqlCommand("ALTER INDEX [IX_StatusId] ON dbo.ArchivedPostItems REBUILD");

            logger.LogInfo("Rebuild IX_StatusId DocumentSubmissions");
            DbContext.Database.ExecuteSqlCommand("ALTER INDEX [IX_StatusId] ON dbo.DocumentSubmissions REBUILD");

            logger.LogInfo("Rebuild PK_dbo.DocumentSubmissions");
            DbContext.Database.ExecuteSqlCommand("ALTER INDEX [PK_dbo.DocumentSubmissions] ON dbo.DocumentSubmissions REBUILD");
        }

        /// <summary>
        /// Recounts this user's archived items in Processing and in Error, each through the user's
        /// visibility and archive-window rules. It then creates or updates the matching counter row
        /// and saves after each status.
        /// </summary>
        private void UpdateUserPostItemCounters(UserProfile user)
        {
            var result = GetArchivedPostItemsByUserAndStatus(user, PostStatusTypes.Processing).Count();
            var counter = DbContext.ArchivedPostItemsCounters.FirstOrDefault(x => x.UserProfileId == user.Id && x.StatusId == (int)PostStatusTypes.Processing);
            if (counter == null)
            {
                counter = new ArchivedPostItemsCounter() { UserProfileId = user.Id, StatusId = (int)PostStatusTypes.Processing, CreatedDate = DateTime.UtcNow, ItemsCount = result};
                DbContext.ArchivedPostItemsCounters.Add(counter);
            }
            else
            {
                counter.ItemsCount = result;
                DbContext.Entry(counter).State = EntityState.Modified;
            }
            DbContext.SaveChanges();
            var result1 = GetArchivedPostItemsByUserAndStatus(user, PostStatusTypes.Error).Count();
            var counter1 = DbContext.ArchivedPostItemsCounters.FirstOrDefault(x => x.UserProfileId == user.Id && x.StatusId == (int)PostStatusTypes.Error);
            if (counter1 == null)
            {
                counter1 = new ArchivedPostItemsCounter() { UserProfileId = user.Id, StatusId = (int)PostStatusTypes.Error, CreatedDate = DateTime.UtcNow, ItemsCount = result1 };
                DbContext.ArchivedPostItemsCounters.Add(counter1);
            }
            else
            {
                counter1.ItemsCount = result1;
                DbContext.Entry(counter1).State = EntityState.Modified;
            }
            DbContext.SaveChanges();
        }

        /// <summary>
        /// Items from batches the user posted, plus items in team boxes where the user is a member
        /// whose permission allows viewing items. Union removes items found both ways.
        /// </summary>
        private IQueryable<PostItem> GetPostItemsForRegularUser(Guid userId)
        {
            var deliveryDataItems = (from pi in DbContext.PostItems
                          join batch in DbContext.PostBatches on pi.PostBatchId equals batch.Id
                          where batch.PostedByUserProfileId == userId
                          select pi);

            var teamDataItems = (from pi in DbContext.PostItems
                                 join batch in DbContext.PostBatches on pi.PostBatchId equals batch.Id
                                 where batch.PostBox.IsTeamBox && batch.PostBox.Teams.Any(
                                     t => t.Team.TeamMembers.Any(
                                         m => m.UserProfileId == userId && m.Permission.ViewItems))
                                 select pi);

            var result = deliveryDataItems.Union(teamDataItems);
            return result;
        }

        /// <summary>
        /// Archived counterpart of GetPostItemsForRegularUser, going through the archived batch
        /// navigation.
        /// </summary>
        private IQueryable<ArchivedPostItem> GetArchivedPostItemsForRegularUser(Guid userId)
        {
            var deliveryDocumentDataItems = DbContext.ArchivedPostItems.Where(pi => pi.ArchivedPostBatch.PostedByUserProfileId == userId);
            var teamDocumentDataItems = DbContext.ArchivedPostItems.Where(pi => pi.ArchivedPostBatch.PostBox.IsTeamBox && pi.ArchivedPostBatch.PostBox.Teams.Any(
                t => t.Team.TeamMembers.Any(
                m => m.UserProfileId == userId && m.Permission.ViewItems)));
            var result = deliveryDocumentDataItems.Union(teamDocumentDataItems);
            return result;
        }

        /// <summary>
        /// Items with a share that has not expired, plus every Error item whatever its sharing.
        /// </summary>
        private IQueryable<PostItem> GetSharedPostItems()
        {
            var result = DbContext.PostItems.Where(p => (p.ShateDetails != null && p.ShateDetails.EndDate > DateTime.UtcNow) || p.StatusId == (int)PostStatusTypes.Error);
            return result;
        }

        /// <summary>
        /// Refreshes archived counters for every active user, one user at a time, with two saves
        /// per user.
        /// </summary>
        private void UpdateUsersPostItemCounters()
        {
            var users = DbContext.UserProfiles.Where(x => x.UserStatusId == (int)UserStatusTypes.Active).ToList();
            foreach (var user in users)
            {
                UpdateUserPostItemCounters(user);
            }
        }

        /// <summary>
        /// Adds VAT to the cost, using ConfigurationSetting.VAT as a percentage.
        /// </summary>
        private decimal CalculateTotalAmountWithVAT(decimal cost)
        {
            var vatAmount = cost * (ConfigurationSetting.VAT / 100);
            var total = cost + vatAmount;
            return total;
        }

        /// <summary>
        /// Gets document submissions, from item level, for user
        /// If admin, get account's submissions
        /// If regular user get user's submissions
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        private IQueryable<DocumentSubmission> GetDocumentSubmissionsForUser(UserProfile user)
        {
            // Role dispatch matches GetAllPostItemsByUser, except that a null user here gives an
            // empty result.
            if (user == null)
            {
                return Enumerable.Empty<DocumentSubmission>().AsQueryable();
            }
            else if (user.AspRoleId == (int) UserRoles.SystemAdministrator || user.AspRoleId == (int)UserRoles.ReadOnlySystemAdmin)
            {
                return DbContext.DocumentSubmissions;
            }
            if (user.AspRoleId == (int) UserRoles.Administrator)
            {
                return GetDocumentSubmissionsForAdministrator(user.OrganizationId);
            }
            if (user.AspRoleId == (int) UserRoles.SuperUser)
            {
                return GetDocumentSubmissionsForSuperUser(user.Id);
            }
            return GetDocumentSubmissionsForRegularUser(user.Id);
        }

        /// <summary>
        /// Narrows the user's visible submissions to one post type.
        /// </summary>
        private IQueryable<DocumentSubmission> GetDocumentSubmissionsForUserByType(UserProfile user, PostTypes type)
        {
            var result = GetDocumentSubmissionsForUser(user).Where(x => x.TypeId == (int)type);
            return result;
        }

        /// <summary>
        /// Submissions posted by any user of the organisation, matched through the poster's
        /// profile.
        /// </summary>
        private IQueryable<DocumentSubmission> GetDocumentSubmissionsForAdministrator(int? organisationId)
        {
            var documentSubmissions = (from submission in DbContext.DocumentSubmissions
                join user in DbContext.UserProfiles on submission.PostedByUserProfileId equals user.Id
                where user.OrganizationId == organisationId
                select submission);
            return documentSubmissions;
        }

        /// <summary>
        /// Gets PostItem documents for super-user only
        /// All super-user and his assigned users documents
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        private IQueryable<DocumentSubmission> GetDocumentSubmissionsForSuperUser(Guid userId)
        {
            // Submissions posted by the super user or by users whose SuperUserId points at them.
            var usersWherePostedByIsCurrentUserOrSuperUserId = (from ds in DbContext.DocumentSubmissions
                                               join user in DbContext.UserProfiles
                                               on ds.PostedByUserProfileId equals user.Id
                                               where (user.Id == userId || user.SuperUserId == userId)
                                               select ds);

            // Adds submissions that have a batch in a team box where the super user may view
            // items.
            var teamPostBatch = (from ds in DbContext.DocumentSubmissions
                                join pb in DbContext.PostBatches on (int?)ds.Id equals pb.DocumentSubmissionId
                                where pb.PostBox.IsTeamBox && pb.PostBox.Teams.Any(
                                     t => t.Team.TeamMembers.Any(
                                     m => m.UserProfileId == userId && m.Permission.ViewItems))
                                 select ds);

            // Union removes submissions found by both routes.
            var result = usersWherePostedByIsCurrentUserOrSuperUserId.Union(teamPostBatch);
            return result;
        }

        private IQueryable<DocumentSubmission> GetDocumentSubmissionsForRegularUser(Guid userId)
        {
            var deliveryDocumentSubmissions = DbContext.DocumentSubmissions.Where(ds => ds.PostedByUserProfileId == userId);
            // A submission counts as team-visible when any of its batches sits in a team box that
            // lets this user view items.
            var teamDocumentSubmissions = DbContext.DocumentSubmissions.Where(ds => DbContext.PostBatches.Any(pb => pb.DocumentSubmissionId == ds.Id && pb.PostBox.IsTeamBox && pb.PostBox.Teams.Any(
                                     t => t.Team.TeamMembers.Any(
                                     m => m.UserProfileId == userId && m.Permission.ViewItems))));

            var result = deliveryDocumentSubmissions.Union(teamDocumentSubmissions);
            return result;
        }

        /// <summary>
        /// The URN is looked up only among items this user may see, so an item outside that scope
        /// returns null as if it did not exist.
        /// </summary>
        public PostItem GetPostItemByURN(string urn, UserProfile userProfile)
        {
            var items = GetAllPostItemsByUser(userProfile);
            return items.FirstOrDefault(x => x.UniqueNumberReference == urn);
        }

        /// <summary>
        /// Stores the reason type and its description as the error text. SetError loads the same
        /// row through the same context and saves, and the SaveChanges after it then writes
        /// whatever is still pending.
        /// </summary>
        public void SetErrorType(int postItemId, ReasonTypes reasonType)
        {
            var batch = DbContext.PostItems.FirstOrDefault(x => x.Id == postItemId);
            if (batch != null)
            {
                batch.DocumentErrorTypeId = (int)reasonType;
                SetError(batch.Id, reasonType.GetDescription());
                DbContext.SaveChanges();
            }
        }

        /// <summary>
        /// A missing id is ignored. Otherwise the error text is replaced and saved at once.
        /// </summary>
        public void SetError(int postItemId, string errorMessage)
        {
            var batch = DbContext.PostItems.FirstOrDefault(x => x.Id == postItemId);
            if (batch != null)
            {
                batch.Error = errorMessage;
                DbContext.SaveChanges();
            }
        }
    }
}
