/*
 * Eleven transaction types numbered 1 to 11 without gaps, each with a Description label.
 */
using System.ComponentModel;

namespace ElnoLix.Utilities.Enums
{
    public enum TransactionTypes
    {
        [Description("Post Expense")]
        PostExpense = 1,

        [Description("Top up")]
        TopUp = 2,

        [Description("Credit")]
        Credit = 3,

        [Description("Deduction")]
        Deduction = 4,

        [Description("Refund")]
        Refund = 5,

        [Description("Informative")]
        Informative = 6,

        /// <summary>
        /// Checked member by member, this is the only member whose label uses different words from
        /// its name: EmailExpense reads "Email charges".
        /// </summary>
        [Description("Email charges")]
        EmailExpense = 7,

        [Description("Account balance given")]
        AccountBalanceGiven = 8,

        [Description("Account balance taken")]
        AccountBalanceTaken = 9,

        [Description("Debit")]
        Debit = 10,

        [Description("Payment")]
        Payment = 11
    }
}
