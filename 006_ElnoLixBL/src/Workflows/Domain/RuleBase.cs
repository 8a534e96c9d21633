/*
 * Root rule type; every rule implements Run over the settings and the previous result.
 */
namespace ElnoLix.BL.Workflows.Domain
{
    public abstract class RuleBase : IRuleProcess
    {
        public abstract RuleProcessResult Run(RuleSettings settings, RuleProcessResult previousResult);
    }
}
