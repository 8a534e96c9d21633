using ElnoLix.BL.Model;
using ElnoLix.PDF;
using ElnoLix.Utilities.Enums;
using System.Linq;

namespace ElnoLix.BL.Managers.API.PostRules.TriggerConditions
{
    /// <summary>
    /// Class MetaDataCheck.
    /// </summary>
    /// <seealso cref="ElnoLix.BL.Managers.API.PostRules.TriggerConditions.IDocumentTriggerCheck" />
    public class MetaDataCheck : IDocumentTriggerCheck
    {
        /// <summary>
        /// The PDF manipulator
        /// </summary>
        private readonly IPDFActions pdfManipulator;
        /// <summary>
        /// The key
        /// </summary>
        private readonly string key;

        /// <summary>
        /// Initializes a new instance of the <see cref="MetaDataCheck"/> class.
        /// </summary>
        /// <param name="pdfManupulator">The PDF manupulator.</param>
        /// <param name="key">The key.</param>
        public MetaDataCheck(IPDFActions pdfManupulator, string key)
        {
            this.key = key;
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
            // Metadata is read from the file on every check, using the key given at construction.
            string value = this.pdfManipulator.GetPdfMetadata(info.FilePath, this.key);
            // A missing or empty value makes every operator false, including NotEqual and
            // NotContains.
            if (string.IsNullOrEmpty(value))
                return false;

            switch (triggerCondition.OperatorId)
            {
                case (int)OperatorsType.Equals:
                    // Ordinal, case-sensitive comparison against the condition text.
                    return triggerCondition.Text == value;
                case (int)OperatorsType.IsNotEqualTo:
                    return triggerCondition.Text != value;
                case (int)OperatorsType.TextContains:
                    return value.Contains(triggerCondition.Text);
                case (int)OperatorsType.TextDoesNotContain:
                    return !value.Contains(triggerCondition.Text);
                default:
                    return false;
            }
        }
    }
}
