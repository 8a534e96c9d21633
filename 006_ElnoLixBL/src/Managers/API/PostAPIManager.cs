/*
 * Stores post batches and post items through the DbContext inherited from BaseManager, and works
 * out their references, weights, prices, delivery point suffixes and fast-track charges. A batch
 * is saved first, and its Id is then used when items are saved. Each saved item gets a generated
 * unique document reference and a history entry. Prices combine a weight (sheet count times a
 * configured sheet weight, plus envelope and insert weights) with rates from the package of the
 * posting user's organisation. Delivery point suffixes come from a configured query template that
 * is filled in and run against an Elasticsearch index through a low-level client created on first
 * use. Fast-track approval prices the chosen items, tries an auto top-up, checks the organisation
 * balance, moves validated items to drop-off and saves all changes together.
 */
using Newtonsoft.Json;
using Nest;
using Nest.JsonNetSerializer;
using ElnoLix.BL.Loggers;
using ElnoLix.BL.Managers.Contracts;
using ElnoLix.BL.Model;
using ElnoLix.BL.Workflows.Domain;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities;
using ElnoLix.Utilities.Enums;
using ElnoLix.Utilities.Helper;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Entity;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using Elasticsearch.Net;

namespace ElnoLix.BL.Managers.API
{
    public class PostAPIManager : BaseManager, IPostAPIManager
    {
        /// <summary>
        /// These tokens are searched for in the query template read from
        /// InternalConfiguration.PAFQuery. GetDeliveryPointSuffix replaces each one with text taken
        /// from the item's address, post code or recipient.
        /// </summary>
        private const string FullAddressPlaceholder = "{FULL_ADDRESS}";
        private const string AddressBuildingNumberPlaceholder = "{BUILDING_NUMBER}";
        private const string FirstHalfAddressPlaceholder = "{FIRST_HALF_ADDRESS}";
        private const string PostCodePlaceholder = "{POST_CODE}";
        private const string RecipientPlaceholder = "{RECIPIENT}";
        /// <summary>
        /// Read once for each instance. int.Parse throws if the NotificationDays setting is missing
        /// or is not an integer, so construction fails. The value is the lifetime in days of the
        /// insufficient-funds notification.
        /// </summary>
        private readonly int NotificationDays = int.Parse(System.Configuration.ConfigurationManager.AppSettings["NotificationDays"]);
        /// <summary>
        /// Connection values for the search client. They are only used when InitializeElasticClient
        /// first runs.
        /// </summary>
        private readonly string ElasticSearchUrl = System.Configuration.ConfigurationManager.AppSettings["ElasticSearchUrl"];
        private readonly string ElasticIndexName = System.Configuration.ConfigurationManager.AppSettings["ElasticIndexName"];
        private readonly string ElasticUsername = System.Configuration.ConfigurationManager.AppSettings["ElasticUsername"];
        private readonly string ElasticPassword = System.Configuration.ConfigurationManager.AppSettings["ElasticPassword"];
        /// <summary>
        /// The suffix lookup stays off unless the environment variable is set. A non-blank value
        /// other than true or false (in any case) makes bool.Parse throw while the manager is being
        /// constructed.
        /// </summary>
        private readonly bool IsDeliveryPointSuffixEnabled = !string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable("IS_DELIVERY_POINT_SUFFIX_ENABLED")) ? bool.Parse(Environment.GetEnvironmentVariable("IS_DELIVERY_POINT_SUFFIX_ENABLED")) : false;
        private UserProfileManager userProfileAPIManager;
        private NLogLogger logger;
        private NotificationManager notificationManager;
        private StatusManager statusManager;
        private PaymentManager paymentManager;
        private PostItemStatusManager postItemStatusManager;
        /// <summary>
        /// Created by InitializeElasticClient on the first suffix lookup and reused for the rest of
        /// this manager's life. The flag below records whether that has happened yet.
        /// </summary>
        private ElasticLowLevelClient elasticLowLevelClient;
        private bool isElasticClientInitialized = false;
        private BalanceManager balanceManager;
        private DataItemManager dataItemManager;

        /// <summary>
        /// Each instance creates its own collaborating managers, plus a logger bound to the
        /// upload_log name.
        /// </summary>
        public PostAPIManager()
        {
            logger = new NLogLogger("upload_log");
            userProfileAPIManager = new UserProfileManager();
            notificationManager = new NotificationManager();
            statusManager = new StatusManager();
            paymentManager = new PaymentManager();
            postItemStatusManager = new PostItemStatusManager();
            balanceManager = new BalanceManager();
            dataItemManager = new DataItemManager();
        }

        /// <summary>
        /// The batch is saved at once so that the returned entity carries its generated Id. Callers
        /// then pass that Id as PostBatchId when they save items.
        /// </summary>
        public PostBatch SavePreferences(PostBatchModel model)
        {
            PostBatch batch = Mapper.GetMappedObject<PostBatchModel, PostBatch>(model);

            batch = DbContext.PostBatches.Add(batch);
            DbContext.SaveChanges();

            return batch;
        }


        /// <summary>
        /// Returns a deferred query. Nothing runs against the database until the caller enumerates
        /// it.
        /// </summary>
        public IQueryable<PostBatch> GetPostBatchesByDocumentSubmissionId(int documentSubmissionId)
        {
            return DbContext.PostBatches.Where(x => x.DocumentSubmissionId == documentSubmissionId);
        }


        /// <summary>
        /// A string that is not a valid GUID returns null instead of throwing. That is the same
        /// result as a valid GUID that matches no batch.
        /// </summary>
        public PostBatch GetPostBatchId(string batchIdFromclient)
        {
            if (Guid.TryParse(batchIdFromclient, out Guid batchId))
            {
                return DbContext.PostBatches.FirstOrDefault(x => x.BatchIdFromClient == batchId);
            }
            else
            {
                return null;
            }
        }


        /// <summary>
        /// Returns null when no batch has this client GUID; otherwise it returns just the batch Id.
        /// </summary>
        public int? GetPostBatchId(Guid batchIdFromclient)
        {
            return DbContext.PostBatches.FirstOrDefault(x => x.BatchIdFromClient == batchIdFromclient)?.Id;
        }

