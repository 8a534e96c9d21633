/*
 * Flattens post items, and optionally archived post items, from DbContext into
 * PostItemBigQueryModel rows carrying text labels, organisation details, cost-of-goods figures and
 * margins, while drawing a text progress bar on the console. GetPostItemBigQueryModels is the
 * entry point: it loads the items, then passes each one through GetModelValues, which fills most
 * fields through the small Set helpers. Those helpers share two caches kept for the lifetime of
 * the instance: daily cost rates keyed by date and organisations keyed by Id. Cost and margin
 * fields are filled only for items that have been batched, using the rates recorded on the day
 * they were batched.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using ElnoLix.BL.Managers.API;
using ElnoLix.BL.Model;
using ElnoLix.DL.Entities;
using Enums = ElnoLix.Utilities.Enums;

namespace ElnoLix.BL.Managers
{
    public class BigQueryManager : BaseManager
    {
        private readonly ElnoLix.BL.Managers.API.PostAPIManager _postApiManager;
        /// <summary>
        /// Cache of cost rates keyed by calendar day and filled by GetCogsForDate. A day with no
        /// rate row is stored as null, so each day is queried at most once per manager instance.
        /// </summary>
        private Dictionary<DateTime, CurrentCogs> CurrentCogsDictionary { get; set; }
        /// <summary>
        /// Organisations keyed by Id, shared by the account, plan and handling-charge helpers so
        /// each organisation is loaded once per instance; entries are never removed.
        /// </summary>
        private Dictionary<int, Organization> OrganizationCashe { get; set; }

        public BigQueryManager()
        {
            _postApiManager = new PostAPIManager();
            UpdatedPostItemsURNs = new List<string>();
            CurrentCogsDictionary = new Dictionary<DateTime, CurrentCogs>();
            OrganizationCashe = new Dictionary<int, Organization>();

        }
        public CurrentCogs CurrentCogs { get; set; }
        /// <summary>
        /// Holds the UniqueNumberReference of each item pulled in only because it was updated in
        /// the range. It is never cleared, so repeated calls on one instance keep appending.
        /// </summary>
        public List<String> UpdatedPostItemsURNs { get; private set; }
        /// <summary>
        /// The created-date range is inclusive at both ends. Updated items must fall in [startDate,
        /// endDate) by UpdatedDate and have CreatedDate before startDate. The result lists live and
        /// updated items in reverse of their loaded order, followed by archived items, also
        /// reversed.
        /// </summary>
        public List<PostItemBigQueryModel> GetPostItemBigQueryModels(DateTime startDate, DateTime endDate, bool updatedItemsIncluded = true, bool includeArchived = false)
        {
            // Batch, user profile, batch links and rules are included here because GetModelValues
            // and its helpers read them for every item.
            var postItems = DbContext.PostItems
                  .Where(x => x.CreatedDate >= startDate && x.CreatedDate <= endDate)
                  .Include(x => x.PostBatch)
                  .Include(x => x.PostBatch.UserProfile)
                  .Include(x => x.PostItemBatches)
                  .Include(x => x.DocumentRules).ToList();

            // Stays empty when archives are skipped, so they add nothing to the count logged
            // below.
            var archivedPostItems = new List<ArchivedPostItem>();

            if (includeArchived) {
                archivedPostItems = DbContext.ArchivedPostItems
                    .Where(x => x.CreatedDate >= startDate && x.CreatedDate <= endDate)
                    .Include(x => x.ArchivedPostBatch)
                    .Include(x => x.ArchivedPostBatch.UserProfile)
                    .Include(x => x.PostItemBatches)
                    .Include(x => x.DocumentRules).ToList();
            }

            // This count is taken before updated items are appended, so they are not part of it.
            Console.Write($"{startDate.ToString("yyyy-MM-dd")} - found {postItems.Count + archivedPostItems.Count} items. Importing...");
            var postItemBigQueryModels = new List<PostItemBigQueryModel>();

            // Requiring CreatedDate < startDate keeps this set disjoint from the created-date
            // query, which needs CreatedDate >= startDate, so no item is added twice.
            if (updatedItemsIncluded)
            {
                //Get updated items
                var updatedPostItems = DbContext.PostItems
                    .Where(x => x.UpdatedDate >= startDate && x.UpdatedDate < endDate && x.CreatedDate < startDate)
                    .Include(x => x.PostBatch)
                    .Include(x => x.PostBatch.UserProfile).ToList();

                updatedPostItems.ForEach(x => UpdatedPostItemsURNs.Add(x.UniqueNumberReference));
                postItems.AddRange(updatedPostItems);
            }

            // Captured before the loop because RemoveAt shrinks the list on every pass.
            int postItemsCount = postItems.Count;
            int percentCounter = 0;
            
            // Walking backwards means RemoveAt(i) always drops the last element, so nothing shifts
            // and the remaining indices stay valid.
            for (int i = postItems.Count - 1; i >= 0; i--)
            {

                var model = GetModelValues(postItems[i]);
                postItemBigQueryModels.Add(model);
                postItems.RemoveAt(i);

                // postItemsCount - i is the number handled so far. With 50 items, the first pass
                // has i = 49 and reports 1; the last has i = 0 and reports 50.
                percentCounter = DisplayProgress(postItemsCount, postItemsCount - i, percentCounter);

            }

            if (includeArchived)
            {

                var archivedPostItemsCount = archivedPostItems.Count;
                int archivedPercentCounter = 0;

                // Uses its own count and counter, so the archived items draw a second, separate
                // progress bar.
                for (int j = archivedPostItems.Count - 1; j >= 0; j--)
                {

                    var model = GetModelValues(archivedPostItems[j]);
                    postItemBigQueryModels.Add(model);
                    archivedPostItems.RemoveAt(j);

                    archivedPercentCounter = DisplayProgress(archivedPostItemsCount, archivedPostItemsCount - j, archivedPercentCounter);

                }

            }
            Console.WriteLine(" done!");
            return postItemBigQueryModels;
        }

        /// <summary>
        /// The bar opens on a new line at the first item and closes at the last. Between those, '='
        /// characters are added only when the percentage is even. The percentage is returned even
        /// when nothing is drawn, and the caller passes it back in on the next call. With 4 items
        /// the percentages are 25, 50, 75 and 100. Only 50 and 100 draw, each adding 25 characters
        /// measured from the previous return of 25 or 75.
        /// </summary>
        private int DisplayProgress(int itemsCount, int processedItems, int postItemsPercentComplete)
        {
            // Casting to decimal avoids integer division. Math.Round on a decimal rounds halves to
            // even, so 2.5 becomes 2.
            var percentComplete = (int)Math.Round((decimal)processedItems / itemsCount * 100);
            if (processedItems == 1)
            {
                Console.Write("\r\n[");
            }
            if (percentComplete > postItemsPercentComplete && percentComplete % 2 == 0)
            {
                for (int k = 0; k < percentComplete - postItemsPercentComplete; k++)
                {
                    Console.Write("=");
                }
            }
            if (processedItems == itemsCount)
            {
                Console.Write("]");
            }
            return percentComplete;
        }

        /// <summary>
        /// Takes PostItemBase, so both live and archived items go through the same mapping. Plain
        /// fields are copied across, and the rest come from the Set helpers, several of which query
        /// DbContext or read the caches.
        /// </summary>
        private PostItemBigQueryModel GetModelValues(PostItemBase postItemBase)
        {
            var model = new PostItemBigQueryModel();
            model.AmountWithVAT = postItemBase.AmountWithVAT;
            model.BreTag = postItemBase.BreTag;
            model.Cost = postItemBase.Cost;
            model.CreatedDate = postItemBase.CreatedDate;
            model.CustomOuterName = postItemBase.CustomOuterName;
            model.CustomStock = postItemBase.CustomStock;
            model.DocumentErrorTypeId = postItemBase.DocumentErrorTypeId;
            model.EnclosurePrice = postItemBase.EnclosurePrice;
            model.Envelope = postItemBase.Envelope;
            model.Error = postItemBase.Error;
            model.EstDelivery = postItemBase.EstDelivery;
            model.FastTrackPrice = postItemBase.FastTrackPrice;
            // FinalPageCount takes the current PageCount, while OriginalPageCount keeps the count
            // before any change.
            model.FinalPageCount = postItemBase.PageCount;
            model.InCode = postItemBase.InCode;
            model.InsertTypeCode = postItemBase.InsertTypeCode;
            model.InvoiceRef = postItemBase.InvoiceRef;
            model.IsFastTracked = postItemBase.IsFastTracked;
            model.OffelineInsertTag = postItemBase.OfflineInsertTag;
            model.OriginalPageCount = postItemBase.OriginalPageCount;
            model.OutCode = postItemBase.OutCode;
            model.PDFId = postItemBase.PDFId;
            model.PostagePrice = postItemBase.PostagePrice;
            model.PostCode = postItemBase.PostCode;
            model.PostRoomDropOff = postItemBase.PostRoomDropOff;
            model.PostTrayWaitingTimeMin = postItemBase.PostTrayWaitingTimeMin;
            model.PrintPrice = postItemBase.PrintPrice;
            model.ReCallDate = postItemBase.ReCallDate;
            // A null profile id stays null instead of becoming an empty string.
            model.RecalledByUserProfileId = postItemBase.RecalledByUserProfileId == null ? null : postItemBase.RecalledByUserProfileId.ToString();
            model.Recipient = postItemBase.Recipient;
            model.Reference = postItemBase.Reference;
            model.ReturnDate = postItemBase.ReturnDate;
            // The null-conditional chain gives a null end time when there are no ShateDetails.
            model.ShareEndTime = postItemBase?.ShateDetails?.EndDate;
            model.SSCDirect = postItemBase.SSCDirect;
            model.SSCResidue = postItemBase.SSCResidue;
            model.Tag = postItemBase.Tag;
            model.UniqueNumberReference = postItemBase.UniqueNumberReference;
            model.UpdatedDate = postItemBase.UpdatedDate;
            model.Weight = postItemBase.Weight;
            model.WorkflowAppliedTriggers = SetWorkflowAppliedTriggers(postItemBase);
            model.WorkflowAppliedActions = SetWorkflowAppliedActions(postItemBase);
            model.Status = SetStatusPostItem(postItemBase.StatusId);
            // These helpers read PostItemPostBatch, and for account data its UserProfile, without
            // null checks, so both must be present.
            model.AccountNumber = SetAccountNumber(postItemBase.PostItemPostBatch);
            model.Sender = SetuserId(postItemBase.PostItemPostBatch);
            model.Postage = SetClass(postItemBase.PostItemPostBatch, postItemBase.DestinationCode);
            model.IsTeamBox = SetIsTeamPostBox(postItemBase.PostItemPostBatch);
            model.DestinationCode = SetDestinationCode(postItemBase.DestinationCode);
            model.Print = SetPrint(postItemBase.PostItemPostBatch);
            model.UploadMethod = SetUploadMethod(postItemBase.PostItemPostBatch);
            model.SplitType = SetSplitType(postItemBase.PostItemPostBatch);
            // Runs one attachment query per item.
            model.AttachmentsAdded = SetAttachmentsAdded(postItemBase.Id);
            model.PrintFormat = SetPrintFormat(postItemBase.PostItemPostBatch);
            model.BatchId = SetBatchId(postItemBase);
            model.HandlingCharge = SetHandlingCharge(postItemBase.PostItemPostBatch);
            model.DreTag = postItemBase.HasDRE;
            // Only items in the Batched status with a BatchedDate get cost and margin values; for
            // all other items those fields stay at the model defaults.
            if (postItemBase.BatchStatusId == (int)Enums.PostItemBatchStatusTypes.Batched && postItemBase.BatchedDate.HasValue)
                {
                model.COGS_Paper = SetCogsPaper(postItemBase.BatchedDate.Value);
                model.COGS_Print = SetCogsPrint(postItemBase.BatchedDate.Value, postItemBase.PostItemPostBatch, postItemBase.PageCount);
                model.COGS_Envelope = SetCogsEnvelope(postItemBase.BatchedDate.Value, postItemBase.Envelope);
                model.COGS_BRE = SetCogsBRE(postItemBase.BatchedDate.Value, postItemBase.BreTag);
                model.COGS_DRE = SetCogsDRE(postItemBase.BatchedDate.Value, postItemBase.HasDRE);
                model.COGS_Postage = SetCogsPostage(postItemBase.BatchedDate.Value, (Enums.DestinationCode?)postItemBase.DestinationCode, postItemBase.Weight, postItemBase.PostItemPostBatch, postItemBase.Envelope);
                // Receives model.Envelope and the item's own HasDRE, the flag COGS_DRE uses.
                model.COGS_Total = SetCogsToTal(postItemBase.BatchedDate.Value, model.COGS_Postage, model.Envelope, postItemBase.BreTag, postItemBase.HasDRE, model.COGS_Print, model.COGS_Paper);
                // Margin depends on COGS_Total, so it is null whenever no rate row exists for the
                // batched day.
                model.MarginAmount = SetMarginAmount(model.COGS_Total, model.Cost);
                model.MarginPercent = SetMarginPercent(model.MarginAmount, model.Cost);
            }
            model.AccountName = SetAccountName(postItemBase.PostItemPostBatch);
            model.AccountOwner = SetAccountOwner(postItemBase.PostItemPostBatch);
            model.AccountType = SetAccountType(postItemBase.PostItemPostBatch);
            model.PlanName = SetPlanName(postItemBase.PostItemPostBatch);
            model.PlanAmount = SetPlanAmount(postItemBase.PostItemPostBatch);
            model.ExtractedCustomData = SetExtractedCustomData(postItemBase.Id);
            // A missing fee is reported as 0.
            model.FailDocumentFee = !postItemBase.FailDocumentFee.HasValue ? 0 : postItemBase.FailDocumentFee.Value;
            model.BatchedDate = postItemBase.BatchedDate;
            // Batch may be absent, which leaves BatchCode null.
            model.BatchCode = postItemBase.Batch?.BatchCode;
            model.ClearSendCertifiedDate = postItemBase.ClearSendCertifiedDate;
            model.RoyalMailHandoverDate = postItemBase.RoyalMailHandoverDate;
            return model;
        }

        /// <summary>
        /// A flat paper rate for the day, not scaled by page count; null when the day has no rate
        /// row.
        /// </summary>
        private decimal? SetCogsPaper(DateTime cogsDate)
        {
            var cogs = GetCogsForDate(cogsDate);

            return cogs?.PaperStandard;
        }

        /// <summary>
        /// Keys on cogsDate.Date, so batches at 10:30 and 17:45 on the same day share one lookup.
        /// The query window runs from midnight up to, but not including, the next midnight.
        /// </summary>
        private CurrentCogs GetCogsForDate(DateTime cogsDate)
        {
            if (!CurrentCogsDictionary.TryGetValue(cogsDate.Date, out var currentCogs))
            {
                var dateToDownload = cogsDate.Date;
                var dateToDownloadEnd = cogsDate.Date.AddDays(1);
                currentCogs = DbContext.CurrentCogs.FirstOrDefault(
                                x => x.CreatedDate >= dateToDownload
                                    && x.CreatedDate < dateToDownloadEnd);
                // A null result is cached too, and every COGS helper then returns null for that
                // day.
                CurrentCogsDictionary.Add(cogsDate.Date, currentCogs);
            }

            return currentCogs;
        }

        private string SetBatchId(PostItemBase postItem)
        {
            // Items in batches 12 and 15 give "12, 15"; an item with no batch links gives an empty
            // string.
            return string.Join(", ", postItem.PostItemBatches.Select(x => x.BatchId).ToList());
        }

        /// <summary>
        /// Checks OrganizationCashe first and loads and stores the organisation only on a miss, the
        /// same pattern the other organisation helpers use.
        /// </summary>
        private string SetAccountName(PostBatchBase postBatch)
        {
            var orgId = postBatch.UserProfile.OrganizationId;

            OrganizationCashe.TryGetValue(orgId, out var org);
            if (org == null)
            {
                org = DbContext.Organizations.FirstOrDefault(x => x.Id == orgId);
                OrganizationCashe.Add(orgId, org);
                return org.Name;
            }
            else
                return org.Name;
        }

        private string SetExtractedCustomData(int postItemId)
        {
            var extractedData = DbContext.PostItemExtractedData.Where(x => x.PostItemId == postItemId);
            if (extractedData == null)
            {
                return null;
            }

            // AsEnumerable runs the query so the strings are built in memory. Each row becomes
            // "FieldName, Value", and rows are joined with "; ". With no rows the result is an
            // empty string.
            return string.Join("; ", extractedData.AsEnumerable().Select(x => x.FieldName + ", " + x.Value).ToList());
        }

        private string SetAccountType(PostBatchBase postBatch)
        {

            var orgId = postBatch.UserProfile.OrganizationId;

            OrganizationCashe.TryGetValue(orgId, out var org);
            if (org == null)
            {
                org = DbContext.Organizations.FirstOrDefault(x => x.Id == orgId);
                OrganizationCashe.Add(orgId, org);
            }

            // Account type 1 maps to "Top up" and 2 to "Credit"; any other id returns null.
            switch (org.AccountTypeId)
            {
                case 1:
                    return "Top up";
                case 2:
                    return "Credit";
            }



            return null;
        }

        /// <summary>
        /// Margin as a share of Cost: a Cost of 2.00 with a margin of 0.50 gives 25. A zero Cost is
        /// reported as 100 instead of dividing by zero.
        /// </summary>
        private decimal? SetMarginPercent(decimal? marginAmount, decimal cost)
        {
            if (marginAmount != null)
            {
                return cost == 0 ? 100 : (marginAmount.Value / cost) * 100;
            }

            return null;
        }

        /// <summary>
        /// A Cost of 2.00 and a COGS total of 1.50 give 0.50; the result is negative when the costs
        /// exceed Cost.
        /// </summary>
        private decimal? SetMarginAmount(decimal? cogsTotal, decimal cost)
        {
            if (cogsTotal == null)
            {
                return null;
            }

            return cost - cogsTotal;
        }

        /// <summary>
        /// Adds paper, print, DRE, BRE, one envelope rate and postage. Missing paper, print or
        /// postage values add zero. The DRE, BRE and envelope rates are read with .Value, so the
        /// day's row must hold them whenever they apply. For example: paper 0.01, print 0.06, C5
        /// envelope 0.03 and postage 0.85 give 0.95.
        /// </summary>
        private decimal? SetCogsToTal(DateTime cogsDate, decimal? cogsPostage, string envelop, bool BreTag, bool hasDRE, decimal? printCost, decimal? cogsPaper)
        {
            var cogs = GetCogsForDate(cogsDate);

            if (cogs == null)
            {
                return null;
            }

            var totalCost = 0M;

            totalCost = cogsPaper.HasValue ? totalCost + cogsPaper.Value : totalCost;

            if (printCost != null)
            {
                totalCost += printCost.Value;
            }

            if (hasDRE)
            {
                totalCost += cogs.DRE.Value;
            }

            if (BreTag)
            {
                totalCost += cogs.BRE.Value;
            }

            // Only the exact string "C5" selects the C5 rate; any other value, including null,
            // uses the C4 rate.
            if (envelop == "C5")
            {
                totalCost += cogs.C5Envelope.Value;
            }

            else
            {
                totalCost += cogs.C4Envelope.Value;
            }

            totalCost += cogsPostage == null ? 0 : cogsPostage.Value;

            return totalCost;
        }

        /// <summary>
        /// Picks a postage rate by destination and weight band, and for domestic mail also by class
        /// and envelope. EU and rest-of-world items heavier than 760 fall through to null. Returns
        /// null when the day has no rate row.
        /// </summary>
        private decimal? SetCogsPostage(DateTime cogsDate, Enums.DestinationCode? destinationCode, decimal weight, PostBatchBase postBatch, string envelope)
        {

            var cogs = GetCogsForDate(cogsDate);

            if (cogs == null)
            {
                return null;
            }

            var isFirstClass = postBatch.IsFirstClass;


            if (destinationCode == Enums.DestinationCode.Eu)
            {
                if (weight <= 20)
                {
                    return cogs.EUR0To20g.Value;
                }
                else if (weight > 20 && weight <= 100)
                {
                    return cogs.EUR21To100g.Value;
                }
                else if (weight > 100 && weight <= 260)
                {
                    return cogs.EURLL100To260g.Value;
                }
                else if (weight > 260 && weight <= 500)
                {
                    return cogs.EURLL260To500g.Value;
                }
                else if (weight > 500 && weight <= 760)
                {
                    return cogs.EURLL500To760g.Value;
                }

            }
            else if (destinationCode == Enums.DestinationCode.International)
            {
                if (weight <= 20)
                {
                    return cogs.RoW0To20g.Value;
                }
                else if (weight > 20 && weight <= 100)
                {
                    return cogs.RoW21To100g.Value;
                }
                else if (weight > 100 && weight <= 260)
                {
                    return cogs.RoWLL100To260g.Value;
                }
                else if (weight > 260 && weight <= 500)
                {
                    return cogs.RoWLL260To500g.Value;
                }
                else if (weight > 500 && weight <= 760)
                {
                    return cogs.RoWLL500To760g.Value;
                }
                else if (weight <= 760)
                {
                    return cogs.RoWLL500To760g.Value;
                }
            }
            else if (destinationCode == Enums.DestinationCode.Local || destinationCode == Enums.DestinationCode.UKV || destinationCode == null)
            {
                if (weight <= 100 && isFirstClass)
                {
                    if (envelope == "C5")
                    {
                        return cogs.FirstClass0To100g.Value;
                    }
                    else
                    {
                        return cogs.FirstClassLL0To100g.Value;
                    }
                }
                else if (weight <= 100 && !isFirstClass)
                {
                    if (envelope == "C5")
                    {
                        return cogs.SecondClass0To100g.Value;
                    }
                    else
                    {
                        return cogs.SecondClassLL0To100g.Value;
                    }
                }
                else if (weight > 100 && weight <= 250)
                {
                    if (isFirstClass)
                    {
                        return cogs.FirstClassLL101To250g.Value;
                    }
                    else
                    {
                        return cogs.SecondClassLL101To250g.Value;
                    }
                }
                else if (weight > 250 && weight <= 500)
                {
                    if (isFirstClass)
                    {
                        return cogs.FirstClassLL251To500g.Value;
                    }
                    else
                    {
                        return cogs.SecondClassLL251To500g.Value;
                    }
                }
                else if (weight > 500 && weight <= 750)
                {
                    if (isFirstClass)
                    {
                        return cogs.FirstClassLL501To750g.Value;
                    }
                    else
                    {
                        return cogs.SecondClassLL501To750g.Value;
                    }
                }
            }
            else
            {
                // Destination codes other than EU, International, Local and UKV have no postage
                // rate.
                return null;
            }



            // Reached when the weight is above the top band for its destination.
            return null;

        }

        /// <summary>
        /// Requires the organisation to have a package with a spec and a ManualHandlingFee. Calling
        /// .Value on a null result throws InvalidOperationException instead of returning null.
        /// </summary>
        private decimal SetHandlingCharge(PostBatchBase postBatch)
        {

            var orgId = postBatch.UserProfile.OrganizationId;

            OrganizationCashe.TryGetValue(orgId, out var org);
            if (org == null)
            {
                org = DbContext.Organizations.FirstOrDefault(x => x.Id == orgId);
                OrganizationCashe.Add(orgId, org);
            }
            return (org.Package?.PackageSpec?.ManualHandlingFee).Value;
        }

        /// <summary>
        /// Same requirement as the handling charge, here for MonthlyAccountFee.
        /// </summary>
        private decimal SetPlanAmount(PostBatchBase postBatch)
        {
            var orgId = postBatch.UserProfile.OrganizationId;

            OrganizationCashe.TryGetValue(orgId, out var org);
            if (org == null)
            {
                org = DbContext.Organizations.FirstOrDefault(x => x.Id == orgId);
                OrganizationCashe.Add(orgId, org);
            }
            return (org.Package?.PackageSpec?.MonthlyAccountFee).Value;
        }

        /// <summary>
        /// Reads Package.Name directly, so the organisation must have a package.
        /// </summary>
        private string SetPlanName(PostBatchBase postBatch)
        {
            var orgId = postBatch.UserProfile.OrganizationId;

            OrganizationCashe.TryGetValue(orgId, out var org);
            if (org == null)
            {
                org = DbContext.Organizations.FirstOrDefault(x => x.Id == orgId);
                OrganizationCashe.Add(orgId, org);
            }
            return org.Package.Name;
        }

        /// <summary>
        /// A null or empty AccountOwner falls back to the fixed default name below.
        /// </summary>
        private string SetAccountOwner(PostBatchBase postBatch)
        {
            var orgId = postBatch.UserProfile.OrganizationId;
            OrganizationCashe.TryGetValue(orgId, out var org);
            if (org == null)
            {
                org = DbContext.Organizations.FirstOrDefault(x => x.Id == orgId);
                OrganizationCashe.Add(orgId, org);
            }
            if (org.AccountOwner == null || org.AccountOwner == string.Empty)
            {
                return "Elnolix";
            }
            return org.AccountOwner;
        }

        /// <summary>
        /// Zero when the item has no DRE; otherwise the day's DRE rate, which may itself be null.
        /// </summary>
        private decimal? SetCogsDRE(DateTime cogsDate, bool dreTag)
        {
            var cogs = GetCogsForDate(cogsDate);

            if (cogs == null)
            {
                return null;
            }

            return !dreTag ? 0.00m : cogs.DRE;
        }

        /// <summary>
        /// Zero when the item has no BRE tag; otherwise the day's BRE rate, which may be null.
        /// </summary>
        private decimal? SetCogsBRE(DateTime cogsDate, bool breTag)
        {
            var cogs = GetCogsForDate(cogsDate);
            if (cogs == null)
            {
                return null;
            }

            return !breTag ? 0.00m : cogs.BRE;
        }

        /// <summary>
        /// The match on "C5" is exact and case-sensitive, in line with SetCogsToTal, so both pick
        /// the same envelope rate.
        /// </summary>
        private decimal? SetCogsEnvelope(DateTime cogsDate, string envelope)
        {
            var cogs = GetCogsForDate(cogsDate);

            if (cogs == null)
            {
                return null;
            }

            return envelope == "C5" ? cogs.C5Envelope.Value : cogs.C4Envelope.Value;
        }

        /// <summary>
        /// Page count times the per-page rate, black or colour according to the batch flag. Four
        /// black pages at 0.02 give 0.08, and a null page count gives 0.
        /// </summary>
        private decimal? SetCogsPrint(DateTime cogsDate, PostBatchBase postBatch, int? pageCount)
        {
            var cogs = GetCogsForDate(cogsDate);

            if (cogs == null)
            {
                return null;
            }

            var pages = pageCount == null ? 0 : pageCount;
            var isColour = postBatch.IsColour;

            return pages.Value * (!isColour ? cogs.PrintingBlack.Value : cogs.PrintingColour.Value);
        }

        private string SetPrintFormat(PostBatchBase postBatch)
        {
            return postBatch.IsSimplex ? "Single-sided" : "Double-sided";
        }

        /// <summary>
        /// Maps status ids 0 to 9 to labels; a null or unknown id gives an empty string.
        /// </summary>
        private string SetStatus(int? statusId)
        {
            if (statusId == null)
            {
                return "";
            }

            switch (statusId)
            {
                case 0:
                    return "All Items";
                case 1:
                    return "Post tray";
                case 2:
                    return "Post room";
                case 3:
                    return "Post van";
                case 4:
                    return "Post man";
                case 5:
                    return "Posted";
                case 6:
                    return "Failed";
                case 7:
                    return "Returned";
                case 8:
                    return "Awaiting approval";
                case 9:
                    return "Processing";
                default:
                    return "";
            }

        }

        /// <summary>
        /// Passes a non-null id, so only an unknown value can produce the empty string.
        /// </summary>
        private string SetStatusPostItem(int statusId)
        {
            return SetStatus(statusId);
        }

        /// <summary>
        /// Trigger names are joined with ", " both within and across rules. Rules with triggers [A,
        /// B] and [C] give "A, B, C". No rules give an empty string.
        /// </summary>
        private string SetWorkflowAppliedTriggers(PostItemBase postItem)
        {
            var rules = postItem.DocumentRules;
            var result = string.Join(", ", rules.Select(x => string.Join(", ", x.TriggerConditions.Select(y => y.Trigger.Name))).ToList());
            return result;
        }

        /// <summary>
        /// Unlike the triggers, this returns null rather than an empty string when there are no
        /// rules.
        /// </summary>
        private string SetWorkflowAppliedActions(PostItemBase postItem)
        {
            var rules = postItem.DocumentRules;
            if (rules != null && rules.Count > 0)
            {
                return string.Join(", ", rules.Select(x => x.RuleCode).ToList());
            }
            return null;
        }

        /// <summary>
        /// First class takes precedence whatever the destination. Otherwise EU or International
        /// gives "INT", and anything else, including a missing destination, gives "2nd".
        /// </summary>
        private string SetClass(PostBatchBase postBatch, Enums.DestinationCode? destinationCode)
        {
            var firstClass = postBatch.IsFirstClass;

            if (firstClass)
            {
                return "1st";
            }
            else if (!firstClass && destinationCode.HasValue && (destinationCode.Value == Enums.DestinationCode.Eu || destinationCode.Value == Enums.DestinationCode.International))
            {
                return "INT";
            }
            else
            {
                return "2nd";
            }
        }

        /// <summary>
        /// Reads the Organization navigation property directly rather than OrganizationCashe.
        /// </summary>
        private string SetAccountNumber(PostBatchBase postBatch)
        {
            return postBatch.UserProfile.Organization.AccountNumber;
        }

        /// <summary>
        /// The batch owner's email is what fills the model's Sender field.
        /// </summary>
        private string SetuserId(PostBatchBase postBatch)
        {
            return postBatch.UserProfile.Email;
        }

        /// <summary>
        /// A single attachment row is enough to report true.
        /// </summary>
        private bool SetAttachmentsAdded(int postItemId)
        {
            var attachment = DbContext.PostItemAttachments.FirstOrDefault(x => x.PostItemId == postItemId);

            if (attachment != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Splitting by keyword takes precedence when both split flags are set.
        /// </summary>
        private string SetSplitType(PostBatchBase postBatch)
        {
            if (postBatch.IsSplittedByKeyword)
            {
                return "SplitByKeyword";
            }
            else if (postBatch.IsSplittedByPage)
            {
                return "SplitByPage";
            }
            else
            {
                return "NoSplit";
            }
        }

        /// <summary>
        /// Upload method codes 1 to 4 map to labels; any other value returns null.
        /// </summary>
        private string SetUploadMethod(PostBatchBase postBatch)
        {
            var uploadMethod = postBatch.UploadMethod;
            switch (uploadMethod)
            {
                case 1:
                    return "Postbox Cloud";
                case 2:
                    return "Postbox For Windows";
                case 3:
                    return "Postbox Print";
                case 4:
                    return "Postbox Connect";
            }

            return null;

        }

        private string SetPrint(PostBatchBase postBatch)
        {
            var isColoured = postBatch.IsColour;

            if (isColoured)
            {
                return "Colour";
            }
            else
            {
                return "Black";
            }
        }

        /// <summary>
        /// Maps each known destination to its short code; null or an unrecognised code gives null.
        /// </summary>
        private string SetDestinationCode(Enums.DestinationCode? destinationCode)
        {
            if (destinationCode == null)
            {
                return null;
            }
            else if (destinationCode.Value == Enums.DestinationCode.Local)
            {
                return "LOC";
            }
            else if (destinationCode.Value == Enums.DestinationCode.Eu)
            {
                return "EUR";
            }
            else if (destinationCode.Value == Enums.DestinationCode.International)
            {
                return "ROW";
            }
            else if (destinationCode.Value == Enums.DestinationCode.UKV)
            {
                return "UKV";
            }

            return null;
        }

        /// <summary>
        /// Returns false when no post box matches the batch's PostBoxId; otherwise returns that
        /// box's IsTeamBox flag.
        /// </summary>
        private bool SetIsTeamPostBox(PostBatchBase postBatch)
        {
            var postBoxId = postBatch.PostBoxId;

            var postbox = DbContext.PostBoxes.FirstOrDefault(x => x.Id == postBoxId);

            if (postbox == null)
            {
                return false;
            }

            return DbContext.PostBoxes.FirstOrDefault(x => x.Id == postBoxId).IsTeamBox;
        }
    }
}
