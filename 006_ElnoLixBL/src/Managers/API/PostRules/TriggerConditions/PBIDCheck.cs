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
    /// Class PBIDCheck.
    /// </summary>
    /// <seealso cref="ElnoLix.BL.Managers.API.PostRules.TriggerConditions.IDocumentTriggerCheck" />
    public class PBIDCheck : IDocumentTriggerCheck
    {
        /// <summary>
        /// Determines if the specified trigger condition is valid comparing with the specified document info.
        /// </summary>
        /// <param name="triggerCondition">The trigger condition.</param>
        /// <param name="info">The information.</param>
        /// <returns>System.Boolean.</returns>
        public bool Check(TriggerConditionModel triggerCondition, PostItemProcessInfo info)
        {
            // Tag is compared exactly as stored, and string == accepts a null Tag.
            switch (triggerCondition.OperatorId)
            {
                case (int)OperatorsType.Equals:
                    return triggerCondition.Text == info.Tag;
                case (int)OperatorsType.IsNotEqualTo:
                    return triggerCondition.Text != info.Tag;
                case (int)OperatorsType.TextContains:
                    // A null Tag never contains anything. No NotContains case exists, so that
                    // operator falls to the default of false.
                    return info.Tag == null ? false : info.Tag.Contains(triggerCondition.Text);
                default:
                    return false;
            }
        }
    }
}
