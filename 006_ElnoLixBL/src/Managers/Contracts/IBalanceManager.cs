/*
 * Declares a query that returns an organisation's balance as a decimal.
 */
namespace ElnoLix.BL.Managers.Contracts
{
    public interface IBalanceManager
    {
        decimal GetOrganisationBalance(int organisationId);
    }
}
