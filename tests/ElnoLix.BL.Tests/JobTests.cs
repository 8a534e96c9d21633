using System;
using System.Linq;
using ElnoLix.BL.Scheduler.Jobs;
using Xunit;

namespace ElnoLix.BL.Tests
{
    public class JobTests : BlTest
    {
        [Fact]
        public async System.Threading.Tasks.Task DeletePostItemFieldsJobClearsTheRecipientOfItemsPastTheRetentionDays()
        {
            var user = AddUser(AddOrganisation());
            var old = AddPostItem(user, set: i => { i.Recipient = "Ann Lee, 1 High St"; i.CreatedDate = DateTime.UtcNow.AddDays(-91); });
            var recent = AddPostItem(user, set: i => i.Recipient = "Bob Roe, 2 Low St");

            await Execute(new DeletePostItemFieldsJob());

            var recipients = Db.PostItems.AsNoTracking().ToDictionary(i => i.Id, i => i.Recipient);
            Assert.Null(recipients[old.Id]);
            Assert.Equal("Bob Roe, 2 Low St", recipients[recent.Id]);
        }
    }
}
