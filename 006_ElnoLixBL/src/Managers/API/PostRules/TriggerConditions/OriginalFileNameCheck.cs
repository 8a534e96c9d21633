using ElnoLix.BL.Model;
using ElnoLix.DL.Entities;
using ElnoLix.PDF;
using ElnoLix.Utilities;
using ElnoLix.Utilities.Enums;
using System;
using System.Linq;

namespace ElnoLix.BL.Managers.API.PostRules.TriggerConditions
{
    /// <summary>
    /// Class OriginalFileNameCheck.
    /// </summary>
    /// <seealso cref="ElnoLix.BL.Managers.API.PostRules.TriggerConditions.IDocumentTriggerCheck" />
    class OriginalFileNameCheck : IDocumentTriggerCheck
    {
        /// <summary>
        /// Determines if the specified trigger condition is valid comparing with the specified document info.
        /// </summary>
        /// <param name="triggerCondition">The trigger condition.</param>
        /// <param name="info">The information.</param>
        /// <returns>System.Boolean.</returns>
        public bool Check(TriggerConditionModel triggerCondition, PostItemProcessInfo info)
        {

            // Equal and NotEqual compare with string ==, which accepts null on either side.
            switch (triggerCondition.OperatorId)
            {
                case (int)OperatorsType.Equals:
                    return triggerCondition.Text == info.OriginalFileName;
                case (int)OperatorsType.IsNotEqualTo:
                    return triggerCondition.Text != info.OriginalFileName;
                case (int)OperatorsType.TextContains:
                    // Contains and NotContains call into OriginalFileName, so both need a non-null
                    // file name.
                    return info.OriginalFileName.Contains(triggerCondition.Text);
                case (int)OperatorsType.TextDoesNotContain:
                    return !info.OriginalFileName.Contains(triggerCondition.Text);
                default:
                    return false;
            }
        }
    }
}
