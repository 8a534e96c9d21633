/*
 * Decides a date trigger condition by comparing today's UTC calendar date with the date written in
 * the condition text; the document info is not used.
 */
using ElnoLix.BL.Model;
using ElnoLix.DL.Entities;
using ElnoLix.PDF;
using ElnoLix.Utilities;
using ElnoLix.Utilities.Enums;
using System;

namespace ElnoLix.BL.Managers.API.PostRules.TriggerConditions
{
    /// <summary>
    /// Class DateCheck.
    /// </summary>
    /// <seealso cref="ElnoLix.BL.Managers.API.PostRules.TriggerConditions.IDocumentTriggerCheck" />
    public class DateCheck : IDocumentTriggerCheck
    {
        /// <summary>
        /// Determines if the specified trigger condition is valid comparing with the specified document info.
        /// </summary>
        /// <param name="triggerCondition">The trigger condition.</param>
        /// <param name="info">The information.</param>
        /// <returns>System.Boolean.</returns>
        public bool Check(TriggerConditionModel triggerCondition, PostItemProcessInfo info)
        {
            DateTime date;
            // Text that DateTime.TryParse cannot read, including null, makes the condition false
            // for every operator.
            if (!DateTime.TryParse(triggerCondition.Text, out date))
                return false;

            // Only calendar dates are compared, with time parts dropped, and today is the left
            // operand, so IsGreaterThan means today is after the given date. Example: if the text
            // names tomorrow, IsLessThan and IsNotEqualTo are true and Equals is false.
            switch (triggerCondition.OperatorId)
            {
                case (int)OperatorsType.Equals:
                    return DateTime.UtcNow.Date == date.Date;
                case (int)OperatorsType.IsNotEqualTo:
                    return DateTime.UtcNow.Date != date.Date;
                case (int)OperatorsType.IsGreaterThan:
                    return DateTime.UtcNow.Date > date.Date;
                case (int)OperatorsType.IsGreaterThanOrEqualTo:
                    return DateTime.UtcNow.Date >= date.Date;
                case (int)OperatorsType.IsLessThan:
                    return DateTime.UtcNow.Date < date.Date;
                case (int)OperatorsType.IsLessThanOrEqualTo:
                    return DateTime.UtcNow.Date <= date.Date;
                // Text operators such as TextContains land here and yield false.
                default:
                    return false;
            }
        }
    }
}
