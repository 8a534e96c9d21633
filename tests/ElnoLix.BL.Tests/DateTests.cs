/*
 * Checks that the trial, organisation and invoice-configuration queries give the same rows and
 * values when the process clock runs eleven hours ahead of UTC.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ElnoLix.BL.Managers;
using ElnoLix.DL;
using ElnoLix.DL.Entities;
using Xunit;

namespace ElnoLix.BL.Tests
{
    /// <summary>Dates in queries as SQL Server's datetime keeps them, whatever the process's time zone.</summary>
    public class DateTests : BlTest
    {
        [Fact]
        public Task DateQueriesGiveTheSameResultsWithTheProcessElevenHoursEastOfUtc() => InTimeZone("Etc/GMT-11", () =>
        {
            var endedAt = new DateTime(2026, 3, 2, 9, 30, 0, DateTimeKind.Utc);
            // AC1's trial ended five hours ago and AC2's ends in five, so only AC1 is expected
            // back.
            var ended = AddOrganisation("AC1", o => { o.Trial = true; o.EndTrial = DateTime.UtcNow.AddHours(-5); o.LastItemSentDate = endedAt; });
            AddOrganisation("AC2", o => { o.Trial = true; o.EndTrial = DateTime.UtcNow.AddHours(5); });
            Save(new InvoiceConfiguration { OrganizationId = ended.Id, NextInvoiceDate = DateTime.Now, CreatedDate = DateTime.UtcNow });

            Assert.Equal(new[] { "AC1" }, new OrganisationManager().GetTrialOrganisations().Select(o => o.AccountNumber));
            // A new context reads the stored value back, and it must equal the UTC instant with no
            // eleven-hour shift.
            using (var db = new ElnoLixContext())
                Assert.Equal(endedAt, db.Organizations.Single(o => o.Id == ended.Id).LastItemSentDate);
            Assert.Single(new InvoiceManager().GetAllActiveInvoiceConfigurations(DateTime.Now));
            return Task.CompletedTask;
        });
    }
}
