/*
 * Entity Framework context over the database named by the ElnoLixContext connection string, with
 * one DbSet per stored entity type. On a SQLite connection the constructor sets the text format
 * used to write dates. OnModelCreating sets the user–postbox keys and the item–rule join tables.
 * SaveChanges fills creation times and reference strings on new rows, then lets the base class
 * write them. All sets of one instance share its connection and change tracker, so rows added
 * through different sets are written by one SaveChanges call.
 */
using System;
using System.Data.Entity;
using System.Data.SQLite;
using System.Linq;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Helper;

namespace ElnoLix.DL
{
    /// <summary>
    /// Each instance owns one connection and one change tracker. The DbContext base class fills the
    /// public DbSet properties below when it is built, so they need no code here.
    /// </summary>
    public class ElnoLixContext : DbContext
    {
        /// <summary>
        /// The "name=" form makes EF take the connection string of that name from the application
        /// configuration, and fail if it is absent, instead of creating a database by convention.
        /// </summary>
        public ElnoLixContext() : base("name=ElnoLixContext")
        {
            // As SQL Server's datetime, a date is stored and read as its plain value, without a zone, whatever its Kind.
            if (Database.Connection is SQLiteConnection connection)
                connection.ConnectionString += ";DateTimeFormatString=yyyy-MM-dd HH:mm:ss.FFFFFFF";
        }

        /// <summary>
        /// A user owns postboxes and names one as default: two separate links. Document rules are
        /// shared by many items: each item kind keeps its links in a table of its own.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // This link is optional, so a postbox may have no owner. WithMany() without a
            // navigation lets one user own many postboxes and names no inverse collection.
            modelBuilder.Entity<PostBox>().HasOptional(p => p.UserProfile).WithMany().HasForeignKey(p => p.UserProfileId);
            // The default postbox is a second, independent link with its own key,
            // DefaultPostboxId. Because each call names its own key and no inverse, EF does not
            // pair PostBox.UserProfile with UserProfile.DefaultPostbox as one relationship.
            modelBuilder.Entity<UserProfile>().HasOptional(u => u.DefaultPostbox).WithMany().HasForeignKey(u => u.DefaultPostboxId);
            // This is a many-to-many link with no navigation back from DocumentRule. The table and
            // key column names fixed here must agree with the database. Example: linking post item
            // 5 to rule 9 writes the row (PostItem_Id 5, DocumentRule_Id 9) to
            // DocumentRulePostItems.
            modelBuilder.Entity<PostItem>().HasMany(p => p.DocumentRules).WithMany()
                .Map(m => m.ToTable("DocumentRulePostItems").MapLeftKey("PostItem_Id").MapRightKey("DocumentRule_Id"));
            // Archived items follow the same pattern in a table of their own, so their links are
            // kept apart from those of live items.
            modelBuilder.Entity<ArchivedPostItem>().HasMany(p => p.DocumentRules).WithMany()
                .Map(m => m.ToTable("DocumentRuleArchivedPostItems").MapLeftKey("ArchivedPostItem_Id").MapRightKey("DocumentRule_Id"));
            // Inbound items get the third join table; removing a link here leaves the other two
            // tables untouched.
            modelBuilder.Entity<InboundPostItem>().HasMany(p => p.DocumentRules).WithMany()
                .Map(m => m.ToTable("DocumentRuleInboundPostItems").MapLeftKey("InboundPostItem_Id").MapRightKey("DocumentRule_Id"));
        }

