/*
 * Mutable state handed from one inbound rule to the next: rule ids, error details, a warning and
 * the split-item flag.
 */
using System.Collections.Generic;

namespace ElnoLix.BL.Workflows.Domain
{
    public class InboundRuleProcessResult
    {
        public IList<int> RuleIds { get; set; }
        public bool HasError { get; set; }
        public string ErrorDescription { get; set; }
        public string Warning { get; set; }
        public bool IsSplitItem { get; set; }

    }
}
