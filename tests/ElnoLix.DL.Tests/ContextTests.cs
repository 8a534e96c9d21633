/*
 * Exercises the Entity Framework context on a fresh SQLite file for each test. An object graph
 * saved in one context is read back in another, through navigation properties and EF date
 * functions. Paginator is checked for filtering, ordering and cutting out one page over saved user
 * profiles.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using ElnoLix.DL;
using ElnoLix.DL.Entities;
using Xunit;

namespace ElnoLix.DL.Tests
{
    public class ContextTests
    {
        public ContextTests()
        {
            // Each test gets a fresh SQLite file: the connection string names |DataDirectory|.
            var folder = Path.Combine(Path.GetTempPath(), "elnolix-dl-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            AppDomain.CurrentDomain.SetData("DataDirectory", folder);
            // EF runs the initializer once per connection string: forced, it creates this file's tables.
            using (var db = new ElnoLixContext())
                db.Database.Initialize(true);
        }

        /// <summary>
        /// Builds a profile with a new Id. The organization is attached by navigation, so saving
        /// the profile also inserts that organization.
        /// </summary>
        private static UserProfile NewUser(Organization organization, string email) =>
            new UserProfile { Id = Guid.NewGuid(), Email = email, FirstName = "Ann", LastName = "Lee", Organization = organization, CreatedDate = DateTime.UtcNow };

        [Fact]
        public void PostItemIsSavedWithItsBatchAndReadBackThroughNavigations()
        {
            int id;
            using (var db = new ElnoLixContext())
            {
                var user = NewUser(new Organization { Name = "Acme", AccountNumber = "AC1", CreatedDate = DateTime.UtcNow }, "ann@acme.test");
                // The batch, profile and organization are all new objects reached from the item,
                // so one Add and one SaveChanges insert the whole graph.
                var item = new PostItem
                {
                    UniqueNumberReference = "URN1", StatusId = (int)PostItem.ItemStatus.Completed, CreatedDate = DateTime.UtcNow,
                    PostBatch = new PostBatch { BatchIdFromClient = Guid.NewGuid(), UserProfile = user, IsFirstClass = true, SubmittedDate = DateTime.UtcNow }
                };
                db.PostItems.Add(item);
                db.SaveChanges();
                id = item.Id;
            }
            // A second context has nothing tracked, so every value checked below comes from the
            // database.
            using (var db = new ElnoLixContext())
            {
                // The predicate walks from item to batch to profile to organization, so it matches
                // only if every link was stored.
                var item = db.PostItems.Single(x => x.Id == id && x.PostBatch.UserProfile.Organization.AccountNumber == "AC1");
                Assert.Equal("URN1", item.UniqueNumberReference);
                // PostItemPostBatch is expected to expose IsFirstClass as true, and the only batch
                // saved has it set.
                Assert.True(item.PostItemPostBatch.IsFirstClass);
                Assert.Equal("ann@acme.test", item.PostBatch.UserProfile.Email);
                Assert.Equal("Acme", item.PostBatch.UserProfile.Organization.Name);
                // Queries use EF's date functions, which SQLite itself lacks.
                Assert.Equal(1, db.PostItems.Count(x => DbFunctions.AddDays(x.CreatedDate, 1) > DateTime.UtcNow
                    && DbFunctions.TruncateTime(x.CreatedDate) <= DateTime.UtcNow));
            }
        }

        [Fact]
        public void PaginatorFiltersOrdersAndCutsAPage()
        {
            using (var db = new ElnoLixContext())
            {
                var organization = new Organization { Name = "Acme", CreatedDate = DateTime.UtcNow };
                // Names are added out of order, so only the ascending sort puts a to e in place.
                // All five share one organization instance.
                foreach (var name in new[] { "d", "a", "c", "b", "e" })
                    db.UserProfiles.Add(NewUser(organization, name + "@acme.test"));
                // A profile that the Email filter must leave out.
                db.UserProfiles.Add(NewUser(new Organization { Name = "Other", CreatedDate = DateTime.UtcNow }, "z@other.test"));
                db.SaveChanges();

                var filters = new Dictionary<string, object> { { "Email", "acme" } };
                // Asks for page 2 of size 2, ordered by Email ascending.
                var page = new Paginator<UserProfile>(db, 2, 2, "Email", OrderDirection.Ascending, filters, null, db.UserProfiles);

                // The filter value acme matches only part of each address, yet it keeps five of
                // the six profiles. TotalItems counts those five, and five items at two per page
                // make three pages, the last one half full.
                Assert.Equal(5, page.TotalItems);
                Assert.Equal(3, page.TotalPages);
                // Sorted a to e, page 2 holds the third and fourth profiles, so pages are numbered
                // from 1.
                Assert.Equal(new[] { "c@acme.test", "d@acme.test" }, page.Items.Select(x => x.Email));
            }
        }
    }
}
