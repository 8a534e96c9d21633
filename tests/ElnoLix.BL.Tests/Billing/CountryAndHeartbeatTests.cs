/*
 * Tests CountriesManager's create, edit and soft delete by name, and HeartbeatManager's logging
 * and its filters by account, organisation and time, against the database from BillingTest.
 */
using System;
using System.Linq;
using ElnoLix.BL.Managers;
using ElnoLix.BL.Model;
using Xunit;

namespace ElnoLix.BL.Tests.Billing
{
    public class CountryAndHeartbeatTests : BillingTest
    {
        [Fact]
        public void CountriesAreCreatedOnceByNameEditedAndSoftDeleted()
        {
            var countries = new CountriesManager();
            countries.CreateCountry(new CountryModel { Name = "France", Code = "FR", Class = "EU" });
            // Same name, so it is ignored and the first code stays.
            countries.CreateCountry(new CountryModel { Name = "France", Code = "XX", Class = "EU" });
            var france = Assert.Single(countries.GetCountries());
            Assert.Equal("FR", france.Code);

            countries.UpdateCountry(new CountryModel { Id = france.Id, Name = "France", Code = "FRA", Class = "EU" });
            Assert.Equal("FRA", countries.GetCountryModelById(france.Id).Code);

            // The row is flagged IsDeleted rather than removed, and GetCountries hides flagged
            // rows.
            countries.DeleteCountry(france.Id, "admin");
            Assert.Empty(countries.GetCountries());
            Assert.True(Db.Countries.Single().IsDeleted);
            // A soft-deleted name may be created again.
            countries.CreateCountry(new CountryModel { Name = "France", Code = "FR", Class = "EU" });
            Assert.Single(countries.GetCountries());
        }

        [Fact]
        public void HeartbeatsAreLoggedByEmailAndFilteredByAccountAndTime()
        {
            var sender = AddSender();
            var heartbeats = new HeartbeatManager();
            heartbeats.AddLog(sender.Email, "10.0.0.1", "1.2.3", DateTime.UtcNow.AddHours(-1));
            // An address matching no account is still logged, hence two in the unfiltered count.
            heartbeats.AddLog("nobody@elsewhere.test", "10.0.0.2", "1.2.3", DateTime.UtcNow);

            Assert.Equal(2, heartbeats.GetFilteredHeartbeats(null, null, DateTime.Now.AddMinutes(-5), DateTime.Now.AddMinutes(5)).Count());
            Assert.Equal("10.0.0.1", Assert.Single(heartbeats.GetFilteredHeartbeats(sender.Id, null, DateTime.Now.AddMinutes(-5), DateTime.Now.AddMinutes(5))).ClientIP);
            // Filtering by the sender's organisation leaves only the sender's log.
            Assert.Single(heartbeats.GetFilteredHeartbeats(null, sender.OrganizationId, DateTime.Now.AddMinutes(-5), DateTime.Now.AddMinutes(5)));
            // A window starting a minute ahead holds no log.
            Assert.Empty(heartbeats.GetFilteredHeartbeats(null, null, DateTime.Now.AddMinutes(1), DateTime.Now.AddMinutes(5)));
        }
    }
}
