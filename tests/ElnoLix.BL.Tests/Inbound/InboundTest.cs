/*
 * Builds the data the inbound tests need: a priced account with an administrator and opening
 * balance, member users, received items, send items with extracted fields, receive rules and
 * scanned PDFs. Every test first gets the platform configuration row with a share interval of 60.
 * Read opens its own context, so reads see committed rows, and Enc gives an id's Base64 string
 * form.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using ElnoLix.DL;
using ElnoLix.DL.Entities;
using ElnoLix.PDF;
using ElnoLix.Utilities.Enums;
using ElnoLix.Utilities.Helper;
using PdfSharp.Pdf;

namespace ElnoLix.BL.Tests.Inbound
{
    /// <summary>Accounts, users and received items for the inbound tests; VAT is 20% and support shares last 60 minutes.</summary>
    public abstract class InboundTest : BlTest
    {
        protected InboundTest() => AddConfiguration(c => c.ShareInterval = 60);

        /// <summary>
        /// Opens a fresh context on each call, so results reflect what managers saved and not Db's
        /// tracked copies.
        /// </summary>
        protected static T Read<T>(Func<ElnoLixContext, T> read)
        {
            using (var db = new ElnoLixContext())
                return read(db);
        }

        /// <summary>
        /// Encodes the id's decimal text, so id 12 becomes the text "12" and then MTI=.
        /// </summary>
        protected static string Enc(int id) => StringHelper.Base64Encode(id.ToString());

        /// <summary>An account (0.50 a page, 1.00 for DRE, 5.00 an original) with its administrator, who holds the inbound permission.</summary>
        protected Organization AddAccount(string accountNumber = "AC1", decimal balance = 100m, Action<Organization> set = null)
        {
            // Each call saves a new package and permission, so two accounts never share a package.
            var package = Save(new Package
            {
                Name = "P", CreatedDate = DateTime.UtcNow, Permission = new Permission { CreatedDate = DateTime.UtcNow },
                PackageSpec = new PackageSpec { InboundPricePerPage = 0.5m, DREReceivePrice = 1m, InboundRequestOriginalPrice = 5m }
            });
            var organisation = AddOrganisation(accountNumber, o => { o.PackageId = package.Id; set?.Invoke(o); });
            // The administrator id is set on the tracked organisation after it was saved. The
            // SaveChanges of the BalanceHistory save below writes it, so that save must stay after
            // this line.
            organisation.AdministratorUserProfile_Id = AddMember(organisation, "admin@" + accountNumber + ".test", true).Id;
            // The balance is a single top-up dated yesterday, so it comes before anything a test
            // does today.
            Save(new BalanceHistory { OrganizationId = organisation.Id, TransactionTypeId = (int)TransactionTypes.TopUp, TransactionAmount = balance, TransactionDate = DateTime.UtcNow.AddDays(-1) });
            return organisation;
        }

        /// <summary>
        /// The permission row is saved together with the user; inbound defaults to false for
        /// ordinary members.
        /// </summary>
        protected UserProfile AddMember(Organization organisation, string email, bool inbound = false) =>
            AddUser(organisation, email, u => u.Permission = new Permission { InboundPost = inbound, CreatedDate = DateTime.UtcNow });

        /// <summary>
        /// Defaults are Received status, a random IN-prefixed URN, two pages costing 1.00 (1.20
        /// with 20% VAT) and a fresh file name. A null organisation leaves OrganizationId empty.
        /// </summary>
        protected InboundPostItem AddInbound(Organization organisation, Action<InboundPostItem> set = null) =>
            Save(new InboundPostItem
            {
                OrganizationId = organisation?.Id, StatusId = (int)InboundPostStatusTypes.Received, UniqueNumberReference = "IN" + Guid.NewGuid().ToString("N").Substring(0, 8),
                NumberOfPages = 2, Cost = 1m, AmountWithVAT = 1.2m, CreatedDate = DateTime.UtcNow, DocumentFileName = Guid.NewGuid() + ".pdf"
            }, set);

        /// <summary>
        /// Each pair becomes an extracted-data row saved with the item through its ExtractedData
        /// collection; every call also creates a new postbox for the user.
        /// </summary>
        protected PostItem AddSendItem(UserProfile user, params (string Field, string Value)[] extracted)
        {
            var fields = new List<PostItemExtractedData>();
            foreach (var (field, value) in extracted)
                fields.Add(new PostItemExtractedData { FieldName = field, Value = value, CreatedDate = DateTime.UtcNow });
            return AddPostItem(user, set: p => { p.Recipient = "Mr Sender "; p.ExtractedData = fields; }, postbox: AddPostbox(user));
        }

        /// <summary>The account's receive rule "split and upload to S3" for scans whose file name contains `nameContains`, with the customer's bucket.</summary>
        protected DocumentRule AddSplitRule(Organization organisation, string nameContains = "_split", string bucket = "customer-bucket") =>
            AddReceiveRule(organisation, LogicalOperators.AND, (int)RuleTypes.SplitAndUploadToS3, bucket, (OperatorsType.TextContains, nameContains));

        /// <summary>A receive rule of the account: conditions on the original file name (trigger 2), one action.</summary>
        protected DocumentRule AddReceiveRule(Organization organisation, LogicalOperators logical, int ruleType, string bucket, params (OperatorsType Operator, string Text)[] conditions)
        {
            while (Db.Triggers.Count() < 2) Save(new Trigger { Name = "Original filename", CreatedDate = DateTime.UtcNow }); // trigger 2: original filename
            if (!Db.DocumentRuleTypes.Any()) AddRuleTypes();
            // All conditions point at trigger 2 and are combined with `logical`; the single action
            // carries the customer's S3 keys, region and bucket.
            return Save(new DocumentRule
            {
                RuleCode = "R", OrganizationId = organisation.Id, ProductCategoryId = (int)ProductCategoryTypes.Receive, ApplyTo = ApplyTo.All, LogicalOperator = logical,
                TriggerConditions = conditions.Select(c => new TriggerCondition { TriggerId = 2, OperatorId = (int)c.Operator, Text = c.Text }).ToList(),
                Actions = new List<RuleAction> { new RuleAction
                {
                    // Any id from DocumentRuleTypes fits here, including the PAF check's, which
                    // AddRuleTypes inserts beside the RuleTypes values.
                    RuleTypeId = ruleType,
                    AWSAccessKey = "customer", AWSSecretKey = "secret", AWSRegion = "eu-west-1", S3BucketAddress = bucket
                } }
            });
        }

        /// <summary>A scanned letter of `pages` pages; page 1 carries the send item's URN in a Data Matrix code, as printed by the platform.</summary>
        protected static byte[] Scan(string urn, int pages = 3)
        {
            // PdfSharp first writes blank pages to a temp file. PdfManipulator then works on that
            // path, and the bytes are read back from it at the end.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
            using (var document = new PdfDocument())
            {
                for (int i = 0; i < pages; i++) document.AddPage();
                document.Save(path);
            }
            var pdf = new PdfManipulator();
            for (int i = 1; i <= pages; i++)
                pdf.AddText(path, i, "Page " + i, "Arial", 10, 0, "#000000", 20m, 40m, false);
            // A null urn yields pages without any barcode.
            if (urn != null)
            {
                var png = Path.ChangeExtension(path, ".png");
                var writer = new ZXing.BarcodeWriter { Format = ZXing.BarcodeFormat.DATA_MATRIX, Options = { Width = 120, Height = 120, Margin = 4 } };
                // The payload is the URN, 1, the page count and 0 joined by bars; the 120-pixel
                // Data Matrix image is placed on page 1 at 170, 10.
                using (var bitmap = writer.Write(urn + "|1|" + pages + "|0")) bitmap.Save(png, ImageFormat.Png);
                pdf.AddImage(path, 1, png, 170m, 10m);
            }
            return File.ReadAllBytes(path);
        }
    }
}