        /// <summary>
        /// Steps run in this order: map the model, attach rules, set the statuses, build the
        /// reference, insert the item, then add history and the organisation's last-sent date. The
        /// item is committed before the second try block runs. A failure there is logged and
        /// rethrown, and the item row stays saved.
        /// </summary>
        public int SavePostItem(PostItemModel model)
        {
            PostItem post = Mapper.GetMappedObject<PostItemModel, PostItem>(model);
            List<DocumentRule> rules = new List<DocumentRule>();
            foreach (int ruleId in (model.RuleIDs).ToList())
            {
                // First throws if any rule id does not exist, which stops the save before anything
                // is written. Each rule id costs one query.
                rules.Add(DbContext.DocumentRules.First(d => d.Id == ruleId));
            }
            
            post.DocumentRules = rules.ToList();

            post.ProductionStatusId = (int)ProductionStatusTypes.NotStarted;
            post.BatchStatusId = (int)PostItemBatchStatusTypes.NotStarted;
            // The reference is built before the insert. It uses the model's batch id, the item's
            // page count (null counts as 0), its VAT-inclusive amount and its
            // UniqueNumberReference.
            post.UniqueDocumentReference = MakeUniqueDocumentReference(model.PostBatchId, post.PageCount.GetValueOrDefault(), post.AmountWithVAT, post.UniqueNumberReference);

            try
            {
                DbContext.PostItems.Add(post);
                DbContext.SaveChanges();
            }
            catch (Exception Ex)
            {
                logger.LogError("Error on saving new item.", Ex);
                throw;
            }

            try
            {
                AddPostHistory(post.Id, PostStatusTypes.Validating);
                // Loads the batch owner's organisation and runs a second SaveChanges to stamp the
                // date.
                UpdateLastItemSentDate(model);
            }
            catch (Exception Ex)
            {
                logger.LogError("Error on adding post history.", Ex);
                throw;
            }

            return post.Id;
        }

        /// <summary>
        /// An unknown postItemId adds nothing. A failed save is logged and rethrown.
        /// </summary>
        public void SavePostItemAttachments(int postItemId, IEnumerable<PostItemAttachmentModel> attachments)
        {
            PostItem postItem = DbContext.PostItems.FirstOrDefault(x => x.Id == postItemId);
            if (postItem == null)
            {
                return;
            }

            foreach (PostItemAttachmentModel attachment in attachments)
            {
                PostItemAttachment postItemAttachment = Mapper.GetMappedObject<PostItemAttachmentModel, PostItemAttachment>(attachment);
                postItemAttachment.PostItemId = postItemId;
                DbContext.PostItemAttachments.Add(postItemAttachment);
            }

            var attachmentNames = string.Join(", ", attachments.Select(x => x.FileName));
            try
            {
                DbContext.SaveChanges();
                logger.LogInfo($"Attachments added. PostItemId: {postItemId}, Attachment names: {attachmentNames}");
            }
            catch (Exception ex)
            {
                logger.LogError($"Save post item attachments failed. PostItemId: {postItemId}, Attachment names: {attachmentNames}", ex);
                throw;
            }
        }

        /// <summary>
        /// Each invalid file takes two saves: the insert, then the reference once the row is
        /// reloaded. The pageCount and totalAmountWithVAT arguments go into every item's reference,
        /// not each file's own values. Each item gets a Failed history entry, and an empty list
        /// writes nothing.
        /// </summary>
        public void SaveUnsuccessfulItemList(int batchId, int pageCount, decimal totalAmountWithVAT, List<PostItemModel> invalidFiles)
        {
            foreach (PostItemModel file in invalidFiles)
            {
                PostItem post = Mapper.GetMappedObject<PostItemModel, PostItem>(file);
                post.ProductionStatusId = (int)ProductionStatusTypes.NotStarted;
                post.BatchStatusId = (int)PostItemBatchStatusTypes.NotStarted;

                DbContext.PostItems.Add(post);
                DbContext.SaveChanges();

                // Reload refreshes the entity from the database after the insert, so values as
                // stored on the row are present before the reference is built from them.
                DbContext.Entry(post).Reload();
                post.UniqueDocumentReference = MakeUniqueDocumentReference(batchId, pageCount, totalAmountWithVAT, post.UniqueNumberReference);

                DbContext.Entry(post).State = EntityState.Modified;
                DbContext.SaveChanges();

                AddPostHistory(post.Id, PostStatusTypes.Failed);
            }
        }

        /// <summary>
        /// Handles a single failed item. The caller's model has StatusId set to 9 before mapping,
        /// so the caller sees that change too. Rules are attached as in SavePostItem, a Validating
        /// history entry is added, and the first-failure email may be sent.
        /// </summary>
        public void SaveUnsuccessfulItem(PostItemModel file)
        {
            try
            {
                file.StatusId = 9;

                PostItem post = Mapper.GetMappedObject<PostItemModel, PostItem>(file);
                post.ProductionStatusId = (int)ProductionStatusTypes.NotStarted;
                post.BatchStatusId = (int)PostItemBatchStatusTypes.NotStarted;

                List<DocumentRule> rules = new List<DocumentRule>();
                foreach (int ruleId in file.RuleIDs.ToList())
                {
                    rules.Add(DbContext.DocumentRules.First(d => d.Id == ruleId));
                }

                post.DocumentRules = rules.ToList();

                DbContext.PostItems.Add(post);
                DbContext.SaveChanges();

                DbContext.Entry(post).Reload();
                // The amount is passed as 0, so the reference ends in 0.00 whatever the item would
                // have cost.
                post.UniqueDocumentReference = MakeUniqueDocumentReference(file.PostBatchId, file.PageCount, 0, post.UniqueNumberReference);

                DbContext.Entry(post).State = EntityState.Modified;
                DbContext.SaveChanges();
                AddPostHistory(post.Id, PostStatusTypes.Validating);

                // Reaches the batch owner's notification conditions through navigation properties.
                // The flag is set and saved after sending, so the first-failure email goes out
                // only once for each profile.
                var notify = post.PostBatch.UserProfile.NotificationConditions;

                if (!notify.FirstItemFail)
                {
                    var email = new CustomNotificationEmail();

                    email.SendNotification(post, CustomNotificationEmailType.FirstItemFails);
                    notify.FirstItemFail = true;
                    DbContext.SaveChanges();
                }

                // Links the data item back to this post item only when the model says it came from
                // a data item and carries that item's id.
                if (file.CreatedFromDataItem.HasValue && file.CreatedFromDataItem.Value && file.DataItemId.HasValue)
                {
                    dataItemManager.SetPostItemId(file.DataItemId.Value, post.Id);
                }
            }
            catch (Exception Ex)
            {
                logger.LogError("Error on saving new unsuccessful item.", Ex);
                throw;
            }
        }

