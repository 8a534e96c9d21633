/*
 * Prepares a document for match-and-merge. Every run flags the result, but only the SecondaryFirst
 * type does more. It checks an identifier zone to decide which kind of data item this is, uploads
 * the PDF to S3 under a new name and creates the data item. It then stores text from a match zone
 * as extracted rows linked to that item. The same decision picks which zone is read and how the
 * rows' fields are named.
 */
using ElnoLix.BL.Managers;
using ElnoLix.BL.Model;
using ElnoLix.BL.Workflows.Domain;
using ElnoLix.DL.Entities;
using ElnoLix.PDF;
using ElnoLix.Utilities.Enums;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace ElnoLix.BL.Workflows
{
    public class MatchAndMerge : PreProcessingRuleBase
    {
        private readonly PdfManipulator pdfManipulator;
        private readonly PostItemExtractedDataManager postItemExtractedDataManager;
        private readonly PostManager postManager;
        private readonly DataItemManager dataItemManager;
        /// <summary>
        /// Read from application settings when the rule object is created and used as the bucket
        /// for every upload by this instance.
        /// </summary>
        private readonly string AmazonBucketName = System.Configuration.ConfigurationManager.AppSettings["AmazonBucketName"];
        private readonly S3StorageManager s3StorageManager;

        public MatchAndMerge()
        {
            pdfManipulator = new PdfManipulator();
            postItemExtractedDataManager = new PostItemExtractedDataManager();
            postManager = new PostManager();
            dataItemManager = new DataItemManager();
            s3StorageManager = new S3StorageManager();
        }

        public override RuleProcessResult Run(RuleSettings settings, RuleProcessResult previousResult)
        {
            // Set before any branch, so every match-and-merge run is flagged even when the type is
            // not SecondaryFirst.
            previousResult.IsForMatchAndMerging = true;
            // Stays false unless an identifier page contains StampText; once true it is never
            // reset within the run.
            bool hasNoLinkedPrimaryDocument = false;

            if (settings.MatchAndMergeType == MatchAndMergeTypes.SecondaryFirst)
            {

                // for secondary documents
                List<int> secondaryPages = pdfManipulator.GetPagesFromSetting(settings.SourcePath, settings.PageSecondaryDocumentIdentifier, settings.IsDuplex);


                // Every identifier page is checked, and a single hit on any page is enough.
                foreach (var page in secondaryPages)
                {
                    string secondaryExtractedValue = pdfManipulator.GetTextFromPage(settings.SourcePath, (float)settings.SecondoryDocumentIdentfierX, (float)settings.SecondoryDocumentIdentfierY, (float)settings.SecondoryDocumentIdentfierWidth, (float)settings.SecondoryDocumentIdentfierHeight, page)?.Trim();

                    // StampText must not be null here, since string.Contains throws on a null
                    // argument; the match is case-sensitive and ordinal.
                    if (!string.IsNullOrWhiteSpace(secondaryExtractedValue) && secondaryExtractedValue.Contains(settings.StampText))
                    {
                        hasNoLinkedPrimaryDocument = true;
                    }
                }

                // A fresh GUID name gives each upload its own key: a 36-character GUID followed by
                // ".pdf".
                string fileName = Guid.NewGuid().ToString() + ".pdf";
                s3StorageManager.Store(settings.SourcePath, fileName, AmazonBucketName);
                
                // The flag picks the item type: a hit gives SecondaryWithoutPrimary and no hit
                // gives Primary. Both start Pending with the SecondaryFirst type.
                DataItem dataItem = new DataItem
                {
                    DocumentSubmissionId = settings.DocumentSubmission.Id,
                    OriginalFileName = settings.OriginalFileName,
                    PDFId = fileName,
                    MatchAndMergeType = MatchAndMergeTypes.SecondaryFirst,
                    MatchAndMergeStatus = MatchAndMergeStatuses.Pending,
                    DataItemType = hasNoLinkedPrimaryDocument ? DataItemTypes.SecondaryWithoutPrimary : DataItemTypes.Primary,
                    CreatedDate = DateTime.UtcNow,
                    PostedByUserProfileId = settings.PostBatch.PostedByUserProfileId,
                    PostBatchId = settings.PostBatch.Id
                };

                // The item returned from creation is kept because its Id links every extracted row
                // below.
                dataItem = dataItemManager.CreateDataItem(dataItem);

                // Primary items read the X, Y, Width and Height zone on the ApplyToPages pages.
                if (!hasNoLinkedPrimaryDocument)
                {
                    List<int> pages = pdfManipulator.GetPagesFromSetting(settings.SourcePath, settings.ApplyToPages, settings.IsDuplex);
                    foreach (var page in pages)
                    {
                        string extractedValue = pdfManipulator.GetTextFromPage(settings.SourcePath, (float)settings.X, (float)settings.Y, (float)settings.Width, (float)settings.Height, page)?.Trim();

                        if (!string.IsNullOrWhiteSpace(extractedValue))
                        {
                            // The field name carries the rule id, so for example rule 7 gives
                            // "primary document match identifier - 7".
                            PostItemExtractedDataModel recipient = new PostItemExtractedDataModel
                            {
                                FieldName = string.Format("primary document match identifier - {0}", settings.RuleId),
                                Value = extractedValue,
                                PageNumber = page,
                                CreatedDate = DateTime.UtcNow,
                                DataItemId = dataItem.Id
                            };

                            postItemExtractedDataManager.CreateItem(recipient);
                        }
                    }
                }
                else
                {
                    // Secondary items read the matcher zone on the PageSecondaryDocumentMatcher
                    // pages instead.
                    List<int> pages = pdfManipulator.GetPagesFromSetting(settings.SourcePath, settings.PageSecondaryDocumentMatcher, settings.IsDuplex);
                    foreach (var page in pages)
                    {
                        string extractedValue = pdfManipulator.GetTextFromPage(settings.SourcePath, (float)settings.SecondoryDocumentMatcherX, (float)settings.SecondoryDocumentMatcherY, (float)settings.SecondoryDocumentMatcherWidth, (float)settings.SecondoryDocumentMatcherHeight, page)?.Trim();

                        if (!string.IsNullOrWhiteSpace(extractedValue))
                        {
                            // Same row shape as the primary branch, differing only in the
                            // field-name prefix and the zone the value came from.
                            PostItemExtractedDataModel recipient = new PostItemExtractedDataModel
                            {
                                FieldName = string.Format("secondary document match identifier - {0}", settings.RuleId),
                                Value = extractedValue,
                                PageNumber = page,
                                CreatedDate = DateTime.UtcNow,
                                DataItemId = dataItem.Id
                                
                            };

                            postItemExtractedDataManager.CreateItem(recipient);
                        }
                    }
                }
            }

             // Nothing here catches exceptions, so a failure in extraction, upload or storage
             // reaches the caller instead of setting HasError.
             return previousResult;
        }
    }
}
