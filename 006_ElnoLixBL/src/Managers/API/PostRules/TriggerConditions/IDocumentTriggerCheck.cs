/*
 * Declares one yes-or-no test of a trigger condition against a post item's processing info.
 */
using ElnoLix.BL.Model;

namespace ElnoLix.BL.Managers.API.PostRules.TriggerConditions
{
    public interface IDocumentTriggerCheck
    {
        bool Check(TriggerConditionModel triggerCondition, PostItemProcessInfo info);
    }
}