        /// <summary>
        /// Builds a file name of the form Account_Date_Unique_Stream_Pages_Amount[_tag].pdf. For
        /// example, account A1, unique U7, stream S, 2 pages, amount 1.5 and no tag give
        /// A1_&lt;date&gt;_U7_S_02_1.50.pdf. First throws if the batch id is unknown. The stream
        /// part comes from Common.GetStreem, and the date part from GetFormatedDate in UTC.
        /// </summary>
        public string MakeUniqueDocumentReference(int batchId, int page, decimal totalAmountWithVAT, string uniqueNumber, string tag = "")
        {
            var batch = DbContext.PostBatches
                .Include(x => x.UserProfile)
                .First(x => x.Id == batchId);

            var userId = batch.PostedByUserProfileId;
            var streem = Common.GetStreem(batch);
            var accNumber = batch.UserProfile.Organization.AccountNumber;
            var date = GetFormatedDate();
            // The "00" format pads to at least two digits: 3 becomes "03", while 120 stays "120".
            var pageCount = page.ToString("00");
            // The invariant culture keeps a dot as the decimal separator whatever the server
            // locale. For example, 12.5 becomes "12.50" and 3.456 becomes "3.46".
            var totalAmountWithVATString = string.Format(CultureInfo.InvariantCulture, "{0:0.00}", totalAmountWithVAT);

            // A non-blank tag gets a leading underscore so that it appends as its own segment. A
            // blank tag adds nothing.
            if (!string.IsNullOrWhiteSpace(tag))
            {
                tag = string.Format("_{0}", tag);
            }

            logger.LogInfo($"URN for batch {batchId} generated succesfully.");
            return string.Format("{0}_{1}_{2}_{3}_{4}_{5}{6}.pdf", accNumber, date, uniqueNumber, streem, pageCount, totalAmountWithVATString, tag);
        }

        /// <summary>
        /// Returns null without saving anything when the batch id is unknown.
        /// </summary>
        public PostBatch UpdateOriginalFileId(int batchId, string originalFileId)
        {
            PostBatch res = DbContext.PostBatches.FirstOrDefault(x => x.Id == batchId);
            if (res != null)
            {
                res.OriginalFileId = originalFileId;
                DbContext.Entry(res).State = EntityState.Modified;
                DbContext.SaveChanges();
                return res;
            }

            return null;
        }


        /// <summary>
        /// A simplex batch uses one sheet per page. A duplex batch uses pages/2 rounded up, so 5
        /// pages give 2 + 1 = 3 sheets. Weight is sheets × SheetWeightA4 plus the envelope weight,
        /// plus the BRE and offline insert weights when their flags are set. For example, 3 sheets
        /// at 5 plus a 10 envelope gives 25.
        /// </summary>
        public decimal CalculateWeight(EnvelopeModel envelope, int batchId, int PageCount, RuleProcessResult ruleResult)
        {
            decimal weight = 0;
            PostBatch batch = DbContext.PostBatches.First(x => x.Id == batchId);
            int sheets = 0;
            if (batch.IsSimplex)
            {
                sheets = (PageCount);
            }
            else
            {
                sheets = (PageCount / 2) + (PageCount % 2);
            }

            // The first Configuration row is used. If the table is empty, config is null and the
            // next line throws.
            ElnoLix.DL.Entities.Configuration config = DbContext.Configurations.FirstOrDefault();

            weight = (sheets * config.SheetWeightA4) + envelope.Weight;

            if (ruleResult.BreTag)
            {
                weight += ruleResult.BreEnvelopeWeight;
            }

            if (ruleResult.OfflineInsertTag)
            {
                weight += ruleResult.OfflineInsertWeight;
            }

            return weight;
        }

        /// <summary>
        /// An unknown user gets an empty PackageSpecModel, so every price is read as its default
        /// value instead of the call failing.
        /// </summary>
        public PackageSpecModel GetPackageSpecByUser(Guid guid)
        {
            var profile = DbContext.UserProfiles.FirstOrDefault(x => x.Id == guid);
            if (profile == null)
            {
                return new PackageSpecModel();
            }

            PackageSpec package = profile.Organization.Package.PackageSpec;
            return Mapper.GetMappedObject<PackageSpec, PackageSpecModel>(package);
        }

        /// <summary>
        /// VAT is a percentage from ConfigurationSetting. For example, VAT 20 on a cost of 10 gives
        /// 10 + 10 × 0.2 = 12.
        /// </summary>
        public decimal CalculateTotalAmountWithVAT(decimal cost)
        {
            var VATrate = ConfigurationSetting.VAT / 100;
            var VAT = cost * VATrate;
            var amount = cost + VAT;
            return amount;
        }

