/*
 * Shares selected post items with support. Each id is base64-decoded to an integer key; items in
 * the Post Tray get share details created or refreshed with an expiry, and a notification email
 * goes to the support address read from configuration. Items outside the tray are skipped and
 * listed by URN in the returned message. Email errors, including a failed email manager setup in
 * the constructor, are logged and do not stop the sharing. All changes are saved by one
 * SaveChanges after the loop.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using ElnoLix.BL.Loggers;
using ElnoLix.BL.Managers.Contracts;
using ElnoLix.BL.Model.EmailModels;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Helper;

namespace ElnoLix.BL.Managers
{
	public class PostItemsManager : BaseManager, IPostItemsManager
	{
		private MvcEmailManager emailManager;
		private readonly NLogLogger logger;
		/// <summary>
		/// Read once per instance; every share email goes to this address.
		/// </summary>
		private readonly string smptEmail = System.Configuration.ConfigurationManager.AppSettings["smptEmail"];
		public PostItemsManager()
		{
			logger = new NLogLogger("post-items-manager");
			try
			{
				emailManager = new MvcEmailManager();
			}
			catch (Exception e)
			{
				logger.LogError("Cound not create an instance of EmailManager", e);
			}
		}
		public string ShareItems(string[] selectedPostItems, UserProfile currentUser, int minutes)
		{
			var userId = currentUser.Id;
			var dateNow = DateTime.UtcNow;
			// Every item shares one expiry: minutes 30 at 10:00 UTC gives 10:30 UTC.
			var endDate = dateNow.AddMinutes(minutes);
			var notInTrayURNs = new List<string>();
			foreach (var s in selectedPostItems)
			{
				var id = int.Parse(StringHelper.Base64Decode(s));
				var postItem = DbContext.PostItems.Find(id);
				if (postItem.StatusId != (int)ElnoLix.Utilities.Enums.PostStatusTypes.PostTray)
				{
					notInTrayURNs.Add(postItem.UniqueNumberReference);
				}
				else
				{
					// An existing share record is reused, so sharing again moves its user and
					// expiry instead of adding a record.
					if (postItem.ShateDetails != null)
					{
						postItem.ShateDetails.UserId = userId;
						postItem.ShateDetails.EndDate = endDate;
						postItem.ShateDetails.UpdatedDate = DateTime.UtcNow;
					}
					else
					{
						postItem.ShateDetails = new ShareDetails()
						{
							UserId = userId,
							EndDate = endDate,
							CreatedDate = DateTime.UtcNow
						};
					}
					var model = new ShareItemEmailModel
					{
						To = smptEmail,
						Subject = currentUser.Organization.Name + "/" + currentUser.Organization.AccountNumber + " has shared an item with Support",
						ShareDate = dateNow,
						URN = postItem.UniqueNumberReference,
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
						if (emailManager != null)
						{
							emailManager.SendShareItemEmail(model);
						}
					}
					catch (Exception e)
					{
						logger.LogError("Error SendShareItemEmail", e);
					}
				}
			}

			// Because saving happens once after the loop, an exception partway through leaves no
			// share changes stored. Emails for earlier items may already have been sent.
			DbContext.SaveChanges();

			// Null means every item was shared; otherwise the message lists the skipped URNs
			// joined by commas.
			return notInTrayURNs.Any()
				? "Unable to share items because they are not in Post Tray: " + string.Join(",", notInTrayURNs)
				: null;
		}
	}
}
