/*
 * Checks the reminder mail to case handlers about unread items. Three items link to send items
 * whose Case Handler is carl, dora or eve. Carl's item is unread, dora's is Read as an item but
 * shared with her unread, and eve's is Read and not shared. The notification hours are widened to
 * -1 and 24 so that any hour falls inside the window, and the old values are restored in finally
 * for the tests that follow. Two runs check that each handler is mailed only once.
 */
using System;
using System.Linq;
using ElnoLix.BL.Managers;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Enums;
using Xunit;

namespace ElnoLix.BL.Tests.Inbound
{
    /// <summary>Case handlers reminded of received items they have not read (NotifyInboundCaseHandlers).</summary>
    public class ReminderTests : InboundTest
    {
        [Fact]
        public void CaseHandlersAreRemindedOfUnreadItemsOncePerPeriodOnWorkingDays()
        {
            var organisation = AddAccount("AC1");
            var clerk = AddMember(organisation, "clerk@ac1.test");
            // Carl and eve have inbound access; dora gets the item only through a share.
            var carl = AddMember(organisation, "carl@ac1.test", inbound: true);
            var dora = AddMember(organisation, "dora@ac1.test");
            AddMember(organisation, "eve@ac1.test", inbound: true);
            AddInbound(organisation, i => i.PostItemId = AddSendItem(clerk, ("Case Handler", "carl@ac1.test")).Id);
            var shared = AddInbound(organisation, i => { i.StatusId = (int)InboundPostStatusTypes.Read; i.PostItemId = AddSendItem(clerk, ("Case Handler", "dora@ac1.test")).Id; });
            Save(new InboundPostItemShare { InboundPostItemId = shared.Id, SharedWithUserProfileId = dora.Id, SharedByUserProfileId = organisation.AdministratorUserProfile_Id });
            AddInbound(organisation, i => { i.StatusId = (int)InboundPostStatusTypes.Read; i.PostItemId = AddSendItem(clerk, ("Case Handler", "eve@ac1.test")).Id; });
            // Current settings are kept so finally can put them back even if a notification call
            // throws.
            var (start, end) = (Setting("CaseHandlerEmailNotificationStartHour"), Setting("CaseHandlerEmailNotificationEndHour"));
            SetAppSetting("CaseHandlerEmailNotificationStartHour", "-1");
            SetAppSetting("CaseHandlerEmailNotificationEndHour", "24");
            try
            {
                new InboundPostItemManager().NotifyInboundCaseHandlers();
                // A second run in the same period sends nothing more.
                new InboundPostItemManager().NotifyInboundCaseHandlers();
            }
            finally
            {
                SetAppSetting("CaseHandlerEmailNotificationStartHour", start);
                SetAppSetting("CaseHandlerEmailNotificationEndHour", end);
            }

            var today = DateTime.UtcNow;
            var workingDay = today.DayOfWeek != DayOfWeek.Saturday && today.DayOfWeek != DayOfWeek.Sunday; // the holidays are off today
            // The recipient list comes from the To: header line of each reminder mail, sorted.
            var reminded = Mails().Where(m => m.Contains("Subject: Unread Receive items")).Select(m => m.Split('\n').First(l => l.StartsWith("To: ")).Trim()).OrderBy(t => t);
            // On a working day carl and dora are reminded, eve's item counts as read, and on
            // weekends nobody is mailed.
            Assert.Equal(workingDay ? new[] { "To: carl@ac1.test", "To: dora@ac1.test" } : new string[0], reminded);
            // LastCaseHandlerNotificationSent is set only when a reminder actually went out.
            Assert.Equal(workingDay, Read(db => db.UserProfiles.Find(carl.Id).LastCaseHandlerNotificationSent) != null);
        }
    }
}
