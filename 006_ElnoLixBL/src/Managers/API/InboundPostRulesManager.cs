/*
 * Applies an organization's receive rules to an incoming document. ProcessRules loads the rules
 * and evaluates each rule's trigger conditions through CheckTriggerCondition, which picks a check
 * object by trigger id in GetTrigger. For each rule whose conditions hold, it runs the rule's
 * actions in order through ApplyDocumentRule. The result object is threaded through the actions,
 * so each process receives the previous one's result, and the ids of matched rules are collected
 * in one shared list. Unknown trigger ids count as a failed condition, and unknown rule types are
 * logged and skipped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using ElnoLix.PDF;
using ElnoLix.Utilities.Enums;
using ElnoLix.BL.Model;
using ElnoLix.BL.Factories;
using ElnoLix.BL.Workflows.Domain;
using ElnoLix.BL.Loggers;
using ElnoLix.BL.Managers.API.PostRules.TriggerConditions;

namespace ElnoLix.BL.Managers.API
{
    public class InboundPostRulesManager
    {
        private readonly DocumentRuleManager documentRuleManager;

        private IPDFActions _pdfManipulator;
        /// <summary>
        /// Created on first access and then reused, so every metadata and text check built by
        /// GetTrigger shares one PdfManipulator.
        /// </summary>
        private IPDFActions pdfManipulator
        {
            get
            {
                if (_pdfManipulator != null)
                    return _pdfManipulator;

                _pdfManipulator = new PdfManipulator();
                return _pdfManipulator;
            }
        }

        private readonly RuleProcessFactory ruleProcessFactory;
        private readonly NLogLogger logger;

        public InboundPostRulesManager()
        {
            documentRuleManager = new DocumentRuleManager();
            ruleProcessFactory = new RuleProcessFactory();
            logger = new NLogLogger("inbound_post_rule_log");
        }

        //Main function to run
        public InboundRuleProcessResult ProcessRules(string filePath, int organizationId)
        {
            InboundRuleProcessResult result = new InboundRuleProcessResult();
            result.RuleIds = new List<int>();
            logger.LogInfo($"Getting rules for document {Path.GetFileName(filePath)} received by organization {organizationId}");
            var rules = documentRuleManager.GetReceiveRules(organizationId);
            logger.LogInfo($"Got {rules.Count()} rules.");

            foreach (var rule in rules)
            {
                //and-1, or-2
                bool isAndOperator = rule.LogicalOperator == LogicalOperators.AND;
                bool isOrOperator = rule.LogicalOperator == LogicalOperators.OR;

                // The starting value only matters when a rule has no trigger conditions: an AND
                // rule then matches and runs its actions, and an OR rule does not.
                bool flag = rule.LogicalOperator == LogicalOperators.AND;

                //get the initial flag value depending on operation
                //if 1
                //true
                //else 
                //false

                foreach (var triggerCondition in rule.TriggerConditions)
                {
                    // Each condition overwrites flag, so after the loop it holds the last
                    // condition checked, which the breaks below turn into the AND or OR result.
                    // With AND and conditions true, false, true the loop stops at the second with
                    // false; with OR and false, true it stops at the second with true. For any
                    // other operator every condition runs and only the last one decides.
                    flag = CheckTriggerCondition(filePath, rule, triggerCondition);

                    //if operator == and
                    // call check function
                    //logical and
                    //if one false then break;
                    if (isAndOperator && !flag)
                        break;

                    //if operator == or
                    //call check function
                    //logically or
                    //if one true then break;
                    if (isOrOperator && flag)
                        break;
                }

                if (!flag)
                    continue;

                foreach (var action in rule.Actions)
                {
                    // result is replaced by each action's output, so later actions and later rules
                    // see the state left by the earlier ones.
                    result = ApplyDocumentRule(filePath, action, result);
                }
                // The rule id is recorded even when some of its actions reported errors or had no
                // matching process.
                result.RuleIds.Add(rule.Id);
            }

            return result;
        }

        private InboundRuleProcessResult ApplyDocumentRule(string filePath, RuleActionModel action, InboundRuleProcessResult previousResult)
        {
            var fileName = Path.GetFileName(filePath);
            var process = ruleProcessFactory.GetReceiveRuleProcess(action.RuleTypeId);
            // With no process for the rule type the previous result is returned unchanged, so the
            // chain of actions continues.
            if (process == null)
            {
                logger.LogError($"Can't find matching rule for rule type {action.RuleTypeId}. Rule ID is {action.Id}, File name {fileName}");
                return previousResult;
            }

            var result = process.Run(previousResult);
            // Copies the reference to the accumulated id list onto the new result, so ProcessRules
            // keeps adding to the same list.
            result.RuleIds = previousResult.RuleIds;

            // An error is only logged; the result is still returned and the next action runs with
            // it.
            if (result.HasError)
            {
                logger.LogError($"Rule {action.DocumentRuleType.Name}({action.DocumentRuleType.Id} - {action.RuleTypeId}) returned an error for file name {fileName}.\r\n{result.ErrorDescription}.");
            }
            else
            {
                logger.LogInfo($"Rule  {action.DocumentRuleType.Name}({action.DocumentRuleType.Id} - {action.RuleTypeId}) ran succesfully for file name {fileName}");
            }
            if (!string.IsNullOrWhiteSpace(result.Warning))
            {
                logger.LogInfo($"Warning: {result.Warning}");
            }
            return result;
        }

        //Function will get the check function depending on the triggerId and executes it
        private bool CheckTriggerCondition(string filePath, DocumentRuleModel rule, TriggerConditionModel triggerCondition)
        {
            var fileName = Path.GetFileName(filePath);
            var triggerCheck = GetTrigger(triggerCondition.TriggerId);
            if (triggerCheck == null)
            {
                logger.LogError($"Can't find matching trigger check for rule '{rule.RuleCode}' ({rule.Id}), condition '{triggerCondition.Trigger.Name}' ({triggerCondition.TriggerId}) for file '{fileName}'");
                return false;
            }
            // Checks receive only the path and the file name, and the original file name is taken
            // from the current path.
            PostItemProcessInfo fileInfo = new PostItemProcessInfo
            {
                FilePath = filePath,
                OriginalFileName = fileName
            };
            var result = triggerCheck.Check(triggerCondition, fileInfo);
            if (result)
            {
                logger.LogInfo($"Trigger check for rule '{rule.RuleCode}' ({rule.Id}), condition '{triggerCondition.Trigger.Name}' ({triggerCondition.TriggerId}) ran succesfully for file '{fileName}'");
            }
            return result;
        }

        /// <summary>
        /// A new check object is built on each call. Ids 2 and 9 both map to OriginalFileNameCheck,
        /// and any id outside 1 to 9 returns null, which CheckTriggerCondition treats as a failed
        /// condition.
        /// </summary>
        private IDocumentTriggerCheck GetTrigger(int triggerType)
        {
            //1-- document filename
            //2-- original filename
            //3-- Date
            //4-- time
            //5-- Meta Title
            //6-- Meta Subject
            //7-- Meta Author
            //8-- Specific Text
            //9-- Original Filename(Variable)
            switch (triggerType)
            {
                case 1: // document filename
                    return new PBIDCheck();
                case 2: // original filename
                    return new OriginalFileNameCheck();
                case 3: // Date
                    return new DateCheck();
                case 4: // time
                    return new TimeCheck();
                case 5: // Meta Title
                    return new MetaDataCheck(pdfManipulator, "Title");
                case 6: // Meta Subject
                    return new MetaDataCheck(pdfManipulator, "Subject");
                case 7: // Meta Author
                    return new MetaDataCheck(pdfManipulator, "Author");
                case 8: // Specific Text
                    return new SpecificTextCheck(pdfManipulator);
                case 9:// Original Filename(Variable)
                    return new OriginalFileNameCheck();
                default:
                    return null;
            }
        }
    }
}
