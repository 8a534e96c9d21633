/*
 * Runs a batch's document rules against one posted file and gathers their effects into a single
 * RuleProcessResult. ProcessRules picks the rules (passed in, or loaded for the batch) and tests
 * each rule's trigger conditions through CheckTriggerCondition and GetTrigger. For each rule that
 * passes, it hands every action to ApplyDocumentRule, which builds RuleSettings and runs the rule
 * process the factory returns for the action's type. Attachment files are downloaded from S3 to a
 * local folder for the run and deleted afterwards. The bucket and account folder for a rule are
 * kept on the shared PostItemProcessInfo only while that rule is processed. OverrideBatchSettings
 * and OverrideEnvelopeSettings then copy the result's print and zone choices onto the batch and
 * envelope.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using ElnoLix.BL.Factories;
using ElnoLix.BL.Loggers;
using ElnoLix.BL.Managers.API.PostRules.TriggerConditions;
using ElnoLix.BL.Model;
using ElnoLix.BL.Workflows.Domain;
using ElnoLix.DL.Entities;
using ElnoLix.PDF;
using ElnoLix.Utilities.Enums;

namespace ElnoLix.BL.Managers.API
{
    public class PostRulesManager : BaseManager
    {
        /// <summary>
        /// Bucket that holds rule attachment files, read from the AmazonBucketNameDocumentRuleFiles
        /// app setting when the manager is built; it is the bucket for plain attachments and is
        /// also set as the per-rule text bucket in ProcessRules.
        /// </summary>
        private readonly string amazonBucketName = System.Configuration.ConfigurationManager.AppSettings["AmazonBucketNameDocumentRuleFiles"];
        private DocumentRuleManager ruleManager;
        private UserProfileManager userManager;
        private S3StorageManager s3StorageManager;
        private NLogLogger logger;
        private readonly IPDFActions pdfManipulator;
        private readonly RuleProcessFactory ruleProcessFactory;

        public PostRulesManager()
        {
            userManager = new UserProfileManager();
            s3StorageManager = new S3StorageManager();
            // The rule manager is given the same user and S3 managers this class uses, so rule
            // loading and file downloads go through shared instances.
            ruleManager = new DocumentRuleManager(userManager, s3StorageManager);
            
            ruleProcessFactory = new RuleProcessFactory();
            pdfManipulator = new PdfManipulator();
            logger = new NLogLogger("rule_log");
        }
        
        /// <summary>
        /// Only actions whose rule process type is assignable to T run, but matched rules have
        /// their ids recorded whatever T is. When filePath is null, trigger checks still run and
        /// matching ids are collected, but no action is applied.
        /// </summary>
        public RuleProcessResult ProcessRules<T>(string filePath, PostBatch batch, PostItemProcessInfo info,
            IEnumerable<DocumentRuleModel> documentRules) where T:class
        {
            RuleProcessResult result = new RuleProcessResult();
            result.RuleIds = new List<int>();
            List<DocumentRuleModel> rules;

            // Rules passed by the caller take precedence; a null or empty sequence means they are
            // loaded for the batch instead.
            if (documentRules == null || !documentRules.Any())
            {
                try
                {
                    rules = ruleManager.GetDocumentRules(batch);
                }
                catch (Exception ex)
                {
                    // A failed load is logged and tried once more; if the second call throws too,
                    // the exception leaves this method.
                    logger.LogError("Error getting rules for document: ", ex);
                    rules = ruleManager.GetDocumentRules(batch);
                }
            }
            else
            {
                rules = documentRules.ToList();
            }

            logger.LogInfo(string.Format("Got {0} rules.", rules.Count()));

            // Items created from a data item run no rules, so the result has an empty RuleIds
            // list; the rules are still loaded and counted in the log above.
            if (info.CreatedFromDataItem.HasValue && info.CreatedFromDataItem.Value)
            {
                rules = new List<DocumentRuleModel>();
            }

            foreach (var rule in rules)
            {
                // The bucket and the organization's account number folder are set before the
                // triggers run, so the checks and the attachment-list path can read them. They are
                // cleared on both exits below, so they do not carry over into the next rule.
                info.UseTextRuleBucket = amazonBucketName;
                info.UseTextRuleFolder = rule.Organization.AccountNumber;
                bool and = rule.LogicalOperator == LogicalOperators.AND;
                bool or = rule.LogicalOperator == LogicalOperators.OR;
                // check starts at the AND value, so a rule with no trigger conditions passes when
                // it is AND and fails when it is OR or any other operator.
                bool check = rule.LogicalOperator == LogicalOperators.AND;

                foreach (var triggerCondition in rule.TriggerConditions)
                {
                    // An AND rule stops at the first false condition and an OR rule at the first
                    // true one. For example, OR with conditions false, true, false stops after the
                    // second with check true. With any other operator every condition runs and
                    // only the last one decides.
                    check = CheckTriggerCondition(rule, triggerCondition, batch, info);

                    if (and && !check)
                    {
                        break;
                    }

                    if (or && check)
                    {
                        break;
                    }
                }

                if (!check)
                {
                    info.UseTextRuleFolder = null;
                    info.UseTextRuleBucket = null;
                    continue;
                }
                
                if (filePath != null)
                {
                    foreach (var action in rule.Actions)
                    {
                        // Each action receives the result returned by the previous one, so the
                        // effects of all actions of all matched rules build up in one object.
                        result = ApplyDocumentRule<T>(filePath, action, batch, info, result);
                    }
                }
             

                result.RuleIds.Add(rule.Id);

                info.UseTextRuleFolder = null;
                info.UseTextRuleBucket = null;
            }
            
            return result;
        }
        
        /// <summary>
        /// UseTextRule is true only on the recursive calls for attachment-list entries; it makes
        /// the file come from the rule's bucket and account folder instead of the configured bucket
        /// root.
        /// </summary>
        private RuleProcessResult ApplyDocumentRule<T>(string filePath, RuleActionModel action, PostBatch batch, PostItemProcessInfo info, RuleProcessResult previousResult, bool UseTextRule = false) where T:class    
        {
            var rule = ruleProcessFactory.GetRuleProcess(action.RuleTypeId);

            // An unknown rule type is logged and skipped, and the incoming result is returned
            // unchanged.
            if (rule == null)
            {
                logger.LogError(string.Format("Can't find matching rule for rule type {0}. Rule ID is {1}, Batch ID {2}", action.RuleTypeId, action.Id, batch.Id));
                return previousResult;
            }

            if (!typeof(T).IsAssignableFrom(rule.GetType()))
            {
                return previousResult;
            }
            
            var result = previousResult;
            
            // An attachment-list action expands into one recursive run per file named in the PDF
            // box. The action object itself is rewritten to PostAttachment with each file name, so
            // after the loop it keeps the last file's name and type. With no matching files
            // nothing runs and the incoming result is returned.
            if (action.AttachmentAction == AttachmentActionTypes.PostAttachmentList)
            {
                var files = GetAttachmentList(filePath, action, info.UseTextRuleBucket, info.UseTextRuleFolder);
                
                foreach (var file in files)
                {
                    action.AttachmentAction = AttachmentActionTypes.PostAttachment;
                    action.AttachmentName = file;
                    result = ApplyDocumentRule<T>(filePath, action, batch, info, result, true);
                }
                
                // The incoming result's RuleIds list is put back onto whatever object the nested
                // runs produced.
                result.RuleIds = previousResult.RuleIds;
                
                return result;
            }

            // Stays empty when there is no attachment name, which also tells the cleanup below
            // that there is no local copy to delete.
            var file2 = string.Empty;

            if (UseTextRule)
            {
                file2 = GetFile(info.UseTextRuleBucket + "/" + info.UseTextRuleFolder, action.AttachmentName, info.ProcessingFolder);
            }
            else if (action.AttachmentName != null)
            {
                file2 = GetFile(amazonBucketName, action.AttachmentName, info.ProcessingFolder);
            }
            // The settings combine the batch's colour and duplex flags, the downloaded attachment
            // path, the posted file path, the envelope's address zones, and the action's
            // placement, text and matching fields; action coordinates are converted to decimal
            // here.
            var settings =
                new RuleSettings(batch.IsColour, batch.IsDuplex, file2, filePath)
                {
                    PostedDocumentMustZoneHeight = info.Envelope.AddressConfiguration.MustZoneHeight,
                    PostedDocumentMustZoneWidth = info.Envelope.AddressConfiguration.MustZoneWidth,
                    PostedDocumentMustZoneX = info.Envelope.AddressConfiguration.MustZoneX,
                    PostedDocumentMustZoneY = info.Envelope.AddressConfiguration.MustZoneY,
                    PostedDocumentWatchZoneHeight = info.Envelope.AddressConfiguration.WatchZoneHeight,
                    PostedDocumentWatchZoneWidth = info.Envelope.AddressConfiguration.WatchZoneWidth,
                    PostedDocumentWatchZoneX = info.Envelope.AddressConfiguration.WatchZoneX,
                    PostedDocumentWatchZoneY = info.Envelope.AddressConfiguration.WatchZoneY,
                    PostedDocumentWhiteZoneHeight = info.Envelope.AddressConfiguration.WhiteZoneHeight,
                    PostedDocumentWhiteZoneWidth = info.Envelope.AddressConfiguration.WhiteZoneWidth,
                    PostedDocumentWhiteZoneX = info.Envelope.AddressConfiguration.WhiteZoneX,
                    PostedDocumentWhiteZoneY = info.Envelope.AddressConfiguration.WhiteZoneY,
                    ApplyToPages = action.Page,
                    StampText = action.Text,
                    StampTextFont = action.Font,
                    StampTextSize = action.FontSize,
                    StampTextColor = action.FontColor,
                    StampTextAlign = (int)action.FontAlignment,
                    X = (decimal)action.X,
                    Y = (decimal)action.Y,
                    Width = (decimal)action.Width,
                    Height = (decimal)action.Height,
                    AttachmentWeight = action.Weight,
                    InsertTypeCode = action.InsertTypeCode,
                    PostTrayWaitingTimeMin = action.PostTrayWaitingTimeMin,
                    CustomOuterName = action.CustomOuterName,
                    CustomFieldName = action.CustomFieldName,
                    PostItemId = info.PostItemId,
                    FileName = info.FileName,
                    MatchAndMergeType = action.MatchAndMergeType,
                    SecondoryDocumentMatcherX = action.SecondoryDocumentMatcherX,
                    SecondoryDocumentMatcherY = action.SecondoryDocumentMatcherY,
                    SecondoryDocumentMatcherHeight = action.SecondoryDocumentMatcherHeight,
                    SecondoryDocumentMatcherWidth = action.SecondoryDocumentMatcherWidth,
                    SecondoryDocumentIdentfierX = action.SecondoryDocumentIdentfierX,
                    SecondoryDocumentIdentfierY = action.SecondoryDocumentIdentfierY,
                    SecondoryDocumentIdentfierHeight = action.SecondoryDocumentIdentfierHeight,
                    SecondoryDocumentIdentfierWidth = action.SecondoryDocumentIdentfierWidth,
                    DocumentSubmission = info.DocumentSubmission,
                    OriginalFileName = info.OriginalFileName,
                    RuleId = info.RuleId,
                    PageSecondaryDocumentMatcher = action.PageSecondaryDocumentMatcher,
                    PageSecondaryDocumentIdentifier = action.PageSecondaryDocumentIdentifier,
                    PostBatch = batch
                };

            // The rule process may return a new result object, so the accumulated RuleIds list
            // from the incoming result is restored on it next.
            result = rule.Run(settings, result);

            result.RuleIds = previousResult.RuleIds;

            // Errors and warnings are only logged; processing continues with later actions and
            // rules.
            if (result.HasError)
            {
                logger.LogError(
                    string.Format("Rule {0}({1} - {2}) returned an error for batch id {3}.\r\n{4}.",
                        action.DocumentRuleType.Name, action.DocumentRuleType.Id, action.RuleTypeId, batch.Id,
                        result.ErrorDescription));
            }
            else
            {
                logger.LogInfo(string.Format("Rule  {0}({1} - {2}) ran succesfully for batch id {3}", action.DocumentRuleType.Name, action.DocumentRuleType.Id,
                        action.RuleTypeId, batch.Id));
            }
                
            if (!string.IsNullOrWhiteSpace(result.Warning))
            {
                logger.LogInfo("Warning: " + result.Warning);
            }

            // The downloaded attachment is removed after the run; a failed delete is logged and
            // swallowed so it does not affect the result.
            if (file2 != string.Empty)
            {
                try
                {
                    File.Delete(file2);
                }
                catch
                {
                    logger.LogError("Cannot delete file: " + file2);
                }
            }
            return result;
        }

        /// <summary>
        /// Reads text from the box at the action's X, Y, Width and Height on the action's page
        /// (page 1 when unset) and returns every file in the bucket folder whose name appears in
        /// that text. A page count error, a non-numeric page, a page outside 1..pageCount or empty
        /// box text each give an empty list.
        /// </summary>
        private IList<string> GetAttachmentList(string sourcePath, RuleActionModel action, string useTextRuleBucket, string useTextRuleFolder)
        {
            string error;
            var pageCount = this.pdfManipulator.GetPageCount(sourcePath, out error);
            var result = new List<string>();

            if (!string.IsNullOrEmpty(error))
            {
                return result;
            }

            if (!int.TryParse(action.Page ?? "1", out int page))
            {
                return result;
            }

            if (page <= 0 || page > pageCount)
            {
                return result;
            }

            var boxText = this.pdfManipulator.GetBox(sourcePath, page, action.X, action.Y, action.Width, action.Height);

            if (string.IsNullOrEmpty(boxText))
            {
                return result;
            }

            var availableFiles = this.s3StorageManager.GetFilesInBucket(useTextRuleBucket, useTextRuleFolder);

            foreach (var availableFile in availableFiles)
            {
                // Matching is a case-sensitive substring test on the name without its folder. For
                // example, box text "enclose terms.pdf" matches a stored "ACC1/terms.pdf", and the
                // full stored path is what gets added.
                if (boxText.Contains(Path.GetFileName(availableFile)))
                {
                    result.Add(availableFile);
                }
            }
            return result;
        }

        /// <summary>
        /// Downloads an attachment into a DocumentRuleFiles folder under the processing folder,
        /// creating the folder if needed, under a new GUID-based name so that separate downloads do
        /// not collide. Returns the local path, or an empty string when there is no attachment
        /// name.
        /// </summary>
        private string GetFile(string bucket, string attachmentName, string processingFolder)
        {
            if (string.IsNullOrEmpty(attachmentName))
            {
                return string.Empty;
            }

            var patch = Path.Combine(processingFolder, "~/DocumentRuleFiles");
            if (!Directory.Exists(patch))
            {
                Directory.CreateDirectory(patch);
            }
            var fileName = attachmentName;
            var localFileName = Guid.NewGuid().ToString() + "." + Path.GetExtension(fileName);
            var filePath = Path.Combine(patch, localFileName);
            // The storage manager's GetFile result is used as the download address for WebClient;
            // a failed download throws out of this method and out of the rule run.
            var file = s3StorageManager.GetFile(fileName, bucket);
            using (WebClient client = new WebClient())
            {
                client.DownloadFile(file, filePath);
            }
            return filePath;
        }

        /// <summary>
        /// Applies each print choice the rules set (null leaves it untouched) and keeps each pair
        /// of opposite flags consistent. Checks run in order, so the later member of a pair wins a
        /// conflict. For example, with Duplex and Simplex both true on a simplex batch, the first
        /// step sets duplex; the second then sees IsSimplex false, sets it true and clears duplex.
        /// The batch is changed in place and also returned.
        /// </summary>
        public PostBatch OverrideBatchSettings(PostBatch batch, RuleProcessResult ruleResult)
        {
            if (ruleResult.Duplex.HasValue && batch.IsDuplex != ruleResult.Duplex.Value)
            {
                this.logger.LogInfo($"Setting double-sided to {ruleResult.Duplex} for batch {batch.Id}");
                batch.IsDuplex = ruleResult.Duplex.Value;
                batch.IsSimplex = !batch.IsDuplex;
            }

            if (ruleResult.Simplex.HasValue && batch.IsSimplex != ruleResult.Simplex.Value)
            {
                this.logger.LogInfo($"Setting Single-sided to {ruleResult.Simplex} for batch {batch.Id}");
                batch.IsSimplex = ruleResult.Simplex.Value;
                batch.IsDuplex = !batch.IsSimplex;
            }

            if (ruleResult.Color.HasValue && batch.IsColour != ruleResult.Color.Value)
            {
                this.logger.LogInfo($"Setting Colour to {ruleResult.Color} for batch {batch.Id}");
                batch.IsColour = ruleResult.Color.Value;
                batch.IsMono = !batch.IsColour;
            }

            if (ruleResult.Mono.HasValue && batch.IsMono != ruleResult.Mono.Value)
            {
                this.logger.LogInfo($"Setting Mono to {ruleResult.Mono} for batch {batch.Id}");
                batch.IsMono = ruleResult.Mono.Value;
                batch.IsColour = !batch.IsMono;
            }

            if (ruleResult.FirstClass.HasValue && batch.IsFirstClass != ruleResult.FirstClass.Value)
            {
                this.logger.LogInfo($"Setting FirstClass to {ruleResult.FirstClass} for batch {batch.Id}");
                batch.IsFirstClass = ruleResult.FirstClass.Value;
                batch.IsSecondClass = !batch.IsFirstClass;
            }

            if (ruleResult.SecondClass.HasValue && batch.IsSecondClass != ruleResult.SecondClass.Value)
            {
                this.logger.LogInfo($"Setting SecondClass to {ruleResult.SecondClass} for batch {batch.Id}");
                batch.IsSecondClass = ruleResult.SecondClass.Value;
                batch.IsFirstClass = !batch.IsSecondClass;
            }

            return batch;
        }

        /// <summary>
        /// Replaces the envelope's watch zone and white zone with the rule result's rectangles
        /// where they are set, converting each value to float. The must zone is left as it is, and
        /// the envelope is changed in place.
        /// </summary>
        public EnvelopeModel OverrideEnvelopeSettings(EnvelopeModel envelope, RuleProcessResult ruleResult, PostBatch batch)
        {
            if (ruleResult.Watchzone != null)
            {
                this.logger.LogInfo($"Overriding watchzone for batch {batch.Id}");
                envelope.AddressConfiguration.WatchZoneX = (float)ruleResult.Watchzone.X;
                envelope.AddressConfiguration.WatchZoneY = (float)ruleResult.Watchzone.Y;
                envelope.AddressConfiguration.WatchZoneWidth = (float)ruleResult.Watchzone.Width;
                envelope.AddressConfiguration.WatchZoneHeight = (float)ruleResult.Watchzone.Height;
            }

            if (ruleResult.Whitezone != null)
            {
                this.logger.LogInfo($"Overriding whitezone for batch {batch.Id}");
                envelope.AddressConfiguration.WhiteZoneX = (float)ruleResult.Whitezone.X;
                envelope.AddressConfiguration.WhiteZoneY = (float)ruleResult.Whitezone.Y;
                envelope.AddressConfiguration.WhiteZoneWidth = (float)ruleResult.Whitezone.Width;
                envelope.AddressConfiguration.WhiteZoneHeight = (float)ruleResult.Whitezone.Height;
            }

            return envelope;
        }

        /// <summary>
        /// An unknown trigger id is logged and counts as not met, so it fails an AND rule and an OR
        /// rule moves on to its next condition.
        /// </summary>
        private bool CheckTriggerCondition(DocumentRuleModel rule, TriggerConditionModel triggerCondition, PostBatch batch, PostItemProcessInfo info)
        {
            var checker = GetTrigger(triggerCondition.TriggerId);

            if (checker == null)
            {
                this.logger.LogError($"Can't find matching trigger check for rule '{rule.RuleCode}' ({rule.Id}), condition '{triggerCondition.Trigger.Name}' ({triggerCondition.TriggerId}) for file '{info.FileName}' in batch {batch.Id}");
                return false;
            }

            bool filter = true;

            filter = checker.Check(triggerCondition, info);

            if (filter)
            {
                this.logger.LogInfo($"Trigger check for rule '{rule.RuleCode}' ({rule.Id}), condition '{triggerCondition.Trigger.Name}' ({triggerCondition.TriggerId}) ran succesfully for file '{info.FileName}' in batch {batch.Id}");
            }

            return filter;
        }

        /// <summary>
        /// Maps the stored trigger id to a checker; ids 5 to 7 share one metadata checker class,
        /// each told which PDF metadata field to read. A new checker is built on every call, and
        /// ids outside 1 to 8 return null.
        /// </summary>
        private IDocumentTriggerCheck GetTrigger(int triggerType)
        {
            switch (triggerType)
            {
                case 1:
                    return new PBIDCheck();
                case 2:
                    return new OriginalFileNameCheck();
                case 3:
                    return new DateCheck();
                case 4:
                    return new TimeCheck();
                case 5:
                    return new MetaDataCheck(pdfManipulator, "Title");
                case 6:
                    return new MetaDataCheck(pdfManipulator, "Subject");
                case 7:
                    return new MetaDataCheck(pdfManipulator, "Author");
                case 8:
                    return new SpecificTextCheck(pdfManipulator);
                default:
                    return null;
            }
        }
    }
}
