/*
 * Manages the sharing of inbound post items with users in the same organisation. A share is a row
 * per item and user that is soft-deleted through IsDeleted and later re-activated rather than
 * duplicated. ShareUnshareWithUsers syncs an item's share rows to a requested user list, within
 * the sharer's permission, and emails each user newly given access. A share counts as visible to
 * its user only once the item's status is past AwaitingApproval and the item is either not split
 * or its split is completed. The unread count, GetAllForUser and the paging query apply this rule;
 * GetAllForItem does not. Other members report names, mark reads and list shares.
 */
using ElnoLix.CommonModels.Models;
using ElnoLix.DL;
using ElnoLix.BL.Managers.Contracts;
using ElnoLix.DL.Entities;
using ElnoLix.BL.Mapper;
using ElnoLix.BL.Model;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Data.Entity.Migrations;
using ElnoLix.Utilities.Enums;

namespace ElnoLix.BL.Managers
{
    public class InboundPostItemShareManager : BaseManager, IInboundShareManager
    {

        private EmailManager emailManager;
        private UserProfileManager userProfileManager;
        /// <summary>
        /// Sender address for share notification emails, read once per instance from the
        /// customNotificationsSender app setting.
        /// </summary>
        private readonly string sender = System.Configuration.ConfigurationManager.AppSettings["customNotificationsSender"];

        public InboundPostItemShareManager()
        {
            emailManager = new EmailManager();
            userProfileManager = new UserProfileManager();
        }

        /// <summary>
        /// Gets the number of unread items that have been shared with a user
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public int GetUnreadCountForUser(Guid userId)
        {
            // Counts the user's shares that are neither read nor deleted and whose item passes the
            // visibility rule.
            var query = DbContext.InboundPostItemShares
                .Where(inboundPostItemShare => inboundPostItemShare.SharedWithUserProfileId == userId
                                && inboundPostItemShare.IsRead != true && inboundPostItemShare.IsDeleted != true
                                && inboundPostItemShare.InboundPostItem.StatusId > (int)InboundPostStatusTypes.AwaitingApproval
                                && (!inboundPostItemShare.InboundPostItem.IsSplitItem || inboundPostItemShare.InboundPostItem.SplitStatusId >= (int)InboundSplitStatusTypes.SplitCompleted))
                .ToList().Count();

            return query;
        }