        /// <summary>
        /// Checks run in order. International items and a disabled feature return before any
        /// database or search work. A missing InternalConfiguration row, a blank address or post
        /// code, a timeout, no hits or an exception all return Unknown. A best hit below
        /// PAFThresholdMin returns Unknown with its score; otherwise the hit's suffix and score are
        /// returned.
        /// </summary>
        public DeliveryPointSuffixModel GetDeliveryPointSuffix(PostItemModel model, bool isInternationalPost)
        {
            if (isInternationalPost) return DeliveryPointSuffixModel.International;
            if (!IsDeliveryPointSuffixEnabled) return DeliveryPointSuffixModel.Unknown;

            InternalConfiguration configuration = DbContext.InternalConfigurations.FirstOrDefault();
            if (configuration != null)
            {
                string query = configuration.PAFQuery;

                if (string.IsNullOrWhiteSpace(model.Address) || string.IsNullOrWhiteSpace(model.PostCode)) return DeliveryPointSuffixModel.Unknown;

                // Line breaks become spaces, and quotes, slashes, backslashes, apostrophes, commas
                // and curly quotes are removed. This means the address text puts no quote or
                // escape characters into the query template.
                var address = model.Address
                    .Replace("\r\n", " ")
                    .Replace("\n", " ")
                    .Replace("\"", "")
                    .Replace("\\", "")
                    .Replace("/", "")
                    .Replace("'", "")
                    .Replace(",", "")
                    .Replace("“", "")
                    .Replace("”", "");
                query = query.Replace(FullAddressPlaceholder, address);

                // For example, "12 High Street Town AB1 2CD" splits into 6 words, and 6/2 = 3
                // gives "12 High Street". With an odd count the middle word goes to the second
                // half, so 5 words keep the first 2.
                var splitAddress = address.Split(' ');
                var halfSplitAddressIndex = splitAddress.Count() / 2;
                var firstHalfSplitAddressIndex = string.Join(" ", splitAddress.Take(halfSplitAddressIndex));
                query = query.Replace(FirstHalfAddressPlaceholder, firstHalfSplitAddressIndex);

                var postCode = model.PostCode; // Address contains post code with and without space so we always need to make sure that post code has correct format. Post Code always contains at least 3 characters and insert post code has always 3 characters. Therefore take all characters except last 3 and add space and insert post code
                // For example, "AB12CD" with no space becomes "AB1" + " " + "2CD". This line runs
                // outside the try block below, so a post code shorter than three characters makes
                // Substring throw to the caller.
                if (!string.IsNullOrWhiteSpace(postCode) && !postCode.Contains(' '))
                {
                    postCode = postCode.Substring(0, postCode.Length - 3) + " " + postCode.Substring(postCode.Length - 3, 3);
                }

                // Removing the formatted post code first stops its digits from being read as a
                // building number. This only matches when the address holds the post code in the
                // same spaced form.
                var addressWithoutPostCode = address.Replace(postCode, string.Empty);
                // Takes the first number that has whitespace on both sides. For example, "Flat A
                // 12 High Street" gives "12". A number at the very start of the address has no
                // leading space and is not matched, which leaves an empty string.
                var addressBuildingNumber = Regex.Match(addressWithoutPostCode, @"\s\d+\s").Value?.Trim();
                query = query.Replace(AddressBuildingNumberPlaceholder, addressBuildingNumber);

                // The post code and recipient are JavaScript-string-encoded, so any quotes or
                // backslashes in them are escaped. The address parts above were cleaned by removal
                // instead.
                query = query.Replace(PostCodePlaceholder, HttpUtility.JavaScriptStringEncode(postCode))
                            .Replace(RecipientPlaceholder, HttpUtility.JavaScriptStringEncode(model.Recipient))
                            .Replace(Environment.NewLine, " "); // Some address contains new lines

                logger.LogInfo("Elastic search request body: " + query);

                // Only the first lookup creates the client; every later call reuses it.
                if (!isElasticClientInitialized)
                {
                    InitializeElasticClient();
                }

                try
                {
                    var result = elasticLowLevelClient.Search<SearchResponse<ElasticHitModel>>(ElasticIndexName, query); //Implemented with LowLevelClient because high level client has some issues with the string query. In the future this needs to be changed
                    // The settings call ThrowExceptions, so failed requests arrive as exceptions
                    // caught below. A timed-out response falls through to Unknown.
                    if (!result.TimedOut)
                    {
                        // The highest score wins whatever order the server returned the hits in.
                        // With no hits, bestMatch is null and the method returns Unknown.
                        var bestMatch = result.Hits.OrderByDescending(x => x.Score).FirstOrDefault();
                        if (bestMatch != null)
                        {
                            // A score below the configured minimum is reported as unknown, but the
                            // score is still passed back to the caller.
                            if (bestMatch.Score < configuration.PAFThresholdMin)
                            {
                                return DeliveryPointSuffixModel.UnknownWithScore(bestMatch.Score);
                            }
                            else
                            {
                                return new DeliveryPointSuffixModel(bestMatch.Source.DeliveryPointSuffix, bestMatch.Score);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.LogError($"Error getting PAF.", ex);
                    return DeliveryPointSuffixModel.Unknown;
                }
            }

            return DeliveryPointSuffixModel.Unknown;
        }

        /// <summary>
        /// Uses the reason enum's description text as the error message.
        /// </summary>
        public PostItemModel GetErrorPostItemModel(string originalFileName, int batchId, int pageCount, ReasonTypes reasonType, PostItemProcessInfo postItemProcessInfo = null)
        {
            return GetErrorPostItemModel(originalFileName, batchId, pageCount, reasonType, reasonType.ToDescription(), postItemProcessInfo);
        }

        /// <summary>
        /// Builds a Failed model with "--" for PDFId and for an empty recipient, zero cost, and an
        /// estimated delivery one day in the past. When process info is supplied, its
        /// PostItemAddressInfo must not be null, because the ?. only covers postItemProcessInfo
        /// itself. Post code parts fall back to empty strings, while address and destination code
        /// stay null.
        /// </summary>
        public PostItemModel GetErrorPostItemModel(string originalFileName, int batchId, int pageCount, ReasonTypes reasonType, string reason, PostItemProcessInfo postItemProcessInfo = null)
        {
            var address = postItemProcessInfo?.PostItemAddressInfo.Address;
            var recipient = postItemProcessInfo?.PostItemAddressInfo.Recipient;
            var postCode = postItemProcessInfo?.PostItemAddressInfo.PostCode != null ? postItemProcessInfo.PostItemAddressInfo.PostCode.Postcode : string.Empty;
            var inCode = postItemProcessInfo?.PostItemAddressInfo.PostCode != null ? postItemProcessInfo.PostItemAddressInfo.PostCode.Incode : string.Empty;
            var outCode = postItemProcessInfo?.PostItemAddressInfo.PostCode != null ? postItemProcessInfo.PostItemAddressInfo.PostCode.Outcode : string.Empty;
            var destinationCode = postItemProcessInfo?.PostItemAddressInfo.DestinationCode;
            
            return new PostItemModel
            {
                Reference = originalFileName,
                PostBatchId = batchId,
                CreatedDate = DateTime.UtcNow,
                DocumentErrorTypeId = (int)reasonType,
                Error = reason,
                Address = address,
                Recipient = string.IsNullOrEmpty(recipient) ? "--" : recipient,
                PostCode = postCode,
                InCode = inCode,
                OutCode = outCode,
                DestinationCode = destinationCode,
                StatusId = (int)PostStatusTypes.Failed,
                PDFId = "--",
                Cost = 0,
                PageCount = pageCount,
                OriginalPageCount = pageCount,
                EstDelivery = DateTime.Now.AddDays(-1),
                CreatedFromDataItem = postItemProcessInfo?.CreatedFromDataItem,
                DataItemId = postItemProcessInfo?.CreatedFromDataItemId
            };
        }

        /// <summary>
        /// Returns true only on the call that sends the first-item-sent email for the batch owner's
        /// profile. Later calls and unknown item ids return false. The flag is saved, then the
        /// conditions entity is reloaded from the database.
        /// </summary>
        public bool FirstItemSendNotification(int itemId)
        {
            PostItem item = DbContext.PostItems.FirstOrDefault(i => i.Id == itemId);
            if (item == null)
            {
                return false;
            }

            NotificationConditions notify = item.PostBatch.UserProfile.NotificationConditions;
            if (!notify.FistItemSend)
            {
                var email = new CustomNotificationEmail();
                email.SendNotification(item, CustomNotificationEmailType.FirstItemSent);
                notify.FistItemSend = true;
                DbContext.SaveChanges();
                DbContext.Entry(notify).Reload();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Cost is postage + print + extras, with no VAT applied here. The extras are
        /// OfflineInsertPrice, BREPrice, DREPrice when the batch has DRE, ManualHandlingFee at 30
        /// or more sheets, C4Fee for a "C4" envelope, and BundlingFee for items created from data
        /// items. For example, postage 0.80, print 0.20, BRE 0.10 and C4 0.30 give 1.40.
        /// EnclosurePrice is always 0.
        /// </summary>
        public CostModel CalculatePrice(int batchId, decimal weight, int pageCount, DestinationCode? destinationCode, bool offlineInsertTag, bool hasBRE, string envelope, bool? createdFromDataItem)
        {
            PostBatch preference = DbContext.PostBatches.First(x => x.Id == batchId);

            PackageSpecModel package = GetPackageSpecByUser(preference.PostedByUserProfileId);

            decimal postagePrice = CalculatePostagePrice(weight, destinationCode, preference, package);
            decimal printPrice = CalculatePrintPrice(pageCount, preference, package);

            decimal enclosurePrice = 0;

            decimal addclusteringPrice = 0;

            // Assigns instead of adding, which gives the same result because this is the first
            // extra counted.
            if (offlineInsertTag == true)
            {
                addclusteringPrice = package.OfflineInsertPrice;
            }

            if (hasBRE == true)
            {
                addclusteringPrice += package.BREPrice;
            }

            //add by dre
            if (preference.HasDRE)
            {
                addclusteringPrice += package.DREPrice;
            }

            // Uses the same sheet rule as CalculateWeight. For example, 59 duplex pages give 30
            // sheets and reach the manual handling fee, while 58 pages give 29 and do not.
            int sheets = preference.IsSimplex ? pageCount : (pageCount / 2) + (pageCount % 2);
            if (sheets >= 30)
            {
                addclusteringPrice += package.ManualHandlingFee;
            }

            decimal envelopePrice = 0;

            // The match is exact and case-sensitive, so "c4" does not count. C4Fee is already
            // included in cost through the extras, and EnvelopePrice only reports it separately.
            if (envelope == "C4")
            {
                envelopePrice = package.C4Fee;
                addclusteringPrice += package.C4Fee;
            }

            if (createdFromDataItem.HasValue && createdFromDataItem.Value)
            {
                addclusteringPrice += package.BundlingFee;
            }

            decimal cost = postagePrice + printPrice + addclusteringPrice;
            return new CostModel
            {
                Cost = cost,
                PostagePrice = postagePrice,
                PrintPrice = printPrice,
                EnvelopePrice = envelopePrice,
                EnclosurePrice = enclosurePrice
            };
        }

        /// <summary>
        /// Returns true when no batch with this hash has a SubmittedDate after midnight today
        /// (DateTime.Today, local time). Matches from earlier days are ignored.
        /// </summary>
        public bool CheckUniqueness(string hash)
        {
            logger.LogInfo("Check Uniqueness. Hash: " + hash);
            DateTime fromDate = DateTime.Today;
            IQueryable<PostBatch> postbatches = DbContext.PostBatches.Where(x => x.UniquenessHash == hash && x.SubmittedDate > fromDate);
            var count = postbatches.Count();
            if (count == 0)
            {
                return true;
            }

            return false;

        }

        /// <summary>
        /// Picks the organisation's configuration whose PBID equals tag. For a keyword-split batch,
        /// the batch's keyword and watch zone overwrite the match's values, with null coordinates
        /// becoming 0. If nothing matched, a new unsaved configuration is created for this. For
        /// other batches the match is returned unchanged and may be null.
        /// </summary>
        public SplitConfiguration GetSplitConfiguration(PostBatch submittedBatch, string tag)
        {
            var match = submittedBatch.UserProfile.Organization.SplitConfigurations.FirstOrDefault(c => c.PBID == tag);

            if (submittedBatch.IsSplittedByKeyword)
            {
                if (match == null)
                {
                    match = new SplitConfiguration();
                }

                match.Keyword = submittedBatch.Keyword;
                match.WatchZoneX = submittedBatch.X.GetValueOrDefault();
                match.WatchZoneY = submittedBatch.Y.GetValueOrDefault();
                match.WatchZoneWidth = submittedBatch.Width.GetValueOrDefault();
                match.WatchZoneHeight = submittedBatch.Height.GetValueOrDefault();
            }

            return match;
        }

        /// <summary>
        /// Returns an empty string on success or when the user cannot fast-track, and a top-up
        /// message when funds are short. Ids are decoded, then only items that are Validated or
        /// DropOffing, not yet fast-tracked and in a batch posted by this user are kept. Each id
        /// must decode to an integer, or int.Parse throws.
        /// </summary>
        public string ApproveFastTrack(IEnumerable<string> selectedPostItems, Guid userProfileId)
        {
            UserProfile user = userProfileAPIManager.GetUserProfileById(userProfileId);
            FastrackSettings setting = GetFastrackSettings(user);

            if (!setting.CanFastrack)
            {
                return "";
            }

            List<PostItem> selectedItems = selectedPostItems
                                            .Select((string id) =>
                                                {
                                                    int decodedId = int.Parse(StringHelper.Base64Decode(id));
                                                    PostItem postItem = DbContext.PostItems.Find(decodedId);

                                                    return postItem;
                                                })
                                            .Where((post) => post.StatusId == (int)PostStatusTypes.Validated || post.StatusId == (int)PostStatusTypes.DropOffing)
                                            .Where((post) => post.IsFastTracked == false)
                                            .Where((post) => post.PostBatch.PostedByUserProfileId == userProfileId)
                                            .ToList();

            int organisationId = userProfileAPIManager.GetUserProfileById(userProfileId).OrganizationId;
            Organization organisation = DbContext.Organizations.Find(organisationId);

            decimal priceWithVAT = CalculateTotalAmountWithVAT(organisation.Package.PackageSpec.FastTrackingPrice);
            // Every item pays the VAT-inclusive fast-track price. Validated items also add their
            // own AmountWithVAT, because they move to drop-off with a payment record below. For
            // example, two items at 1.20 each, one Validated with an AmountWithVAT of 5, give 2.40
            // + 5 = 7.40.
            decimal totalAmount = (selectedItems.Count() * priceWithVAT) + selectedItems.Where(x => x.StatusId == (int)PostStatusTypes.Validated).Sum(x => x.AmountWithVAT);

            // The top-up attempt runs before the balance is read, so a successful top-up counts
            // toward this check.
            paymentManager.TryAutoTopUp(organisationId);
            decimal balance = balanceManager.GetOrganisationBalance(organisationId);
            if (balance < totalAmount)
            {
                // Adds an "Insufficient funds" notification only if none with that exact title is
                // already returned for this organisation and user. This prevents duplicates on
                // repeated attempts.
                IEnumerable<NotificationModel> insuficientNotification = notificationManager.GetAllNotifications(organisation.Id, userProfileId).Where(n => n.Title == "Insufficient funds");
                if (!insuficientNotification.Any())
                {
                    notificationManager.Addnotification(new NotificationModel
                    {
                        CreatedDate = DateTime.UtcNow,
                        Title = "Insufficient funds",
                        Description = "There are insufficient funds to process your order. Please top up",
                        Dismissable = true,
                        NotificationTypeId = (int)NotificationTypes.Cost,
                        StartDate = DateTime.UtcNow,
                        ExpiryDate = DateTime.UtcNow.AddDays(NotificationDays),
                        OrganizationId = organisation.Id,
                        UserProfileId = null
                    });
                }

                statusManager.NotifyLowBalance(organisation);
                return ReasonTypes.TopupMessageGeneralWrongStatus.ToDescription();
            }

            // NotifyLowBalance is called again after SaveChanges below, once the new charges are
            // stored.
            statusManager.NotifyLowBalance(organisation);

            foreach (PostItem selectedItem in selectedItems)
            {
                PostItem item = selectedItem;

                // ## Fastrack the item
                item.FastTrackPrice = organisation.Package.PackageSpec.FastTrackingPrice;
                // The fast-track price without VAT goes into Cost, and the VAT-inclusive price
                // goes into AmountWithVAT, so the two totals stay aligned.
                item.Cost += organisation.Package.PackageSpec.FastTrackingPrice;
                item.AmountWithVAT += priceWithVAT;
                item.IsFastTracked = true;
                item.UpdatedDate = DateTime.UtcNow;

                List<DateTime> holidays = Holidays;
                // Estimated delivery restarts from now: 2 working days for first class and 3
                // otherwise, counted with the Holidays list.
                item.EstDelivery = item.PostBatch.IsFirstClass ? GetNextWorkingDay(holidays, DateTime.UtcNow, 2) : GetNextWorkingDay(holidays, DateTime.UtcNow, 3);

                // Debit the balance
                if (item.StatusId == (int)PostStatusTypes.Validated)
                {
                    item = (PostItem)postItemStatusManager.SetPostItemStatus(item, PostStatusTypes.DropOffing, item.PostBatch.UserProfile.OrganizationId);
                    item.PostRoomDropOff = DateTime.UtcNow;
                    statusManager.AddHistoryRecord(item, TransactionTypes.Payment);
                    statusManager.AddPostHistory(item.Id, PostStatusTypes.DropOffing);
                }
                else if (item.StatusId == (int)PostStatusTypes.DropOffing)
                {
                    BalanceHistory history = new BalanceHistory
                    {
                        TransactionAmount = priceWithVAT,
                        UserProfileId = userProfileId,
                        TransactionDate = DateTime.UtcNow,
                        TransactionTypeId = (int)TransactionTypes.Payment,
                        PostItemId = item.Id,
                        OrganizationId = organisation.Id
                    };

                    DbContext.BalanceHistories.Add(history);
                }
            }

            // A single SaveChanges commits all item changes and history rows together.
            DbContext.SaveChanges();
            statusManager.NotifyLowBalance(organisation);

            return "";
        }

        /// <summary>
        /// Previews what ApproveFastTrack would do, without any top-up or save. The Select is
        /// deferred, so each enumeration below decodes the ids and calls Find again. Invalid items
        /// are those in other statuses or already fast-tracked. OthersItemsCount counts eligible
        /// items that belong to other users.
        /// </summary>
        public FastTrackItemsModel CanFastTrackItems(IEnumerable<string> selectedPostItems, Guid userProfileId)
        {
            IEnumerable<PostItem> selectedItems = selectedPostItems
                .Select((string id) =>
                        {
                            int decodedId = int.Parse(StringHelper.Base64Decode(id));
                            PostItem postItem = DbContext.PostItems.Find(decodedId);

                            return postItem;
                        });

            IEnumerable<PostItem> invalidItems = selectedItems
                .Where((post) => (post.StatusId != (int)PostStatusTypes.Validated && post.StatusId != (int)PostStatusTypes.DropOffing) || post.IsFastTracked);

            int alreadyFastTrackedItemsCount = invalidItems.Count((x) => x.IsFastTracked);

            var remainingItemsWithoutOwner = selectedItems
                .Where((post) => post.StatusId == (int)PostStatusTypes.Validated || post.StatusId == (int)PostStatusTypes.DropOffing)
                .Where((post) => post.IsFastTracked == false);

            var uploadItems = remainingItemsWithoutOwner
                .Where((post) => post.IsFastTracked == false)
                .Where((post) => post.PostBatch.PostedByUserProfileId == userProfileId)
                .ToList();

            Organization organisation = userProfileAPIManager.GetUserProfileById(userProfileId).Organization;
            decimal priceWithoutVAT = organisation.Package.PackageSpec.FastTrackingPrice;
            // Unlike ApproveFastTrack, this sums each Validated item's Cost before VAT and then
            // applies VAT once to the whole total. For example, two items at 1.00 with one
            // Validated costing 4 give 6, which becomes 7.20 at 20% VAT.
            decimal totalAmount = (uploadItems.Count() * priceWithoutVAT) + uploadItems.Where(x => x.StatusId == (int)PostStatusTypes.Validated).Sum(x => x.Cost);
            decimal totalAmountWithVAT = CalculateTotalAmountWithVAT(totalAmount);

            int otherItemsWithoutOwner = remainingItemsWithoutOwner.Count((x) => x.PostBatch.PostedByUserProfileId != userProfileId);
            decimal otherOrgSingleItemPrice = organisation.Package.PackageSpec.FastTrackingPrice;
            UserProfile user = userProfileAPIManager.GetUserProfileById(userProfileId);
            decimal balance = balanceManager.GetOrganisationBalance(organisation.Id);
            FastTrackItemsModel response = new FastTrackItemsModel
            {
                SufficientBalance = totalAmountWithVAT < balance,
                SingleItemPrice = otherOrgSingleItemPrice,
                TotalPriceWithoutVAT = totalAmount,
                TotalPriceWithVAT = totalAmountWithVAT,
                AlreadyFastTrackedItemsCount = alreadyFastTrackedItemsCount,
                OthersItemsCount = otherItemsWithoutOwner,
                InvalidStatusCount = invalidItems.Count(),
                Settings = GetFastrackSettings(user)
            };

            return response;
        }

        public FastrackSettings GetFastrackSettings(UserProfile userProfile)
        {
            // Unknown CutOffTimeType values fall back to the early cut-off.
            TimeSpan cutOffTime = userProfile.Organization.Package.PackageSpec.CutOffTimeType switch
            {
                (int)CutOffTimeTypes.Early => ConfigurationSetting.EarlyCutOffTime,
                (int)CutOffTimeTypes.Mid => ConfigurationSetting.MidCutOffTime,
                (int)CutOffTimeTypes.Late => ConfigurationSetting.LateCutOffTime,
                _ => ConfigurationSetting.EarlyCutOffTime,
            };
            // Going through DateTime drops any whole days from the span, so 1 day 17:00 becomes
            // 17:00. Both cut-offs are compared with local DateTime.Now, while IsWorkingDay is
            // given UtcNow.
            cutOffTime = new DateTime(cutOffTime.Ticks).TimeOfDay;
            TimeSpan fastTrackCutOffTime = new DateTime(ConfigurationSetting.FastTrackingCutOffTime.Ticks).TimeOfDay;

            bool canFastTrack = userProfile.Permission.FastTracking == true && userProfile.Organization.IsFastTrackingEnabled == true;
            bool isAfterCutOffTime = cutOffTime < DateTime.Now.TimeOfDay;
            bool isBeforeFastTrackCutOffTime = DateTime.Now.TimeOfDay < fastTrackCutOffTime;

            FastrackSettings response = new FastrackSettings
            {
                IsFastTrackEnabled = canFastTrack,
                IsWorkingDay = IsWorkingDay(Holidays, DateTime.UtcNow),
                IsAfterCutOffTime = isAfterCutOffTime,
                IsBeforeFastTrackCutOffTime = isBeforeFastTrackCutOffTime,
            };
            return response;
        }

        /// <summary>
        /// Looks up each URN by UniqueNumberReference and returns the id as Base64 of its decimal
        /// text, so 42 becomes "NDI=". This is the format ApproveFastTrack decodes. Output order
        /// matches input order, and an unknown URN makes the .Id read throw.
        /// </summary>
        public List<string> UrntoEncodedId(IEnumerable<string> urns)
        {
            List<string> ids = new List<string>();
            foreach (string urn in urns)
            {
                int id = DbContext.PostItems.FirstOrDefault((x) => x.UniqueNumberReference == urn).Id;
                ids.Add(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(id.ToString())));
            }

            return ids;
        }

        /// <summary>
        /// Stamps the current UTC time as the last-sent date on the organisation of the batch's
        /// posting user.
        /// </summary>
        private void UpdateLastItemSentDate(PostItemModel model)
        {
            PostBatch postBatch = DbContext.PostBatches.FirstOrDefault(x => x.Id == model.PostBatchId);
            UserProfile user = userProfileAPIManager.GetUserProfileById(postBatch.PostedByUserProfileId);
            Organization organization = DbContext.Organizations.FirstOrDefault(o => o.Id == user.OrganizationId);
            organization.LastItemSentDate = DateTime.UtcNow;
            DbContext.SaveChanges();
        }

        /// <summary>
        /// Charges by page, not by sheet. Every page pays the per-page rate, and simplex adds the
        /// single-sided rate per page on top. For example, mono simplex with 3 pages at 0.10 and
        /// 0.02 gives 0.30 + 0.06 = 0.36; duplex gives 0.30.
        /// </summary>
        private decimal CalculatePrintPrice(int pageCount, PostBatch preference, PackageSpecModel package)
        {
            int sheets = preference.IsSimplex ? pageCount : (pageCount / 2) + (pageCount % 2);

            if (preference.IsMono)
            {
                if (preference.IsSimplex)
                {
                    return (pageCount * package.PrintBlackPerPagePrice) + (pageCount * package.PrintBlackSingleSidedPerAdditionalPagePrice);
                }
                else
                {
                    return pageCount * package.PrintBlackPerPagePrice;
                }
            }
            else
            {
                if (preference.IsSimplex)
                {
                    return (pageCount * package.PrintColourPerPagePrice) + (pageCount * package.PrintColourSingleSidedPerAdditionalPagePrice);
                }
                else
                {
                    return pageCount * package.PrintColourPerPagePrice;
                }
            }
        }

        /// <summary>
        /// EU and International items are priced by weight bands with inclusive upper bounds: 20
        /// falls in the first band and 20.01 in the second. Any weight above 750 throws
        /// InvalidOperationException. Any other destination, including null, pays the flat UK first
        /// or second class price whatever the weight.
        /// </summary>
        private decimal CalculatePostagePrice(decimal weight, DestinationCode? destinationCode, PostBatch preference, PackageSpecModel package)
        {
            if (destinationCode == DestinationCode.Eu)
            {
                if (weight <= 20) return package.PostToEurope11to20gPrice;
                if (weight <= 100) return package.PostToEurope21to100gPrice;
                if (weight <= 250) return package.PostToEurope101to250gPrice;
                if (weight <= 500) return package.PostToEurope251to500gPrice;
                if (weight <= 750) return package.PostToEurope501to750gPrice;

                throw new InvalidOperationException($"Weight {weight} is not supported.");
            }

            if (destinationCode == DestinationCode.International)
            {
                if (weight <= 20) return package.PostToRestOfWorld11to20gPrice;
                if (weight <= 100) return package.PostToRestOfWorld21to100gPrice;
                if (weight <= 250) return package.PostToRestOfWorld101to250gPrice;
                if (weight <= 500) return package.PostToRestOfWorld251to500gPrice;
                if (weight <= 750) return package.PostToRestOfWorld501to750gPrice;

                throw new InvalidOperationException($"Weight {weight} is not supported.");
            }

            if (preference.IsFirstClass)
            {
                return package.PostToUkFirstClassPrice;
            }
            else
            {
                return package.PostToUkSecondClassPrice;
            }
        }

        /// <summary>
        /// Produces a UTC stamp of the form yyyyMMdd_HH-mm-ss, with each part zero-padded. For
        /// example, 5 seconds past 09:03 gives "_09-03-05" at the end.
        /// </summary>
        private string GetFormatedDate()
        {
            var now = DateTime.UtcNow;
            var year = now.ToString("yyyy");
            var month = now.Month.ToString("00");
            var day = now.Day.ToString("00");
            var hour = now.Hour.ToString("00");
            var minute = now.Minute.ToString("00");
            var second = now.Second.ToString("00");

            return $"{year}{month}{day}_{hour}-{minute}-{second}";
        }

        /// <summary>
        /// Builds a single-node pool with basic authentication, and ThrowExceptions makes failed
        /// calls throw. This runs before the try block in GetDeliveryPointSuffix, so a missing or
        /// malformed ElasticSearchUrl throws to that method's caller.
        /// </summary>
        private void InitializeElasticClient()
        {
            SingleNodeConnectionPool connectionPool = new SingleNodeConnectionPool(new Uri(ElasticSearchUrl));
            ConnectionSettings connectionSettings = new ConnectionSettings(connectionPool, sourceSerializer: JsonNetSerializer.Default)
                .ThrowExceptions()
                .BasicAuthentication(ElasticUsername, ElasticPassword);

            elasticLowLevelClient = new ElasticLowLevelClient(connectionSettings);
            isElasticClientInitialized = true;
        }

        /// <summary>
        /// An unknown id is ignored without saving anything.
        /// </summary>
        public void UpdatePdfId(int id, string pdfGuid)
        {
            PostItem item = DbContext.PostItems.Find(id);
            if (item != null)
            {
                item.PDFId = pdfGuid;
                DbContext.Entry(item).State = EntityState.Modified;
                DbContext.SaveChanges();
            }
        }

        /// <summary>
        /// Replaces the item's cost with the package's FailDocumentFee and works out AmountWithVAT
        /// from it. Does nothing when the item or its batch cannot be found.
        /// </summary>
        public void UpdateItemPriceForFailDocumentWorkflow(int postItemId)
        {
            PostItem postItem = DbContext.PostItems.FirstOrDefault(x => x.Id == postItemId);
            Guid? userProfileId = postItem?.PostBatch?.PostedByUserProfileId;

            if (userProfileId != null)
            {
                PackageSpecModel package = GetPackageSpecByUser(userProfileId.Value);

                postItem.Cost = package.FailDocumentFee;
                postItem.FailDocumentFee = package.FailDocumentFee;
                decimal amountWithVAT = CalculateTotalAmountWithVAT(postItem.Cost);
                postItem.AmountWithVAT = amountWithVAT;
                DbContext.SaveChanges();
            }
        }

        public void ChargeForFailDocumentWorkflow(int postItemId)
        {
            PostItem postItem = DbContext.PostItems.FirstOrDefault(x => x.Id == postItemId);
            Organization organization = postItem?.PostBatch?.UserProfile?.Organization;
        }
    }
}
