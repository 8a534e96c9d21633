/*
 * Stamps the configured text onto each selected page. Before stamping, every date-format token
 * found in StampText is replaced with the current UTC time. The configured font, size, alignment,
 * colour and X, Y position are used.
 */
using ElnoLix.BL.Workflows.Domain;
using ElnoLix.PDF;
using ElnoLix.Utilities.Enums;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ElnoLix.BL.Workflows
{
    public class AddText : DocumentRuleBase
    {
        private readonly PdfManipulator pdfManipulator;

        public AddText()
        {
            pdfManipulator = new PdfManipulator();
        }

        public override RuleProcessResult Run(RuleSettings settings, RuleProcessResult previousResult)
        {
            List<int> pages = pdfManipulator.GetPagesFromSetting(settings.SourcePath, settings.ApplyToPages, settings.IsDuplex);

            try
            {
                foreach (var page in pages)
                {
                    // GetFormattedText runs once per page and reads the clock each time, so pages
                    // stamped across a time boundary can show different values.
                    pdfManipulator.AddText(settings.SourcePath, page, GetFormattedText(settings.StampText), settings.StampTextFont, (float)settings.StampTextSize, settings.StampTextAlign, settings.StampTextColor, settings.X, settings.Y, false);
                }
            }
            catch (Exception ex)
            {
                previousResult.HasError = true;
                previousResult.ErrorDescription = ex.ToString();
            }
            return previousResult;
        }

        protected string GetFormattedText(string original)
        {
            string formatted = original;

            // Tokens are replaced in list order over the already-replaced text, each formatted
            // with the invariant culture so the output does not depend on the server locale.
            foreach (var format in RuleDateFormat.AvailableFormats)
            {
                formatted = formatted.Replace(format, DateTime.UtcNow.ToString(format, CultureInfo.InvariantCulture));
            }

            return formatted;
        }
    }
}