        /// <summary>
        /// The database stamps a new row's CreatedDate (the BL adds inbound items, shares and split
        /// pieces without one) and generates its UniqueNumberReference (a data item's URN): a row added
        /// without them gets the time it is saved and a unique identifier.
        /// </summary>
        public override int SaveChanges()
        {
            // Only inserts are touched; modified rows keep the values they were loaded with.
            foreach (var entry in ChangeTracker.Entries().Where(e => e.State == EntityState.Added))
            {
                // The property is found by name through reflection, so any entity with a
                // CreatedDate is stamped. Types without one yield null and are skipped.
                var created = entry.Entity.GetType().GetProperty("CreatedDate");
                // The type test comes before the cast, so the cast only ever unboxes a DateTime. A
                // DateTime? property fails the test and is left alone, and a time the caller set
                // is kept. Example: a new Batch built without CreatedDate is saved with the
                // current UTC time.
                if (created?.PropertyType == typeof(DateTime) && (DateTime)created.GetValue(entry.Entity) == default(DateTime))
                    created.SetValue(entry.Entity, DateTime.UtcNow);
                // When an entity has both names, UniqueNumberReference wins. DataItem has only
                // URN, so its URN is the one filled.
                var reference = entry.Entity.GetType().GetProperty("UniqueNumberReference") ?? entry.Entity.GetType().GetProperty("URN");
                // Only string properties that are null or empty get a new identifier; a reference
                // the caller already set is kept.
                if (reference?.PropertyType == typeof(string) && string.IsNullOrEmpty((string)reference.GetValue(entry.Entity)))
                    reference.SetValue(entry.Entity, GeneratorHelper.GenerateUniqueIdentifier());
            }
            // The base save runs after the loop so the filled values go into the same inserts. It
            // returns the number of state entries written.
            return base.SaveChanges();
        }