        /// <summary>
        /// Shares an inboundPost item
        /// </summary>
        /// <param name="inboundItemId"></param>
        /// <param name="shareWithUserIds"></param>
        public void ShareUnshareWithUsers(int inboundItemId, Guid[] shareWithUserIds, UserProfileModel shareByUserProfile, ShareTypes shareType = ShareTypes.ShareWithTeam)
        {

            var inboundItem = DbContext.InboundPostItems.Find(inboundItemId);
            // An item from another organisation ends the call with no change and no error. A
            // missing item does not stop the call.
            if (inboundItem != null && inboundItem.OrganizationId != shareByUserProfile.OrganizationId)
            {
                #pragma warning disable S2583 // Conditionally executed code should be reachable
                return;
                #pragma warning restore S2583 // Conditionally executed code should be reachable
            }
            var itemShares = DbContext.InboundPostItemShares.Where(itemShare => itemShare.InboundPostItemId == inboundItemId);

            // itemShares is a deferred query, so each later enumeration or Any reads the database
            // again.
            var existingShares = itemShares
                                    .Where(x => !x.IsDeleted)
                                    .Select(x => x.SharedWithUserProfileId) ?? Enumerable.Empty<Guid>();

            // The requested users who have no active share right now. ToList fixes this set before
            // any row is changed, so the emails at the end go only to users gaining access in this
            // call. Example: A is active and B is deleted, and the request is [B, C]. Then
            // newShares is [B, C], and A is not in it.
            var newShares = (shareWithUserIds?.Where(sharedUserId => !existingShares.Any(existingUserId => existingUserId == sharedUserId)) ?? Enumerable.Empty<Guid>())
                                    .ToList();

            // With InboundPost permission, every existing share whose user is not requested is
            // soft-deleted; a null list removes them all. In the example, A is marked deleted.
            if (shareByUserProfile.Permission.InboundPost)
            {
                // Delete any shares that already exist that are not in the new shares
                foreach (var itemShare in itemShares)
                {
                    if ((shareWithUserIds == null || !shareWithUserIds.Any(x => x == itemShare.SharedWithUserProfileId)))
                    {
                        itemShare.IsDeleted = true;
                        DbContext.InboundPostItemShares.AddOrUpdate(itemShare);
                    }
                }
            }
            else
            {
                // Without that permission, only shares to users who share a team with the sharer
                // can be removed. Shares to anyone else stay as they are, even if they are left
                // out of the request.
                var usersInSameTeams = userProfileManager.GetAllUsersInSameTeams(shareByUserProfile.Id).Select(x => x.Id).ToList();
                var validShares = new List<Guid>();
                foreach (var shareInList in itemShares)
                {
                    if (usersInSameTeams.Contains(shareInList.SharedWithUserProfileId))
                    {
                        validShares.Add(shareInList.SharedWithUserProfileId);
                    }
                }

                foreach (var itemShare in itemShares)
                {
                    if (validShares.Contains(itemShare.SharedWithUserProfileId))
                    {
                        if ((shareWithUserIds == null || !shareWithUserIds.Any(x => x == itemShare.SharedWithUserProfileId)))
                        {
                            itemShare.IsDeleted = true;
                            DbContext.InboundPostItemShares.AddOrUpdate(itemShare);
                        }
                    }
                }
            }

            // Removals are saved before the add pass, so the re-read itemShares reflects them.
            DbContext.SaveChanges();
            itemShares = DbContext.InboundPostItemShares.Where(itemShare => itemShare.InboundPostItemId == inboundItemId);
            // For each requested user with no row at all, a new unread share is added. A user with
            // a deleted row has that row restored, and its earlier IsRead and ReadDateTime are
            // kept. In the example, C gets a new row and B's row is undeleted.
            foreach (var shareId in shareWithUserIds ?? Enumerable.Empty<Guid>())
            {
                if (!itemShares.Any(x => x.SharedWithUserProfileId == shareId))
                {
                    var newItemShare = new InboundPostItemShare
                    {
                        InboundPostItemId = inboundItemId,
                        SharedWithUserProfileId = shareId,
                        SharedByUserProfileId = shareByUserProfile.Id,
                        IsRead = false,
                        ShareType = (int)shareType
                    };
                    DbContext.InboundPostItemShares.Add(newItemShare);
                } 
                else if (itemShares.Any(x => x.SharedWithUserProfileId == shareId && x.IsDeleted == true))
                {
                    var itemShare = itemShares.Where(x => x.SharedWithUserProfileId == shareId && x.IsDeleted == true).FirstOrDefault();
                    itemShare.IsDeleted = false;
                    DbContext.InboundPostItemShares.AddOrUpdate(itemShare);
                }
            }
            DbContext.SaveChanges();
            // Re-reads the item to put its UniqueNumberReference in the emails. Names and the
            // reference are HTML-encoded before they go into the HTML body.
            inboundItem = DbContext.InboundPostItems.Find(inboundItemId);
            foreach(var id in newShares ?? Enumerable.Empty<Guid>())
            {
                var user = DbContext.UserProfiles.Find(id);
                MailMessage message = new MailMessage();
                message.From = new MailAddress(sender);
                message.To.Add(user.Email);
                message.Subject = "Receive item has been shared with you";
                message.Body = "<!DOCTYPE html><html><head><meta name='viewport' content='width=device-width' /></head><body><div class='' style='padding: 15px;line-height: 24px;text-align: left;margin: 0;'>\r\n                                <p>Hello "
                              + WebUtility.HtmlEncode(user.FirstName + " " + user.LastName) + ",<br /><br />\r\n                                The receive item "
                              + WebUtility.HtmlEncode(Convert.ToString(inboundItem.UniqueNumberReference)) + " has been shared with you.<br /><br />\r\n                                Best wishes, \r\n                                <br />\r\n                                <br />\r\n                                Elnolix Support Team";
                message.IsBodyHtml = true;
                emailManager.Send(message);
            }
            
        }

        /// <summary>
        /// Returns the HTML-encoded full names of active shares, newest first, joined by "&lt;br
        /// /&gt;". This gives an empty string when the item has none.
        /// </summary>
        public string GetSharedUsersDisplay(int inboundItemId)
        {
            
            var itemShares = DbContext.InboundPostItemShares.Where(inboundPostItemShare => inboundPostItemShare.InboundPostItemId == inboundItemId && !inboundPostItemShare.IsDeleted)
                                                            .OrderByDescending(inboundPostItemShare => inboundPostItemShare.CreatedDate);

            var users = itemShares.ToList().Select(x => {
                var user = x.SharedWithUserProfile;
                return WebUtility.HtmlEncode(user.FirstName + " " + user.LastName);
            });

            var usersString = string.Join("<br />", users);

            return usersString;
        }

