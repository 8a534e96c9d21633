/*
 * Tests for HUB notifications, e-mail templates and the mails built from them, account and system
 * mails, tag-manager snippets and the memory cache. The constructor seeds the organisation Acme
 * with the active user Ann as its administrator. Each test then drives one of the notification,
 * mail, tracking or cache managers. Results are checked through rows read with Read, or through
 * the captured mail texts returned by Mails. Templates store placeholder codes, and sending fills
 * them in with HTML-encoded values; some sends also post a HUB notification or mail a second
 * address.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using ElnoLix.BL.Managers;
using ElnoLix.BL.Model;
using ElnoLix.BL.Model.EmailModels;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Enums;
using Xunit;
using static ElnoLix.BL.Tests.Accounts.AccountTests;

namespace ElnoLix.BL.Tests.Accounts
{
    /// <summary>HUB notifications, e-mail templates and the mails sent from them, account and system mails, tag-manager snippets, the cache.</summary>
    public class NotificationTests : BlTest
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so these two are seeded again every time.
        /// </summary>
        private readonly Organization acme;
        private readonly UserProfile ann;

        public NotificationTests()
        {
            acme = AddOrganisation(set: o => { o.Name = "Acme"; o.Address1 = "1 High St"; });
            ann = AddUser(acme, "ann@acme.test", u => u.UserStatusId = (int)UserStatusTypes.Active);
            // The user must exist before it can be named administrator, so the link is written
            // afterwards through Db.
            Db.Organizations.Find(acme.Id).AdministratorUserProfile_Id = ann.Id;
            Db.SaveChanges();
        }

        /// <summary>
        /// The window runs from a minute ago to a day ahead, so the notification is live when read.
        /// In these tests, organisation 0 reaches every organisation.
        /// </summary>
        private static NotificationModel Hub(string title, int organisationId, Guid? userId = null) => new NotificationModel
        {
            Title = title, OrganizationId = organisationId, UserProfileId = userId, CreatedDate = DateTime.UtcNow,
            StartDate = DateTime.UtcNow.AddMinutes(-1), ExpiryDate = DateTime.UtcNow.AddDays(1)
        };

        /// <summary>
        /// Titles are sorted so the array assertions do not depend on the order the query returns.
        /// </summary>
        private static string[] Seen(int organisationId, Guid userId) =>
            new NotificationManager().GetAllNotifications(organisationId, userId).Select(n => n.Title).OrderBy(t => t).ToArray();

        /// <summary>
        /// SendToPW is set only when system-admin content is given, and DisplayOnHUB only when HUB
        /// content is given. The action saves a type row listing the placeholder codes the template
        /// may use.
        /// </summary>
        private void AddTemplate(CustomNotificationEmailType type, string content, string sysAdmin = null, string hub = null, params string[] fields) =>
            Save(new EmailNotification { NotificationType = type, Content = content, SysAdminContent = sysAdmin, SendToPW = sysAdmin != null, HUBContent = hub, DisplayOnHUB = hub != null },
                n => Save(new EmailNotificationType { Type = type, EmailNotificationFields = fields.Select(f => new EmailNotificationField { Code = f }).ToList() }));

        [Fact]
        public void HubNotificationsReachTheirOrganisationAndUserUntilDismissed()
        {
            var other = AddOrganisation("AC2");
            var eve = AddUser(other, "eve@other.test");
            var manager = new NotificationManager();
            manager.Addnotification(Hub("Acme only", acme.Id));
            manager.Addnotification(Hub("Everyone", 0));
            manager.Addnotification(Hub("Eve only", other.Id, eve.Id));
            manager.Addnotification(Hub("Expired", 0, null));
            // The expiry is moved into the past after the add, so "Expired" is hidden from both
            // users below.
            Db.Notifications.Single(n => n.Title == "Expired").ExpiryDate = DateTime.UtcNow.AddDays(-1);
            Db.SaveChanges();

            Assert.Equal(new[] { "Acme only", "Everyone" }, Seen(acme.Id, ann.Id));
            Assert.Equal(new[] { "Eve only", "Everyone" }, Seen(other.Id, eve.Id));

            // Dismissing "Everyone" hides it for Ann only. Eve would still see it.
            manager.CloseNotification(Read(db => db.Notifications.Single(n => n.Title == "Everyone").Id), ann.Id);
            Assert.Equal(new[] { "Acme only" }, Seen(acme.Id, ann.Id));
        }

        [Fact]
        public void ANotificationIsMovedToAnotherOrganisationAndRemovedWithItsMapping()
        {
            // An organisation without a name is listed as "Not named yet" followed by its account
            // number in brackets.
            var other = AddOrganisation("AC2", o => o.Name = null);
            new NotificationManager().Addnotification(Hub("Maintenance", acme.Id));
            var id = Read(db => db.Notifications.Single().Id);
            var notification = new NotificationManager().GetNotificationById(id);
            Assert.Equal(acme.Id, notification.OrganizationId);

            notification.OrganizationId = other.Id;
            notification.Title = "Maintenance tonight";
            new NotificationManager().EditNotification(notification);
            Assert.Equal(("Maintenance tonight", other.Id), (new NotificationManager().GetNotificationById(id).Title, new NotificationManager().GetNotificationById(id).OrganizationId));
            Assert.Contains("Not named yet (AC2)", new NotificationManager().GetAllOrganizationList().Select(i => i.Text));
            Assert.Contains(ann.Id.ToString(), new NotificationManager().GetAllUserList().Where(i => i.Text == "Ann Lee (ann@acme.test)").Select(i => i.Value));

            // Removing by id also deletes the mapping rows, and both tables are checked empty.
            new NotificationManager().RemoveNotifications(new[] { id.ToString() });
            Assert.Empty(Read(db => db.NotificationMappings.ToList()));
            Assert.Empty(Read(db => db.Notifications.ToList()));
        }

        [Fact]
        public void EmailTemplatesAreReadByTypeAndEdited()
        {
            AddTemplate(CustomNotificationEmailType.FirstTopUp, "Thanks", fields: "[account-name]");
            var manager = new EmailNotificationManager();
            var template = manager.GetNotificationByType(CustomNotificationEmailType.FirstTopUp);

            template.Content = "Thank you";
            template.DisplayOnHUB = true;
            Assert.True(manager.UpdateNotification(template));
            // An id with no stored template returns false instead of throwing.
            Assert.False(manager.UpdateNotification(new EmailNotificationModel { Id = 999 }));

            var stored = new EmailNotificationManager().GetNotificationById(template.Id);
            Assert.Equal(("Thank you", true), (stored.Content, stored.DisplayOnHUB));
            Assert.Equal(new[] { "[account-name]" }, manager.GetEmailnotificationFields(CustomNotificationEmailType.FirstTopUp).Select(f => f.Code));
            // A type that has no stored type row gives null, not an empty list.
            Assert.Null(manager.GetEmailnotificationFields(CustomNotificationEmailType.Signup));
            Assert.Single(manager.GetAllNotifications());
        }

        [Fact]
        public void ANewMainSuperUserIsMailedTheirDetailsAndTheSignInTeamIsTold()
        {
            AddTemplate(CustomNotificationEmailType.MainSuperUserCreated, "Hi [user-firstname], your password is [user-password]: [activation-link]",
                "New account [account-name] at [account-address-1]", "Welcome [user-firstname]", "[user-firstname]", "[user-password]", "[activation-link]", "[account-name]", "[account-address-1]");
            var user = Db.UserProfiles.Find(ann.Id);

            // The password "p<w>" must arrive HTML-encoded and the link must be wrapped in an
            // anchor. One mail goes to the user and one to the address in the
            // SignInNotificationEmail setting. A HUB notification with the filled-in first name is
            // mapped to Acme.
            new CustomNotificationEmail().SendNotification(user, "p<w>", "http://127.0.0.1:8080/confirm", CustomNotificationEmailType.MainSuperUserCreated);

            var mails = Mails();
            Assert.Equal(2, mails.Count);
            var toUser = mails.Single(m => m.Contains("To: ann@acme.test"));
            Assert.Contains("your password is p&lt;w&gt;", toUser);
            Assert.Contains("<a href=\"http://127.0.0.1:8080/confirm\">Click here</a>", toUser);
            Assert.Contains("New account Acme at 1 High St", mails.Single(m => m.Contains("To: " + Setting("SignInNotificationEmail"))));
            Assert.Equal((acme.Id, "Welcome Ann"), Read(db => (db.NotificationMappings.Single().OrganizationId, db.Notifications.Single().Description)));
        }

        [Fact]
        public void ASignInIsReportedToTheSuperUser()
        {
            var boss = AddUser(acme, "boss@acme.test");
            var user = AddUser(acme, "bob@acme.test", u => u.SuperUserId = boss.Id);
            AddTemplate(CustomNotificationEmailType.SignInNotification, "[user-email] signed in", hub: "[user-email] signed in", fields: "[user-email]");

            // Bob has a SuperUserId, so both the mail and the HUB notification go to the boss, not
            // to Bob.
            new CustomNotificationEmail().SendNotification(Db.UserProfiles.Find(user.Id), null, null, CustomNotificationEmailType.SignInNotification);

            Assert.Contains("To: boss@acme.test", Mails().Single());
            Assert.Equal(boss.Id, Read(db => db.Notifications.Single().UserProfileId));
        }

        [Fact]
        public void APostItemsNotificationFillsInTheItemsDetails()
        {
            var item = AddPostItem(ann, set: i => { i.Reference = "Invoice <42>"; i.PageCount = 3; });
            AddTemplate(CustomNotificationEmailType.FirstItemSent, "[document-name] ([urn]), [pagecount-final] pages, [post-class] class, [account-name]",
                fields: new[] { "[document-name]", "[urn]", "[pagecount-final]", "[post-class]", "[account-name]" });

            // The angle brackets in Reference are encoded, the page count and URN come from the
            // item, and the class text and organisation name are filled in from the stored item.
            new CustomNotificationEmail().SendNotification(Db.PostItems.Find(item.Id), CustomNotificationEmailType.FirstItemSent);

            Assert.Contains($"Invoice &lt;42&gt; ({item.UniqueDocumentReference}), 3 pages, 1st class, Acme", Mails().Single());
        }

        [Fact]
        public void AccountAndSystemMailsGoThroughTheMailServer()
        {
            // Four mails are expected in total. HTML mails come from the smptEmail setting with
            // display name Elnolix, ToName is encoded, and the end-trial mail goes to smptEmail
            // itself with the account number in it.
            var mailer = new MvcEmailManager();

            mailer.SendConfirmationEmail(new EmailModel { ToEmail = "ann@acme.test", Subject = "Confirm your e-mail", CallbackUrl = "http://127.0.0.1:8080/c" });
            mailer.SendLowCreditEmail(new EmailModel { ToEmail = "ann@acme.test", ToName = "Ann <Lee>", Subject = "Low credit", CallbackUrl = "http://127.0.0.1:8080/topup" });
            mailer.SendEndTrialEmail("AC1");
            new EmailManager().SendEmail("ops@elnolix.local", "bob@acme.test", "Hello", "Plain body");

            var mails = Mails();
            Assert.Equal(4, mails.Count);
            Assert.Contains(mails, m => m.Contains("From: \"Elnolix\" <" + Setting("smptEmail") + ">") && m.Contains("Content-Type: text/html")
                && m.Contains("Please confirm your e-mail address") && m.Contains("<a href=\"http://127.0.0.1:8080/c\">"));
            Assert.Contains(mails, m => m.Contains("Dear Ann &lt;Lee&gt;"));
            Assert.Contains(mails, m => m.Contains("To: " + Setting("smptEmail")) && m.Contains("account AC1 is expired"));
            Assert.Contains(mails, m => m.Contains("To: bob@acme.test") && m.Contains("Plain body"));
        }

        [Fact]
        public void TagManagerSnippetsCarryTheSignedInUsersAccount()
        {
            var package = Save(new Package { Name = "Professional", CreatedDate = DateTime.UtcNow, PackageSpec = new PackageSpec(), Permission = new Permission { CreatedDate = DateTime.UtcNow } });
            Db.Organizations.Find(acme.Id).PackageId = package.Id;
            Db.SaveChanges();
            // The request gets a throwaway response so that AllPages has an HttpContext whose
            // Items it can read. The finally block clears it again so that later tests do not
            // inherit a signed-in user.
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://127.0.0.1/", ""), new HttpResponse(TextWriter.Null));
            try
            {
                // With no currentUserProfile item, the snippet reports the user as signed out.
                Assert.Contains("'userloginstatus': 'false',", GoogleTrackingManager.AllPages());
                HttpContext.Current.Items["currentUserProfile"] = Db.UserProfiles.Find(ann.Id);

                var snippet = GoogleTrackingManager.AllPages();

                Assert.StartsWith("window.dataLayer = window.dataLayer || [];", snippet);
                Assert.Contains($"'userloginstatus': 'true','user-id': '{ann.Id}','organisation-id': 'AC1','memberplan_type': 'Professional',", snippet);
                Assert.Contains("'organisation_type': 'N/A','organisation_name': 'Acme',", snippet);
            }
            finally
            {
                HttpContext.Current = null;
            }
            Assert.Contains("'revenue_amount': '10.00','transaction_id': 'pi_\\u00271',", GoogleTrackingManager.TopUpSuccess("10.00", "pi_'1"));
        }

        [Fact]
        public void TheCacheKeepsValuesPerDomainUntilDeleted()
        {
            // A Guid in each domain name keeps these caches apart from any others.
            var rules = new MemoryCacheManager("rules-" + Guid.NewGuid());
            var other = new MemoryCacheManager("other-" + Guid.NewGuid());

            Assert.True(rules.Add("1", "first", DateTimeOffset.UtcNow.AddHours(1)));
            // Adding an existing key returns false and keeps the first value.
            Assert.False(rules.Add("1", "second", DateTimeOffset.UtcNow.AddHours(1)));
            other.Add("1", "other", DateTimeOffset.UtcNow.AddHours(1));
            rules.Add("2", "two", DateTimeOffset.UtcNow.AddHours(1));

            Assert.Equal("first", rules.GetValue("1"));
            rules.Delete("1");
            Assert.Null(rules.GetValue("1"));
            Assert.Equal("other", other.GetValue("1"));
            // ClearDomain empties this domain only. The other domain's key "1" survives.
            rules.ClearDomain();
            Assert.Null(rules.GetValue("2"));
            Assert.Equal("other", other.GetValue("1"));
        }
    }
}