        public DbSet<AccountCode> AccountCodes { get; set; }
        public DbSet<ArchivedPostBatch> ArchivedPostBatches { get; set; }
        public DbSet<ArchivedPostItem> ArchivedPostItems { get; set; }
        public DbSet<ArchivedPostItemsCounter> ArchivedPostItemsCounters { get; set; }
        public DbSet<BalanceHistory> BalanceHistories { get; set; }
        public DbSet<BarcodeConfiguration> BarcodeConfigurations { get; set; }
        public DbSet<BatchAction> BatchActions { get; set; }
        public DbSet<BatchHistory> BatchHistories { get; set; }
        public DbSet<BatchStatus> BatchStatuses { get; set; }
        public DbSet<Batch> Batches { get; set; }
        public DbSet<BrandingTheme> BrandingThemes { get; set; }
        public DbSet<City> Cities { get; set; }
        public DbSet<Cogs> Cogs { get; set; }
        public DbSet<Configuration> Configurations { get; set; }
        public DbSet<ConsumerEmailDomain> ConsumerEmailDomains { get; set; }
        public DbSet<Country> Countries { get; set; }
        public DbSet<CurrentCogs> CurrentCogs { get; set; }
        public DbSet<DataCollectionFieldValue> DataCollectionFieldValues { get; set; }
        /// <summary>
        /// DataCollectionFieldPredefinedValue has no set here. EF takes it into the model through
        /// DataCollectionField.PredefinedValues.
        /// </summary>
        public DbSet<DataCollectionField> DataCollectionFields { get; set; }
        public DbSet<DataCollectionTemplate> DataCollectionTemplates { get; set; }
        public DbSet<DataItem> DataItems { get; set; }
        public DbSet<DocumentLibrary> DocumentLibrary { get; set; }
        public DbSet<DocumentRuleType> DocumentRuleTypes { get; set; }
        public DbSet<DocumentRuleUsers> DocumentRuleUsers { get; set; }
        public DbSet<DocumentRule> DocumentRules { get; set; }
        public DbSet<DocumentSubmissionAttachment> DocumentSubmissionAttachments { get; set; }
        public DbSet<DocumentSubmissionError> DocumentSubmissionErrors { get; set; }
        public DbSet<DocumentSubmission> DocumentSubmissions { get; set; }
        public DbSet<EmailNotificationType> EmailNotificationTypes { get; set; }
        public DbSet<EmailNotification> EmailNotifications { get; set; }
        public DbSet<Envelope> Envelopes { get; set; }
        public DbSet<Equipment> Equipments { get; set; }
        public DbSet<Heartbeat> Heartbeats { get; set; }
        public DbSet<InboundPostItemShare> InboundPostItemShares { get; set; }
        public DbSet<InboundPostItem> InboundPostItems { get; set; }
        public DbSet<InboundPostSplitItem> InboundPostSplitItems { get; set; }
        public DbSet<InboundSplitDocumentType> InboundSplitDocumentType { get; set; }
        public DbSet<InsertType> InsertTypes { get; set; }
        public DbSet<InternalConfiguration> InternalConfigurations { get; set; }
        public DbSet<InvoiceConfiguration> InvoiceConfigurations { get; set; }
        public DbSet<InvoicePostItem> InvoicePostItems { get; set; }
        public DbSet<InvoiceRule> InvoiceRules { get; set; }
        public DbSet<Invoice> Invoices { get; set; }
        public DbSet<LocalDestination> LocalDestinations { get; set; }
        public DbSet<NotificationDissmissHistory> NotificationDissmissHistories { get; set; }
        public DbSet<NotificationMapping> NotificationMappings { get; set; }
        public DbSet<Notification> Notifications { get; set; }
        public DbSet<Organization> Organizations { get; set; }
        public DbSet<PackageSpec> PackageSpecs { get; set; }
        public DbSet<Package> Packages { get; set; }
        public DbSet<Permission> Permissions { get; set; }
        public DbSet<PostBatch> PostBatches { get; set; }
        public DbSet<PostBoxTeam> PostBoxTeams { get; set; }
        public DbSet<PostBox> PostBoxes { get; set; }
        public DbSet<PostItemAttachment> PostItemAttachments { get; set; }
        public DbSet<PostItemBatch> PostItemBatches { get; set; }
        public DbSet<PostItemExtractedData> PostItemExtractedData { get; set; }
        public DbSet<PostItemMailmarkDetail> PostItemMailmarkDetails { get; set; }
        public DbSet<PostItemProductionStatusHistory> PostItemProductionStatusHistories { get; set; }
        public DbSet<PostItem> PostItems { get; set; }
        public DbSet<PostStatusHistory> PostStatusHistory { get; set; }
        public DbSet<PostboxUpdateLog> PostboxUpdateLogs { get; set; }
        public DbSet<ProductCategory> ProductCategories { get; set; }
        public DbSet<QuantityConfig> QuantityConfigs { get; set; }
        public DbSet<Report> Reports { get; set; }
        public DbSet<RoyalMailManifestBatch> RoyalMailManifestBatches { get; set; }
        public DbSet<RoyalMailManifest> RoyalMailManifests { get; set; }
        public DbSet<RuleAction> RuleActions { get; set; }
        public DbSet<SSCResidueConvert> SSCResidueConvertTable { get; set; }
        public DbSet<SSCSegment> SSCSegments { get; set; }
        public DbSet<SiteMenuItem> SiteMenuItems { get; set; }
        public DbSet<Sorta> Sorta { get; set; }
        public DbSet<SplitConfiguration> SplitConfiguration { get; set; }
        public DbSet<TNTRecord> TNTRecords { get; set; }
        public DbSet<TaxType> TaxTypes { get; set; }
        public DbSet<TeamMember> TeamMembers { get; set; }
        public DbSet<Team> Teams { get; set; }
        public DbSet<TriggerCondition> TriggerConditions { get; set; }
        public DbSet<Trigger> Triggers { get; set; }
        public DbSet<TypePermission> TypePermissions { get; set; }
        public DbSet<UkCounty> UkCounties { get; set; }
        public DbSet<UserProfile> UserProfiles { get; set; }
        public DbSet<WebhookPostItemRequest> WebhookPostItemRequests { get; set; }
        public DbSet<WebhookSubscription> WebhookSubscriptions { get; set; }
        public DbSet<XeroSettings> XeroSettings { get; set; }
    }
}
