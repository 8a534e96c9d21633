/*
 * Manages document rules stored through DbContext. It finds the rules that apply to a posted batch
 * or to receive processing, builds the dropdown lists used when editing a rule, and adds, replaces
 * or soft-deletes rules. Rules for a posted batch are read through a memory cache keyed by
 * submission, organisation, user and department, while every other query goes straight to the
 * database. Entities and models are converted with Mapper. Department lists are stored on the
 * entity as one comma-joined string but are handled on the model as a list of strings. Rule
 * attachments are saved to a local folder, copied to S3, and the local copy is removed once the
 * store succeeds.
 */
using ElnoLix.BL.Loggers;
using ElnoLix.BL.Model;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities;
using ElnoLix.Utilities.Enums;
using ElnoLix.Utilities.Helper;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace ElnoLix.BL.Managers
{
    public class DocumentRuleManager : BaseManager
    {
        UserProfileManager userProfileManager;
        S3StorageManager s3StorageManager;
        NLogLogger logger;
        MemoryCacheManager memCache;

        /// <summary>Parameterless Constructor
        /// </summary>
        public DocumentRuleManager() : this(new UserProfileManager(), new S3StorageManager(null, null, null))
        {
        }

        /// <summary>
        /// Read once per instance from app settings and used only by UploadRuleFile as the S3
        /// bucket for attachments.
        /// </summary>
        private readonly string amazonBucketName = System.Configuration.ConfigurationManager.AppSettings["AmazonBucketNameDocumentRuleFiles"];
        /// <summary>
        /// Only the two managers are injected; the logger and the cache are always created here
        /// under the name "document-rule-manager".
        /// </summary>
        public DocumentRuleManager(UserProfileManager upManager, S3StorageManager s3StorageManager)
        {
            userProfileManager = upManager;
            this.s3StorageManager = s3StorageManager;
            logger = new NLogLogger("document-rule-manager");
            memCache = new MemoryCacheManager("document-rule-manager");
        }

        public IQueryable<DocumentRuleModel> SearchRules(string code = "")
        {

            // The deleted and code filters run in the database, but ToList loads the rows before
            // mapping. The returned IQueryable is therefore over an in-memory list, and further
            // filters on it never reach the database. A null or empty code returns every
            // non-deleted rule.
            IQueryable<DocumentRuleModel> rules = DbContext.DocumentRules.Where(r => !r.IsDeleted && (string.IsNullOrEmpty(code) || r.RuleCode == code)).ToList().Select(x => Mapper.GetMappedObject<DocumentRule, DocumentRuleModel>(x)).AsQueryable();
            return rules;
        }

        public List<DocumentRuleModel> GetDocumentRules(PostBatch pb)
        {
            Guid userId = pb.PostedByUserProfileId;
            // The department is lower-cased so it can be matched against lower-cased stored
            // departments. A null department becomes empty, and an empty department matches no
            // Departments-scoped rule.
            string department = pb.UserProfile.Department == null ? string.Empty : pb.UserProfile.Department.ToLower();
            int organizationId = pb.UserProfile.OrganizationId;
            int? documentSubmissionId = pb.DocumentSubmissionId;
            // The key combines the submission id with the organisation, user and department, so
            // batches from different users, departments or organisations never share a cached
            // list.
            string cacheKey = "GetDocumentRules_" + documentSubmissionId + "_" + organizationId + "_" + userId + "_" + department;
            // A missing or expired entry comes back as null, which triggers the database load
            // below.
            List<DocumentRuleModel> rules = (List<DocumentRuleModel>)memCache.GetValue(cacheKey);
            if (rules == null)
            {
                logger.LogInfo($"Document rule cache is empty for DocumentSubmissionId: {documentSubmissionId}. Getting document rules from the database.");

                // Only Send-category, non-deleted rules are read. A rule is kept in three cases:
                // it is an All rule of the batch's organisation; it is a Some rule listing the
                // user in RuleUsers; or it is a Departments rule of the organisation whose stored
                // department string contains the department as a substring.
                rules = DbContext.DocumentRules.AsNoTracking()

                //This second "Where" is for test purposes
                .Where(r => r.ProductCategoryId == (int)ProductCategoryTypes.Send)
                .Where(r => !r.IsDeleted)

                .Where(r =>
                (r.ApplyTo == ApplyTo.All && r.OrganizationId == organizationId) ||
                (r.ApplyTo == ApplyTo.Some && r.RuleUsers.Any(u => u.UserId == userId)) ||
                (r.ApplyTo == ApplyTo.Departments && r.OrganizationId == organizationId && department != null && department != "" && r.RuleDepartments.ToLower().Contains(department)))

                .ToList().Select(x => Mapper.GetMappedObject<DocumentRule, DocumentRuleModel>(x))
                .ToList();

                // The database test is a substring match on the joined string, so the department
                // "sales" also matches a stored "Presales". This in-memory pass keeps a
                // Departments rule only if one entry of its list, lower-cased, equals the
                // department exactly. Rules with any other ApplyTo value pass unchanged.
                rules = rules.Where(r => r.ApplyTo != ApplyTo.Departments || (r.ApplyTo == ApplyTo.Departments && r.RuleDepartments.Select(x => x.ToLower()).Contains(department))).ToList();
                // The list lives for 12 hours from now. AddRule, UpdateRule and DeleteRule do not
                // clear this entry, so a batch can see the earlier list until it expires.
                memCache.Add(cacheKey, rules, DateTimeOffset.UtcNow.AddHours(12));
            }

            return rules;
        }

        //This will be used by job aggregate to find rules when a text file is in process (postbatch does not exist yet)
        public List<DocumentRuleModel> GetReceiveRules(int organizationId)
        {
            // Receive rules are matched only by organisation with ApplyTo All; user and department
            // scopes are not considered, and the result is not cached.
            List<DocumentRuleModel> rules = DbContext.DocumentRules.AsNoTracking()

                //This second "Where" is for test purposes
                .Where(r => r.ProductCategoryId == (int)ProductCategoryTypes.Receive)
                .Where(r => !r.IsDeleted)

                .Where(r =>
                r.ApplyTo == ApplyTo.All && r.OrganizationId == organizationId)
                .ToList()
                .Select(x => Mapper.GetMappedObject<DocumentRule, DocumentRuleModel>(x)).ToList();
            return rules;
        }

        public DocumentRuleModel GetDocumentRuleById(int ruleId)
        {
            // The id must belong to an existing, non-deleted rule; otherwise rule is null and the
            // next lines dereference it.
            DocumentRule rule = DbContext.DocumentRules.FirstOrDefault(r => r.IsDeleted == false && r.Id == ruleId);
            DocumentRuleModel ruleModel = this.Mapper.GetMappedObject<DocumentRule, DocumentRuleModel>(rule);
            // This replaces whatever the mapper produced by splitting the stored string and
            // trimming each part, so "Sales, HR" becomes ["Sales", "HR"]. A null or empty string
            // gives an empty list.
            ruleModel.RuleDepartments = (String.IsNullOrEmpty(rule.RuleDepartments) ? new List<string>() : rule.RuleDepartments.Split(',').Select(x => x.Trim()).ToList());

            return ruleModel;
        }

        public string UploadRuleFile(string ruleCode, HttpPostedFileBase ruleAttachment)
        {
            // A fresh GUID goes into the stored file name, so two uploads with the same original
            // name do not overwrite each other.
            Guid submissionAttachmentKey = Guid.NewGuid();
            DirectoryInfo uploadFolder = FileHelper.GetUploadFolder(ruleCode, "~/DocumentRuleFiles");

            string uniqueFileName = FileHelper.GetUniqueFileName(submissionAttachmentKey.ToString(), ruleAttachment.FileName);
            string filePath = Path.Combine(uploadFolder.FullName, uniqueFileName);

            ruleAttachment.SaveAs(filePath);

            // An empty string signals that the S3 store failed; in that case the local file is
            // left in place.
            if (this.s3StorageManager.Store(filePath, uniqueFileName, amazonBucketName))
            {
                // Cleanup failures are only logged, so a successful upload still returns its name.
                // Directory.Delete without the recursive flag removes the folder only when it is
                // empty.
                try { File.Delete(filePath); } catch { this.logger.LogInfo($"Cannot delete file {uniqueFileName}"); }
                try { Directory.Delete(Path.GetDirectoryName(filePath)); } catch { this.logger.LogInfo($"Cannot delete folder {Path.GetDirectoryName(filePath)}"); }

                return uniqueFileName;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// The list starts with a "Please Select" item whose value is -1, followed by all
        /// organisations ordered by name.
        /// </summary>
        public IEnumerable<SelectListItem> GetAllOrganizationList(int? ruleId = null)
        {
            List<SelectListItem> result = new List<SelectListItem>();
            result.Add(new SelectListItem
            {
                Text = "Please Select",
                Value = (-1).ToString()
            });

            int selectedOrganizationId = -1;

            if (ruleId.HasValue)
            {
                // This lookup does not filter deleted rules. A ruleId that matches no rule leaves
                // FirstOrDefault null, and reading OrganizationId then throws.
                selectedOrganizationId = DbContext.DocumentRules.FirstOrDefault(r => r.Id == ruleId).OrganizationId;
            }
  
            // Each item's text reads "Name (AccountNumber)" and its value is the organisation id.
            // The item is marked selected only when its id equals the rule's organisation.
            result.AddRange(DbContext.Organizations.OrderBy(o => o.Name).Select(x => new SelectListItem { Text = x.Name + " " + "(" + x.AccountNumber + ")", Value = x.Id.ToString(), Selected = selectedOrganizationId == x.Id }));

            return result.AsEnumerable();
        }

        public bool AddRule(DocumentRuleModel ruleModel)
        {
            try
            {
                DocumentRule documentRule = this.Mapper.GetMappedObject<DocumentRuleModel, DocumentRule>(ruleModel);
                // The model's department list is joined without spaces, so ["Sales", "HR"] is
                // stored as "Sales,HR".
                documentRule.RuleDepartments = String.Join(",", ruleModel.RuleDepartments);
                foreach (var action in documentRule.Actions)
                {
                    action.CreatedDate = DateTime.UtcNow;

                }

                foreach (var condition in documentRule.TriggerConditions)
                {
                    condition.CreatedDate = DateTime.UtcNow;
                    // Clearing these navigation objects means Add inserts only the condition rows,
                    // not the Trigger or Operator objects the mapper may have attached.
                    condition.Trigger = null;
                    condition.Operator = null;
                }

                documentRule.CreatedDate = DateTime.UtcNow;

                DbContext.DocumentRules.Add(documentRule);
                DbContext.SaveChanges();

            }
            catch (Exception e)
            {
                // Any failure, including mapping or saving, is logged and reported as false
                // instead of being thrown.
                logger.LogError($"Error adding rule {e}");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Unlike AddRule, this method has no try/catch, so errors propagate to the caller. The id
        /// must match a non-deleted rule, or entity is null.
        /// </summary>
        public void UpdateRule(DocumentRuleModel ruleModel)
        {
            DocumentRule entity = DbContext.DocumentRules.FirstOrDefault(r => r.Id == ruleModel.Id && !r.IsDeleted);

            entity.RuleCode = ruleModel.RuleCode;
            entity.ProductCategoryId = ruleModel.ProductCategoryId;
            entity.LogicalOperator = ruleModel.LogicalOperator;
            entity.OrganizationId = ruleModel.OrganizationId;
            entity.ApplyTo = ruleModel.ApplyTo;
            entity.RuleDepartments = String.Join(",", ruleModel.RuleDepartments);

            // The child collection is copied before the loop so that removing rows does not change
            // the collection being enumerated. Users, conditions and actions are all replaced
            // wholesale rather than merged.
            List<DocumentRuleUsers> users = entity.RuleUsers.ToList();
            foreach (var user in users)
            {
                DbContext.DocumentRuleUsers.Remove(user);
            }
            entity.RuleUsers = ruleModel.RuleUsers.Select(r => this.Mapper.GetMappedObject<DocumentRuleUsersModel, DocumentRuleUsers>(r)).ToList();

            List<TriggerCondition> conditions = entity.TriggerConditions.ToList();
            foreach (var condition in conditions)
            {
                DbContext.TriggerConditions.Remove(condition);
            }
            // New conditions get the same treatment as in AddRule: a timestamp, and Trigger and
            // Operator set to null so those related rows are not inserted again.
            List<TriggerCondition> triggerConditions = ruleModel.TriggerConditions.Select(t => this.Mapper.GetMappedObject<TriggerConditionModel, TriggerCondition>(t)).ToList();
            foreach (TriggerCondition condition in triggerConditions)
            {
                condition.CreatedDate = DateTime.UtcNow;
                condition.Trigger = null;
                condition.Operator = null;
            }

            entity.TriggerConditions = triggerConditions;

            List<RuleAction> actions = entity.Actions.ToList();
            foreach (var action in actions)
            {
                DbContext.RuleActions.Remove(action);
            }
            List<RuleAction> newActions = ruleModel.Actions.Select(a => this.Mapper.GetMappedObject<RuleActionModel, RuleAction>(a)).ToList();
            foreach (RuleAction action in newActions)
            {
                action.CreatedDate = DateTime.UtcNow;
            }
            entity.Actions = newActions;

            entity.UpdatedDate = DateTime.UtcNow;

            // A single SaveChanges commits the field updates, the child deletions and the child
            // insertions together.
            DbContext.SaveChanges();
        }

        /// <summary>
        /// The rule is soft-deleted by setting IsDeleted; the row itself stays. An unknown id
        /// causes a null dereference, which is caught and returned as false. An already deleted
        /// rule is accepted again and only its UpdatedDate changes.
        /// </summary>
        public bool DeleteRule(int ruleId, string removedByUser)
        {
            DocumentRule dr;
            try
            {
                dr = DbContext.DocumentRules.FirstOrDefault(r => r.Id == ruleId);
                dr.IsDeleted = true;
                dr.UpdatedDate = DateTime.UtcNow;

                DbContext.SaveChanges();
                logger.LogInfo("Rule " + dr.RuleCode + " removed by " + removedByUser);
            }
            catch (Exception e)
            {
                logger.LogError($"Error deleting rule {e}");
                return false;
            }

            return true;
        }

        public bool UserHasPAFRule(Guid userId)
        {
            // The profile is loaded through UserProfileManager and then passed to the overload
            // below.
            UserProfile refinedUser = userProfileManager.GetUserProfileById(userId);

            return UserHasPAFRule(refinedUser);
        }


        public bool UserHasPAFRule(UserProfile user)
        {
            IQueryable<DocumentRule> rules = DbContext.DocumentRules
                .Where(r => r.OrganizationId == user.OrganizationId && r.IsDeleted == false);

            // This runs as one Any query in the database. It returns true when any non-deleted
            // rule of the user's organisation has an action whose rule type id is 22.
            return rules.Any(d => d.Actions.Any(a => a.DocumentRuleType.Id == 22));
        }

        public IEnumerable<SelectListItem> GetRuleTypes()
        {
            List<SelectListItem> result = new List<SelectListItem>();
            result.Add(new SelectListItem
            {
                Text = "Please Select",
                Value = (-1).ToString()
            });
            int selectedRuleType = -1;

            // Only enabled rule types are listed, in the order the database returns them, after
            // the "Please Select" placeholder.
            result.AddRange(DbContext.DocumentRuleTypes
                .Where(r => r.Enabled == true)
                .Select(x => new SelectListItem
                {
                    Text = x.Name,
                    Value = x.Id.ToString(),
                    Selected = x.Id == selectedRuleType,
                }));

            return result.AsEnumerable();
        }

        public DocumentRuleType GetRuleTypeById(int ruleTypeID)
        {

            DocumentRuleType ruleType = DbContext.DocumentRuleTypes.FirstOrDefault(r => r.Id == ruleTypeID);

            return ruleType;
        }

        public IEnumerable<SelectListItem> GetTriggers()
        {
            // All triggers are loaded without a filter and mapped to models before the list items
            // are built.
            List<Trigger> triggers = DbContext.Triggers.ToList();
            List<TriggerModel> triggerModels = new List<TriggerModel>();
            foreach (Trigger trigger in triggers)
            {
                triggerModels.Add(Mapper.GetMappedObject<Trigger, TriggerModel>(trigger));
            }

            List<SelectListItem> triggerList = new List<SelectListItem>();
            triggerList.Add(new SelectListItem
            {
                Text = "Please Select",
                Value = (-1).ToString()
            });
            int selectedTriggerType = -1;

            triggerList.AddRange(triggerModels
                .Select(x => new SelectListItem
                {
                    Text = x.Name,
                    Value = x.Id.ToString(),
                    Selected = x.Id == selectedTriggerType,
                }));

            return triggerList.AsEnumerable();

        }

        public TriggerModel GetTriggerById(int triggerId)
        {
            Trigger trigger = DbContext.Triggers.FirstOrDefault(t => t.Id == triggerId);
            return Mapper.GetMappedObject<Trigger, TriggerModel>(trigger);
        }

        public IEnumerable<InsertTypesSelectListItem> GetInsertTypes()
        {
            var insertTypes = DbContext.InsertTypes.Where(i => i.IsDeleted == false).ToList();
            List<InsertTypesSelectListItem> insertTypesList = new List<InsertTypesSelectListItem>();
            // Unlike the other lists, this one has no placeholder item. Each item's Value is the
            // insert type's Code rather than its Id, and its Weight is carried as a string.
            insertTypesList.AddRange(insertTypes.Select(x => new InsertTypesSelectListItem { Text = x.Name, Value = x.Code, Weight = x.Weight.ToString() } ));

            return insertTypesList.AsEnumerable();
        }

    }
}
