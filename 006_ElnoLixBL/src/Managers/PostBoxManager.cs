/*
 * Manages post box records through the inherited DbContext. It covers lookups of a user's active
 * boxes, creation and update that clear settings the chosen split type does not use, soft
 * deletion, update logging, the default box stored on the user profile, team-box listing per
 * organization, and a paged free-text search for system admins. Every write method calls
 * SaveChanges itself, so each call is its own unit of work. Deletion only sets IsDeleted, which is
 * why the active lookups filter on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using LinqKit;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Enums;
using ElnoLix.BL.Model;
using ElnoLix.BL.Extensions;
using ElnoLix.Utilities.Helper;
using ElnoLix.BL.Managers.Contracts;

namespace ElnoLix.BL.Managers
{
	public class PostBoxManager : BaseManager, IPostboxManager
	{
		/// <summary>
		/// Returns an unexecuted query of non-deleted boxes that the user either owns or can reach
		/// as a member of any team linked to the box, so team membership grants access as well as
		/// ownership.
		/// </summary>
		public IQueryable<PostBox> GetActivePostboxes(Guid? userProfileId)
		{
			return DbContext.PostBoxes.Where(p => !p.IsDeleted && (p.UserProfileId == userProfileId || p.Teams.Any(t => t.Team.TeamMembers.Any(m => m.UserProfileId == userProfileId))));
		}
		public PostBox GetActivePostbox(Guid? userProfileId, string name)
		{
			// Names are compared in lower case, so "Inbox" and "INBOX" are the same box. Only
			// boxes the user owns directly count, not team boxes, and the first match is returned,
			// or null when there is none.
			return DbContext.PostBoxes.FirstOrDefault(p => p.UserProfileId == userProfileId && p.IsDeleted == false && p.Name.ToLower() == name.ToLower());
		}
		public Guid Save(Guid UserProfileId, PostBox postBox)
		{
			// Any Id the caller set is replaced, so the returned value is the only reliable key
			// for the new row.
			postBox.Id = Guid.NewGuid();
			postBox.UserProfileId = UserProfileId;
			// Page matters only for page splits, and the barcode keyword and region only for
			// dynamic barcode splits. Clearing the rest keeps settings from another split type out
			// of the stored row.
			if (postBox.splitType != SplitTypes.Page)
				postBox.Page = null;
			if (postBox.splitType != SplitTypes.DynamicBarcode)
			{
				postBox.Keyword = null;
				postBox.X = null;
				postBox.Y = null;
				postBox.Width = null;
				postBox.Height = null;
			}
			DbContext.PostBoxes.Add(postBox);
			DbContext.SaveChanges();
			return postBox.Id;
		}

		public PostBox GetPostBoxById(Guid? id)
		{
			return DbContext.PostBoxes.FirstOrDefault(p => p.Id == id);
		}

		public void Update(PostBox postBox, Guid? UserProfileId = null)
		{
			// An unknown Id makes the method do nothing, and no error is raised.
			var posboxToUpdate = DbContext.PostBoxes.FirstOrDefault(p => p.Id == postBox.Id);
			if (posboxToUpdate != null)
			{
				posboxToUpdate.Name = postBox.Name;
				posboxToUpdate.splitType = postBox.splitType;
				// Follows the same rule as Save: fields of split types that were not chosen are
				// nulled rather than copied. Switching from DynamicBarcode to Page therefore wipes
				// the keyword and region.
				if (postBox.splitType != SplitTypes.Page)
					posboxToUpdate.Page = null;
				else
					posboxToUpdate.Page = postBox.Page;
				if (postBox.splitType != SplitTypes.DynamicBarcode)
				{
					posboxToUpdate.Keyword = null;
					posboxToUpdate.X = null;
					posboxToUpdate.Y = null;
					posboxToUpdate.Width = null;
					posboxToUpdate.Height = null;
				}
				else
				{
					posboxToUpdate.Keyword = postBox.Keyword;
					posboxToUpdate.X = postBox.X;
					posboxToUpdate.Y = postBox.Y;
					posboxToUpdate.Width = postBox.Width;
					posboxToUpdate.Height = postBox.Height;
				}
				// Fields not assigned here, such as IsDeleted, keep their stored values.
				posboxToUpdate.sideType = postBox.sideType;
				posboxToUpdate.colorType = postBox.colorType;
				posboxToUpdate.deliveryType = postBox.deliveryType;
				posboxToUpdate.PBID = postBox.PBID;
				posboxToUpdate.AllowProcessAttachments = postBox.AllowProcessAttachments;
				posboxToUpdate.ShowPreview = postBox.ShowPreview;
				posboxToUpdate.DRE = postBox.DRE;
				posboxToUpdate.IsEasyMailer = postBox.IsEasyMailer;
				posboxToUpdate.MailmergeTemplateId = postBox.MailmergeTemplateId;
				// Ownership moves only when a different profile id is passed; null keeps the
				// current owner.
				if (UserProfileId != null && UserProfileId != posboxToUpdate.UserProfileId)
				{
					posboxToUpdate.UserProfileId = UserProfileId.Value;
				}
				DbContext.SaveChanges();
			}
		}
		public string Delete(Guid id)
		{
			// This is a soft delete: the row stays and only IsDeleted is set. The method returns
			// an empty string when no box has the id, and otherwise the owner's email.
			var postBoxToDelete = DbContext.PostBoxes.FirstOrDefault(p => p.Id == id);
			if (postBoxToDelete == null)
				return string.Empty;
			postBoxToDelete.IsDeleted = true;
			DbContext.SaveChanges();
			return postBoxToDelete.UserProfile.Email;
		}

		public void LogUpdate(Guid userProfileId, Guid postboxId, ActionTypes actionType)
		{
			// Each call adds one audit row stamped with UTC time and saves it at once.
			DbContext.PostboxUpdateLogs.Add(new PostboxUpdateLog
			{
				UserprofileId = userProfileId,
				PostboxId = postboxId,
				ActionType = actionType,
				CreatedDate = DateTime.UtcNow
			});
			DbContext.SaveChanges();
		}
		
		
		public IList<PostBox> GetFilteredPostItemsForSystemAdmin(PostBoxesSearchModel model, out int totalResultsCount, out int filteredResultsCount)
		{
			// Deleted boxes are not excluded here. Both counts are the same number, the rows that
			// pass the search predicate. For paging, start 20 and length 10 return the 21st to
			// 30th rows in sort order.
			var predicate = BuildDynamicWhereClause(model.SearchBy);
			var postItems = DbContext.PostBoxes.OrderBy(model.SortByFormatted, model.SortDir).Where(predicate).Skip(model.start).Take(model.length).ToList();
			totalResultsCount = DbContext.PostBoxes.Where(predicate).Count();
			filteredResultsCount = totalResultsCount;
			return postItems;
		}


		public PostBox GetUserDefaultPostbox(Guid userProfileId)
		{
			// Returns null when the user is missing or the stored default id matches no box. A
			// found box is returned without checking IsDeleted.
			var user = DbContext.UserProfiles.FirstOrDefault(x => x.Id == userProfileId);
			if (user != null)
			{
				var postbox = DbContext.PostBoxes.FirstOrDefault(x => x.Id == user.DefaultPostboxId);
				return postbox;
			}

			return null;
		}

		public void SetUserDefaultPostbox(Guid userProfileId, Guid defaultPostboxId)
		{
			var user = DbContext.UserProfiles.FirstOrDefault(x => x.Id == userProfileId);
			if (user == null)
				return;
			// The id is stored as given, without checking that such a box exists. A missing user
			// makes this a no-op.
			user.DefaultPostboxId = defaultPostboxId;
			DbContext.SaveChanges();
		}
		public void RemoveUserDefaultPostbox(Guid userProfileId)
		{
			var user = DbContext.UserProfiles.FirstOrDefault(x => x.Id == userProfileId);
			if (user == null)
				return;
			// With the default id cleared, GetUserDefaultPostbox finds no box for this user.
			user.DefaultPostboxId = null;
			DbContext.SaveChanges();
		}

		public IEnumerable<PostBox> GetTeamPostBoxesByOrganizationId(int organizationId)
		{
			// Returns null for an unknown organization but an unexecuted, possibly empty query for
			// a known one, so callers must handle both. The query includes only non-deleted team
			// boxes whose owner belongs to the organization.
			var org = DbContext.Organizations.FirstOrDefault(x => x.Id == organizationId);
			if (org != null)
			{
				var postBoxes = from p in DbContext.PostBoxes
					join u in DbContext.UserProfiles on p.UserProfileId equals u.Id
					where u.OrganizationId == organizationId && p.IsTeamBox && !p.IsDeleted
					select p;

				return postBoxes;
			}

			return null;
		}

		private Expression<Func<PostBox, bool>> BuildDynamicWhereClause(string searchValue)
		{
			// In LinqKit, the true start value matches every row while no condition has been
			// added, so an empty search returns all boxes. The first Or replaces that default, so
			// afterwards a row must match at least one term.
			var predicate = PredicateBuilder.New<PostBox>(true);
			if (!string.IsNullOrWhiteSpace(searchValue))
			{
				searchValue = searchValue.ToLower();
				predicate = predicate.Or(p =>p.Name.ToLower().Contains(searchValue));
				// Enum values are matched by their description text. If the lower-cased search
				// text is part of a value's lower-cased description, boxes with that value are
				// included, so part of a label is enough to find them.
				if (TypeHelper.ToDescription(SplitTypes.NoSplit).ToLower().Contains(searchValue))
				{
					predicate = predicate.Or(p => p.splitType == SplitTypes.NoSplit);
				}

				if (TypeHelper.ToDescription(SplitTypes.DynamicBarcode).ToLower().Contains(searchValue))
				{
					predicate = predicate.Or(p => p.splitType == SplitTypes.DynamicBarcode);
				}

				if (TypeHelper.ToDescription(SplitTypes.Page).ToLower().Contains(searchValue))
				{
					predicate = predicate.Or(p => p.splitType == SplitTypes.Page);
				}

				if (TypeHelper.ToDescription(PrintColorTypes.Mono).ToLower().Contains(searchValue))
				{
					predicate = predicate.Or(p => p.colorType == PrintColorTypes.Mono);
				}

				if (TypeHelper.ToDescription(PrintColorTypes.Color).ToLower().Contains(searchValue))
				{
					predicate = predicate.Or(p => p.colorType == PrintColorTypes.Color);
				}

				if (TypeHelper.ToDescription(SideTypes.DoubleSided).ToLower().Contains(searchValue))
				{
					predicate = predicate.Or(p => p.sideType == SideTypes.DoubleSided);
				}

				if (TypeHelper.ToDescription(SideTypes.SingleSided).ToLower().Contains(searchValue))
				{
					predicate = predicate.Or(p => p.sideType == SideTypes.SingleSided);
				}

				if (TypeHelper.ToDescription(DeliveryTypes.DataCenter).ToLower().Contains(searchValue))
				{
					predicate = predicate.Or(p => p.deliveryType == DeliveryTypes.DataCenter);
				}

				if (TypeHelper.ToDescription(DeliveryTypes.Print).ToLower().Contains(searchValue))
				{
					predicate = predicate.Or(p => p.deliveryType == DeliveryTypes.Print);
				}

				// Free-text terms also cover PBID, the owner's email, and the owner's organization
				// account number and name, all compared in lower case.
				predicate = predicate.Or(p => p.PBID.ToLower().Contains(searchValue));
				predicate = predicate.Or(p => p.UserProfile.Email.ToLower().Contains(searchValue));
				predicate = predicate.Or(p => p.UserProfile.Organization.AccountNumber.ToLower().Contains(searchValue));
				predicate = predicate.Or(p => p.UserProfile.Organization.Name.ToLower().Contains(searchValue));
			}

			return predicate;
		}
	}
}
