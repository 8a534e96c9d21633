/*
 * Reads text from a rectangle on each selected page and stores every non-blank, trimmed value as
 * an extracted-data row for the post item given by settings.PostItemId. Pages come from
 * ApplyToPages and IsDuplex. Each row records the page number and the custom field name, so one
 * value per page with text is kept.
 */
using ElnoLix.BL.Managers;
using ElnoLix.BL.Model;
using ElnoLix.BL.Workflows.Domain;
using ElnoLix.PDF;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElnoLix.BL.Workflows
{
    public class ExtractCustomData : PostProcessingRuleBase
    {
        private readonly PdfManipulator pdfManipulator;
        private readonly PostItemExtractedDataManager postItemExtractedDataManager;
        private readonly PostManager postManager;

        public ExtractCustomData()
        {
            pdfManipulator = new PdfManipulator();
            postItemExtractedDataManager = new PostItemExtractedDataManager();
            postManager = new PostManager();
        }

        public override RuleProcessResult Run(RuleSettings settings, RuleProcessResult previousResult)
        {
            try
            {
                List<int> pages = pdfManipulator.GetPagesFromSetting(settings.SourcePath, settings.ApplyToPages, settings.IsDuplex);

                foreach (var page in pages)
                {
                    // The null-conditional Trim keeps a null read from throwing; null, empty and
                    // whitespace results are then skipped.
                    string extractedValue = pdfManipulator.GetTextFromPage(settings.SourcePath, (float)settings.X, (float)settings.Y, (float)settings.Width, (float)settings.Height, page)?.Trim();

                    if (!string.IsNullOrWhiteSpace(extractedValue))
                    {
                        // The post item is looked up again for each page with text; if no item has
                        // that id, nothing is stored for that page and no warning is added.
                        var item = postManager.GetAllPostItems().FirstOrDefault(x => x.Id == settings.PostItemId);
                        if (null != item)
                        {
                            PostItemExtractedDataModel recipient = new PostItemExtractedDataModel
                            {
                                PostItemId = item.Id,
                                FieldName = settings.CustomFieldName,
                                Value = extractedValue,
                                PageNumber = page,
                                CreatedDate = DateTime.UtcNow
                            };

                            postItemExtractedDataManager.CreateItem(recipient);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // An exception stops the remaining pages, but rows already created are kept, and
                // the error is recorded on the result.
                previousResult.HasError = true;
                previousResult.ErrorDescription = ex.ToString();
            }

            return previousResult;
        }
    }
}
