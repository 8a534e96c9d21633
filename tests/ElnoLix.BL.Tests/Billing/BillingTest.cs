using System;
using System.Text.RegularExpressions;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Enums;

namespace ElnoLix.BL.Tests.Billing
{
    /// <summary>Data of the billing, carrier and storage tests: senders whose organisation has a package.</summary>
    public abstract class BillingTest : BlTest
    {
        protected UserProfile AddSender(string account = "A2601001", int archiveDays = 30, UserRoles role = UserRoles.RegularUser)
        {
            var organisation = AddOrganisation(account, o =>
            {
                o.AccountTypeId = 1;
                o.Package = new Package { Name = "Pro", CreatedDate = DateTime.UtcNow, Permission = new Permission { CreatedDate = DateTime.UtcNow },
                    PackageSpec = new PackageSpec { ArchiveLengthDays = archiveDays, ManualHandlingFee = 0.5m, MonthlyAccountFee = 9m } };
            });
            return AddUser(organisation, Guid.NewGuid().ToString("N").Substring(0, 8) + "@" + account.ToLower() + ".test", u => u.AspRoleId = (int)role);
        }

        /// <summary>A post item of the sender (first class, mono, simplex, C5, 20 g, one page, £1.20).</summary>
        protected PostItem AddItem(UserProfile sender, string urn, PostStatusTypes status = PostStatusTypes.Posted, Action<PostItem> set = null) =>
            AddPostItem(sender, status, item =>
            {
                item.UniqueNumberReference = urn;
                item.Envelope = "C5";
                item.Weight = 20;
                item.PageCount = 1;
                item.Cost = 1.2m;
                item.PostBatch.DocumentTypeId = 1;
                set?.Invoke(item);
            });

        /// <summary>The bytes of the first attachment of a stored mail.</summary>
        protected static byte[] Attachment(string mail)
        {
            var match = Regex.Match(mail, @"Content-Disposition: attachment[^\r\n]*(\r?\n[ \t][^\r\n]*)*(\r?\n[^\r\n]+)*\r?\n\r?\n(?<body>[A-Za-z0-9+/=\r\n]+)", RegexOptions.IgnoreCase);
            return Convert.FromBase64String(match.Groups["body"].Value);
        }
    }
}