        /// <summary>
        /// Marks the sharing notification as read for a given user  
        /// </summary>
        /// <param name="postShareId"></param>
        public void MarkAsRead(int postShareId)
        {
            // Sets the read flag and a UTC timestamp on one share and saves it at once.
            var itemshare = DbContext.InboundPostItemShares.FirstOrDefault(ib => ib.Id == postShareId);
            itemshare.IsRead = true;
            itemshare.ReadDateTime = DateTime.UtcNow;
            DbContext.SaveChanges();
        }

        /// <summary>
        /// Gets all inboundpost shares for a given user
        /// </summary>
        /// <param name="shareWithUserId"></param>
        /// <param name="includeDeleted"></param>
        /// <returns></returns>
        public IQueryable<InboundPostItemShareModel> GetAllForUser(Guid shareWithUserId, bool includeDeleted = false)
        {
            // IsDeleted is compared for equality with includeDeleted, so true returns only deleted
            // shares, not deleted and active ones together.
            var postShares = DbContext.InboundPostItemShares
                            .Where(inboundPostItemShare => inboundPostItemShare.SharedWithUserProfileId == shareWithUserId
                                  && inboundPostItemShare.InboundPostItem.StatusId > (int)InboundPostStatusTypes.AwaitingApproval
                                  && inboundPostItemShare.IsDeleted == includeDeleted
                                  && (!inboundPostItemShare.InboundPostItem.IsSplitItem || inboundPostItemShare.InboundPostItem.SplitStatusId >= (int)InboundSplitStatusTypes.SplitCompleted))
                            .OrderByDescending(inboundPostItemShare => inboundPostItemShare.CreatedDate);


            // The projection to InboundPostItemShareModel stays an IQueryable, so callers can
            // still compose it before it runs.
            return postShares.To<InboundPostItemShareModel>();
        }

        public IQueryable<InboundPostItemShareModel> GetAllForItem(int inboundItemId, bool includeDeleted = false)
        {
            // Lists shares by item, newest first, with no status or split filter. As in
            // GetAllForUser, includeDeleted true returns only deleted shares.
            var postShares = DbContext.InboundPostItemShares
                .Where(inboundPostItemShare => inboundPostItemShare.InboundPostItemId == inboundItemId && inboundPostItemShare.IsDeleted == includeDeleted)
                .OrderByDescending(inboundPostItemShare => inboundPostItemShare.CreatedDate);


            return postShares.To<InboundPostItemShareModel>();
        }

        /// <summary>
        /// A page of the items shared with the user, as GetAllForUser lists them.
        /// </summary>
        public Paginator<InboundPostItemShareDetails> GetInboundItemsForUserPaging(Guid id, int page, int numberOfItems, string orderBy, bool isAcsending, Dictionary<string, object> filters = null, bool includeDeleted = false)
        {
            // Uses the same user, deletion and visibility filter as GetAllForUser.
            var shares = DbContext.InboundPostItemShares
                .Where(x => x.SharedWithUserProfileId == id && x.IsDeleted == includeDeleted
                            && x.InboundPostItem.StatusId > (int)InboundPostStatusTypes.AwaitingApproval
                            && (!x.InboundPostItem.IsSplitItem || x.InboundPostItem.SplitStatusId >= (int)InboundSplitStatusTypes.SplitCompleted));
            // The detail projection is built from the filtered shares' items and joined back on
            // the item id, so each page row has both share fields and item details.
            var items = InboundPostItemManager.ToDetails(DbContext, shares.Select(x => x.InboundPostItem));
            var query = shares.Join(items, s => s.InboundPostItemId, i => i.Id, (s, i) => new InboundPostItemShareDetails
            {
                Id = s.Id,
                InboundPostItemId = s.InboundPostItemId,
                InboundPostItem = i,
                IsRead = s.IsRead,
                ReadDateTime = s.ReadDateTime,
                CreatedDate = s.CreatedDate,
                IsDeleted = s.IsDeleted
            });
            // orderBy defaults to CreatedDate when null, and isAcsending picks the sort direction.
            // The filters are passed to the Paginator unchanged.
            return new Paginator<InboundPostItemShareDetails>(DbContext, page, numberOfItems, orderBy ?? "CreatedDate",
                isAcsending ? OrderDirection.Ascending : OrderDirection.Descending, filters, null, query);
        }
    }
}
