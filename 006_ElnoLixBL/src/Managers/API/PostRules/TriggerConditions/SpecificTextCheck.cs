/*
 * Decides a text trigger condition by reading the text inside the condition's rectangle (X, Y,
 * Width, Height) on a page of the PDF at info.FilePath and comparing it with the condition text.
 * Check tests the page number against the document's page count. It then calls CheckBox either for
 * the one page the condition names or for each page in turn, stopping at the first page that
 * matches.
 */
using ElnoLix.BL.Model;
using ElnoLix.DL.Entities;
using ElnoLix.PDF;
using ElnoLix.Utilities;
using ElnoLix.Utilities.Enums;
using System;
using System.Linq;

namespace ElnoLix.BL.Managers.API.PostRules.TriggerConditions
{
    class SpecificTextCheck : IDocumentTriggerCheck
    {
        /// <summary>
        /// The PDF manipulator
        /// </summary>
        private readonly IPDFActions pdfManipulator;

        /// <summary>
        /// Initializes a new instance of the <see cref="SpecificTextCheck"/> class.
        /// </summary>
        /// <param name="pdfManupulator">The PDF manupulator.</param>
        public SpecificTextCheck(IPDFActions pdfManupulator)
        {
            this.pdfManipulator = pdfManupulator;
        }

        /// <summary>
        /// Determines if the specified trigger condition is valid comparing with the specified document info.
        /// </summary>
        /// <param name="triggerCondition">The trigger condition.</param>
        /// <param name="info">The information.</param>
        /// <returns>System.Boolean.</returns>
        public bool Check(TriggerConditionModel triggerCondition, PostItemProcessInfo info)
        {
            string message;
            // Any message from GetPageCount counts as a failure to read the file and makes the
            // condition false.
            var pageCount = pdfManipulator.GetPageCount(info.FilePath, out message);
            if (!string.IsNullOrEmpty(message))
                return false;

            // A null Page passes this test, because lifted comparisons with null are false, while
            // a page of 0 or beyond the last page fails it. For a 5-page file, Page 6 returns
            // false and Page 3 is checked alone.
            if (triggerCondition.Page <= 0 || triggerCondition.Page > pageCount)
                return false;

            if (triggerCondition.Page == null)
            {
                for (int i = 1; i <= pageCount; i++)
                {
                    var result = CheckBox(triggerCondition, info, i);
                    if (result)
                        return true;
                }

                return false;
            }
            else
            {
                return CheckBox(triggerCondition, info, triggerCondition.Page ?? 1);
            }
        }

        private bool CheckBox(TriggerConditionModel triggerCondition, PostItemProcessInfo info, int page)
        {
            string result = this.pdfManipulator.GetBox(info.FilePath, page, triggerCondition.X, triggerCondition.Y, triggerCondition.Width, triggerCondition.Height);
            // Empty box text makes every operator false, including IsNotEqualTo and
            // TextDoesNotContain.
            if (string.IsNullOrEmpty(result))
                return false;

            switch (triggerCondition.OperatorId)
            {
                case (int)OperatorsType.Equals:
                    return triggerCondition.Text == result;
                case (int)OperatorsType.IsNotEqualTo:
                    return triggerCondition.Text != result;
                case (int)OperatorsType.TextContains:
                    return result.Contains(triggerCondition.Text);
                case (int)OperatorsType.TextDoesNotContain:
                    return !result.Contains(triggerCondition.Text);
                default:
                    return false;
            }
        }
    }
}
