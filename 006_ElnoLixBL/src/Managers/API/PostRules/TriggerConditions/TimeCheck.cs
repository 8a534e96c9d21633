using ElnoLix.BL.Model;
using ElnoLix.DL.Entities;
using ElnoLix.PDF;
using ElnoLix.Utilities;
using ElnoLix.Utilities.Enums;
using System;

namespace ElnoLix.BL.Managers.API.PostRules.TriggerConditions
{
    /// <summary>
    /// Class TimeCheck.
    /// </summary>
    /// <seealso cref="ElnoLix.BL.Managers.API.PostRules.TriggerConditions.IDocumentTriggerCheck" />
    public class TimeCheck : IDocumentTriggerCheck
    {
        /// <summary>
        /// Determines if the specified trigger condition is valid comparing with the specified document info.
        /// </summary>
        /// <param name="triggerCondition">The trigger condition.</param>
        /// <param name="info">The information.</param>
        /// <returns>System.Boolean.</returns>
        public bool Check(TriggerConditionModel triggerCondition, PostItemProcessInfo info)
        {
            TimeSpan time;
            // Text such as "14:30" parses to 14 h 30 m. Unparseable text is false for every
            // operator.
            if (!TimeSpan.TryParse(triggerCondition.Text, out time))
                return false;

            // Compared with the current UTC time of day. For equality it is cut to the unit the
            // text is given in (minutes for "14:30", seconds for "14:30:15"), so the condition
            // holds for that whole minute or second.
            var unit = triggerCondition.Text.Split(':').Length > 2 ? TimeSpan.TicksPerSecond : TimeSpan.TicksPerMinute;
            var now = new TimeSpan(DateTime.UtcNow.TimeOfDay.Ticks / unit * unit);
            switch (triggerCondition.OperatorId)
            {
                case (int)OperatorsType.Equals:
                    return now == time;
                case (int)OperatorsType.IsNotEqualTo:
                    return now != time;
                case (int)OperatorsType.IsGreaterThan:
                    return DateTime.UtcNow.TimeOfDay > time;
                case (int)OperatorsType.IsGreaterThanOrEqualTo:
                    return DateTime.UtcNow.TimeOfDay >= time;
                case (int)OperatorsType.IsLessThan:
                    return DateTime.UtcNow.TimeOfDay < time;
                case (int)OperatorsType.IsLessThanOrEqualTo:
                    return DateTime.UtcNow.TimeOfDay <= time;
                default:
                    return false;
            }
        }
    }
}
