using ElnoLix.BL.Managers.Contracts;
using ElnoLix.Utilities.Enums;
using System.Linq;

namespace ElnoLix.BL.Managers
{
    /// <summary>
    /// An organisation's balance is the sum of its balance history: top-ups and credits add,
    /// charges for items and manual deductions take away, informative rows count for nothing.
    /// </summary>
    public class BalanceManager : BaseManager, IBalanceManager
    {
        private static readonly int[] CreditTypes =
        {
            (int)TransactionTypes.TopUp, (int)TransactionTypes.Credit, (int)TransactionTypes.Refund,
            (int)TransactionTypes.AccountBalanceGiven
        };

        public decimal GetOrganisationBalance(int organisationId)
        {
            var totals = DbContext.BalanceHistories
                .Where(h => h.OrganizationId == organisationId && h.TransactionTypeId != (int)TransactionTypes.Informative)
                .GroupBy(h => h.TransactionTypeId)
                .Select(g => new { TypeId = g.Key, Amount = g.Sum(h => h.TransactionAmount) })
                .ToList();

            return totals.Sum(t => CreditTypes.Contains(t.TypeId) ? t.Amount : -t.Amount);
        }
    }
}
