/*
 * Records that a user has shared data items for a time window and emails a support notice for each
 * item. The array overload decodes each Base64 id, stamps the item's ShateDetails with the user
 * and end time, saves, then sends the email. The list overload turns URNs into ids, encodes them
 * the same way and passes them on to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ElnoLix.BL.Loggers;
using ElnoLix.BL.Model.EmailModels;
using System.Configuration;
using ElnoLix.DL.Entities;
using ElnoLix.BL.Managers.Contracts;
using ElnoLix.Utilities.Helper;

namespace ElnoLix.BL.Managers
{
    /// <summary>
    /// These are all done by the UserProfile
    /// </summary>
    public class DataItemShareManager : BaseManager, IDataItemShareManager
    {
        /// <summary>
        /// Every share notice goes to this configured address, not to the sharing user.
        /// </summary>
        private readonly string smptEmail = System.Configuration.ConfigurationManager.AppSettings["smptEmail"];

        private readonly MvcEmailManager mvcEmailManager;
        private readonly NLogLogger _logger;

        public DataItemShareManager()
        {
            _logger = new NLogLogger(typeof(DataItemShareManager).Name);
            // A failure to build the email manager is logged rather than thrown, so the instance
            // is still created.
            try
            {
                mvcEmailManager = new MvcEmailManager();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
            }
        }

        public void ShareItems(string[] selectedDataItems, UserProfile currentUser, int shareInterval)
        {
            Guid userId = currentUser.Id;
            // Taken once before the loop, so all items in one call share the same pair of dates:
            // shareInterval 30 at 10:00 UTC gives an EndDate of 10:30 UTC.
            DateTime sharedDate = DateTime.UtcNow;
            DateTime endDateTime = sharedDate.AddMinutes(shareInterval);
            foreach (string encodedId in selectedDataItems)
            {
                int itemId = Int32.Parse(StringHelper.Base64Decode(encodedId));
                DataItem dataItem = DbContext.DataItems.Find(itemId);
                // An existing share is overwritten in place and keeps its CreatedDate.
                if (dataItem.ShateDetails != null)
                {
                    dataItem.ShateDetails.UserId = userId;
                    dataItem.ShateDetails.EndDate = endDateTime;
                    dataItem.ShateDetails.UpdatedDate = DateTime.UtcNow;
                }
                else
                {
                    dataItem.ShateDetails = new ShareDetails
                    {
                        UserId = userId,
                        EndDate = endDateTime,
                        CreatedDate = DateTime.UtcNow
                    };
                }
                // Each item is saved before its email is sent, so a failed send still leaves the
                // share recorded.
                DbContext.SaveChanges();
                

                ShareItemEmailModel model = new ShareItemEmailModel
                {
                    To = smptEmail,
                    Subject = $"{currentUser.Organization.Name}/{currentUser.Organization.AccountNumber} has shared an item with Support",
                    ShareDate = sharedDate,
                    URN = dataItem.URN,
                    AccountName = currentUser.Organization.Name,
                    AccoundCode = currentUser.Organization.AccountNumber,
                    UserFirstName = currentUser.FirstName,
                    UserLastname = currentUser.LastName,
                    UserEmail = currentUser.Email,
                    UserOfficePhone = currentUser.OfficePhone,
                    UserMobilePhone = currentUser.MobilePhone
                };
                try
                {
                    mvcEmailManager.SendShareItemEmail(model);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex.Message);
                }
            }
        }

        public void ShareItems(List<string> urns, UserProfile currentUser, int minutes)
        {
            // URNs that match no item are skipped.
            List<int> selectedIds = DbContext.DataItems.Where(x => urns.Contains(x.URN)).Select(x => x.Id).ToList();
            List<string> encodedIds = new List<string>();
            // Each id becomes the Base64 of its decimal text, so 42 becomes "NDI=", the form the
            // array overload decodes and parses.
            selectedIds.ForEach(x => encodedIds.Add(Convert.ToBase64String(Encoding.UTF8.GetBytes(x.ToString()))));
            ShareItems(encodedIds.ToArray(), currentUser, minutes);
        }
    }
}
