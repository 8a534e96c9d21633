/*
 * Tests of mail-merge chunking and placeholder filling, the S3 document library, data items with
 * their recall and extracted data, team-scoped data item paging, PDF match-and-merge, barcode
 * placement, and storing collected field values. Each test builds its rows through the fixture's
 * helpers, drives one or two managers made with new, and then checks database rows, S3 keys, PDF
 * pages or document text. Rows are read back with AsNoTracking because the managers save through
 * their own contexts. A context that already tracks an entity would otherwise hand back its old
 * values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using ElnoLix.BL.Factories;
using ElnoLix.BL.Managers;
using ElnoLix.BL.Model;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Enums;
using ElnoLix.Utilities.Helper;
using Xunit;

namespace ElnoLix.BL.Tests.Send
{
    /// <summary>Mail merge and the document library, data items and extracted data, barcodes and document intelligence, data collection.</summary>
    public class DocumentTests : SendTest
    {
        /// <summary>
        /// A minimal HttpPostedFileBase that overrides only FileName and SaveAs, so saving the
        /// upload writes `text` to the target file. Any other member a manager touches keeps the
        /// base class behaviour, which throws NotImplementedException.
        /// </summary>
        private sealed class Upload : HttpPostedFileBase
        {
            private readonly string name, text;
            public Upload(string name, string text) { this.name = name; this.text = text; }
            public override string FileName => name;
            public override void SaveAs(string filename) => File.WriteAllText(filename, text);
        }

        [Fact]
        public void AMergeSheetIsCutIntoChunksAndItsRowsFillTheTemplatesPlaceholders()
        {
            var user = Poster();
            var submission = Save(new DocumentSubmission { TypeId = (int)PostTypes.Merge, StatusId = (int)DocumentSubmissionStatusTypes.Processing, PostedByUserProfileId = user.Id, BatchIdFromClient = Guid.NewGuid(), CreatedDate = DateTime.UtcNow });
            var sheet = Path.Combine(Root, Guid.NewGuid() + ".csv");
            File.WriteAllLines(sheet, new[] { "Name,City" }.Concat(Enumerable.Range(1, 12).Select(n => $"Person {n},Town {n}")));
            var template = Path.Combine(Root, Guid.NewGuid() + ".docx");
            using (var word = WordprocessingDocument.Create(template, WordprocessingDocumentType.Document))
                word.AddMainDocumentPart().Document = new Document(new Body(new Paragraph(new Run(new Text("Dear {#Name#} of {#City#}") { Space = SpaceProcessingModeValues.Preserve }))));
            var manager = new MailMergeManager(new DocumentSubmissionManager(), new S3StorageManager());

            var chunks = manager.SplitIntoChunks(submission.Id, sheet, 5).Select(c => (c.Start, c.End));

            Assert.Equal(new[] { (1, 5), (6, 10), (11, 12) }, chunks);
            // Db still tracks the submission it saved with a TotalItemsCount of 0, so a tracked
            // query would return that instance. AsNoTracking reads the count the manager wrote.
            Assert.Equal(12, Db.DocumentSubmissions.AsNoTracking().Single().TotalItemsCount);
            var document = new Aspose.Words.Document(template);
            // With the row argument 2, the test expects the placeholders to be filled from "Person
            // 2,Town 2", the second data row.
            foreach (var placeholder in new MergePlaceholderFactory(document, new Aspose.Cells.Workbook(sheet).Worksheets[0], 2).GetPlaceholders())
                manager.ReplacePlaceholder(placeholder, document, submission.Id);
            Assert.Contains("Dear Person 2 of Town 2", document.GetText());
        }

        [Fact]
        public void AnXmlMergeFileWithADeclarationIsCutIntoChunksOfItsRows()
        {
            var user = Poster();
            var submission = Save(new DocumentSubmission { TypeId = (int)PostTypes.Merge, StatusId = (int)DocumentSubmissionStatusTypes.Processing, PostedByUserProfileId = user.Id, BatchIdFromClient = Guid.NewGuid(), CreatedDate = DateTime.UtcNow });
            var data = Path.Combine(Root, Guid.NewGuid() + ".xml");
            File.WriteAllText(data, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<Rows>" + string.Concat(Enumerable.Range(1, 7).Select(n => $"\n  <Row><Name>Person {n}</Name></Row>")) + "\n</Rows>");

            var chunks = new MailMergeManager(new DocumentSubmissionManager(), new S3StorageManager()).SplitIntoChunks(submission.Id, data, 5).Select(c => (c.Start, c.End));

            Assert.Equal(new[] { (1, 5), (6, 7) }, chunks);
            Assert.Equal(7, Db.DocumentSubmissions.AsNoTracking().Single().TotalItemsCount);
        }

        [Fact]
        public void TemplatesAreKeptInTheLibraryOnS3OncePerName()
        {
            // "DocumentLibraryBucketName" is an appSetting name, so Bucket creates the bucket that
            // the setting names, which is where the library manager writes.
            Bucket("DocumentLibraryBucketName");
            var user = Poster();
            var manager = new DocumentLibraryManager();

            var id = manager.SaveDocument(new Upload("letter.docx", "template"), user);

            var saved = manager.GetById(id.Value);
            Assert.Equal(new[] { saved.S3Filename }, Keys("DocumentLibraryBucketName"));
            // The file lookup is expected to work by organisation and file name on a
            // MailMergeManager built without its two dependencies.
            Assert.Equal(saved.S3Filename, new MailMergeManager(null, null).GetDocumentLibraryFile(user.OrganizationId, "letter.docx"));
            // A second upload under a name the organisation already has throws, and the library
            // still holds the single first document.
            Assert.Throws<InvalidOperationException>(() => manager.SaveDocument(new Upload("letter.docx", "again"), user));
            Assert.Single(manager.GetAllForOrganisation(user.OrganizationId));
        }

        [Fact]
        public void DataItemsAreFoundByTypeRecalledToTheErrorBucketAndLinkedWithExtractedData()
        {
            Bucket("AmazonBucketName");
            Bucket("AmazonBucketNameError");
            var user = Poster();
            Put("AmazonBucketName", "d1.pdf", new byte[] { 1 });
            Put("AmazonBucketName", "d2.pdf", new byte[] { 2 });
            var manager = new DataItemManager();
            // Each item's URN is "U" followed by its PDF name, which is what RecallItemsByUrn
            // matches on below.
            DataItem Item(DataItemTypes type, string pdf) => manager.CreateDataItem(new DataItem { URN = "U" + pdf, PDFId = pdf, DataItemType = type, MatchAndMergeType = MatchAndMergeTypes.SecondaryFirst, MatchAndMergeStatus = MatchAndMergeStatuses.Pending, PostedByUserProfileId = user.Id, CreatedDate = DateTime.UtcNow });
            var primary = Item(DataItemTypes.Primary, "d1.pdf");
            var secondary = Item(DataItemTypes.Secondary, "d2.pdf");
            var post = AddPostItem(user);
            var extracted = new PostItemExtractedDataManager();
            extracted.CreateItem(new PostItemExtractedDataModel { PostItemId = post.Id, DataItemId = primary.Id, FieldName = "Account", Value = "42", CreatedDate = DateTime.UtcNow });

            Assert.Equal(new[] { primary.Id }, manager.GetPrimaryDataItemsByType(MatchAndMergeTypes.SecondaryFirst).Select(d => d.Id));
            Assert.Equal(new[] { secondary.Id }, manager.GetSecondaryDataItemsByType(MatchAndMergeTypes.SecondaryFirst).Select(d => d.Id));
            manager.SetPostItemId(primary.Id, post.Id);
            var lost = Item(DataItemTypes.Primary, "d3.pdf");

            // A file that can't be moved stops the recall; the items moved before it stay recalled.
            Assert.Throws<ArgumentException>(() => manager.RecallItems(new[] { primary.Id, lost.Id }.Select(id => StringHelper.Base64Encode(id.ToString())).ToArray()));
            // "Ud2.pdf" comes first, so the secondary item is moved and recalled before the
            // missing d3 stops the call.
            Assert.Throws<ArgumentException>(() => new DataItemManager().RecallItemsByUrn(new List<string> { "Ud2.pdf", "Ud3.pdf" }));

            var item = Db.DataItems.AsNoTracking().Single(d => d.Id == primary.Id);
            // Recalling keeps the PostItemId link that SetPostItemId set before the recall.
            Assert.Equal((MatchAndMergeStatuses.Recall, (int?)post.Id), (item.MatchAndMergeStatus, item.PostItemId));
            // The remaining items in id order are the secondary one, recalled by URN, and the lost
            // one, still Pending because its move failed.
            Assert.Equal(new[] { MatchAndMergeStatuses.Recall, MatchAndMergeStatuses.Pending }, Db.DataItems.AsNoTracking().Where(d => d.Id != primary.Id).OrderBy(d => d.Id).ToList().Select(d => d.MatchAndMergeStatus).ToArray());
            Assert.Equal(new[] { "d1.pdf", "d2.pdf" }, Keys("AmazonBucketNameError"));
            Assert.Equal("42", extracted.GetPostItemExtractedDataByDataItemId(primary.Id).Value);
            Assert.Equal("Account", extracted.GetPostItemExtractedDataByPostItemIds(new List<int> { post.Id }).Single().FieldName);
        }

        [Fact]
        public void AUsersDataItemPageHoldsTheTeamItemsOfTheStatusAskedForWithTheirPoster()
        {
            var kim = Poster(email: "kim@acme.test");
            // Only the organisation created for Kim exists, so Single() puts Lou in Kim's
            // organisation.
            var lou = AddUser(Db.Organizations.Single(), "lou@acme.test");
            var box = AddPostbox(lou, "Team", p => p.IsTeamBox = true);
            var teams = new TeamManager();
            var team = teams.CreateTeam(new Team { Name = "Post room", OrganizationId = kim.OrganizationId });
            teams.AddDeleteTeamMembers(team, new[] { kim.Id }, true, false, lou.Id);
            teams.SavePostboxTeams(box.Id, new[] { team });
            void Item(string pdf, UserProfile by, MatchAndMergeStatuses status, PostBox postbox = null) => Save(new DataItem
            {
                URN = "U" + pdf, PDFId = pdf, MatchAndMergeStatus = status, PostedByUserProfileId = by.Id, CreatedDate = DateTime.UtcNow,
                PostBatch = new PostBatch { BatchIdFromClient = Guid.NewGuid(), PostedByUserProfileId = by.Id, PostBoxId = postbox?.Id, SubmittedDate = DateTime.UtcNow }
            });
            Item("own.pdf", kim, MatchAndMergeStatuses.Recall);
            Item("team.pdf", lou, MatchAndMergeStatuses.Recall, box);
            Item("team-processed.pdf", lou, MatchAndMergeStatuses.Processed, box);
            var manager = new DataItemManager();

            // The user is loaded through the manager's own context so that it and the returned
            // items share one context. The test then checks PostedByUserProfile on that context.
            var page = manager.GetDataItemsPaginated(manager.DbContext.UserProfiles.Find(kim.Id), false, 1, 10, "Id", true, new Dictionary<string, object> { { "MatchAndMergeStatus", (int)MatchAndMergeStatuses.Recall } });

            Assert.Equal(new[] { "own.pdf", "team.pdf" }, page.Items.Select(d => d.PDFId));
            // The poster reference must already be loaded on the returned item, not fetched later.
            Assert.True(manager.DbContext.Entry(page.Items[1]).Reference(d => d.PostedByUserProfile).IsLoaded);
        }

        [Fact]
        public void MatchedDocumentsOfAFolderAreMergedUpToThePageLimit()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Root, Guid.NewGuid().ToString())).FullName;
            File.Copy(Pdf("Primary"), Path.Combine(folder, "1.pdf"));
            File.Copy(Pdf("Secondary", "more"), Path.Combine(folder, "2.pdf"));
            var target = Path.Combine(Root, Guid.NewGuid() + ".pdf");
            var manager = new MatchAndMergeManager();

            // A page limit of 2 is below the three pages, so the merge reports false. With no
            // limit it succeeds, and the target holds the pages in file-name order.
            Assert.False(manager.MatchAndMergePDF(target, folder, 2));
            Assert.True(manager.MatchAndMergePDF(target, folder));

            Assert.Equal(new[] { "Primary", "Secondary", "more" }, Enumerable.Range(1, 3).Select(p => Text(target, p)));
        }

        [Fact]
        public void BarcodesCarryTheUrnAndTheHridWhereTheConfigurationPutsThem()
        {
            // Editing moves the barcode; its white zone and readable text stay where they are.
            var configuration = new BarcodeConfigurationModel { BarcodeX = 180, BarcodeY = 10, BarcodeWidth = 15, BarcodeHeight = 15, IntegrityHRIDx = 1, IntegrityHRIDy = 1 };
            Config(c => c.DocumentIntegrityBarcodeConfig = new BarcodeConfiguration { WhiteZoneX = 175, WhiteZoneY = 5, WhiteZoneWidth = 25, WhiteZoneHeight = 35, IntegrityHRIDx = 175, IntegrityHRIDy = 27, CreatedDate = DateTime.UtcNow });
            // Edit finds the stored row by Id, so the model takes the Id of the only
            // BarcodeConfiguration row, the one Config just saved.
            configuration.Id = Db.BarcodeConfigurations.Single().Id;
            new BarcodeConfigurationManager().Edit(configuration);
            var manager = new DocumentIntelligenceManager();
            // The PDF starts with three pages, one for each text, and ends with four after both
            // barcodes are added.
            var path = Pdf("a", "b", "c");

            Assert.Equal("URN9_C2_02", manager.GetHRIDCode("URN9", false, false, false, 3));
            manager.AddDocumentIntegrityBarcode(path, 3, false, false, "URN9");
            manager.AddDataMatrixBarcode(path, "URN9", "HRID-9", new EnvelopeModel { BarcodeConfiguration = new BarcodeConfigurationModel { BarcodeX = 20, BarcodeY = 250, BarcodeWidth = 15, BarcodeHeight = 15 } }, 6);

            Assert.Equal(4, Pdfs.GetPageCount(path, out _));
            // The integrity text is read on page 3 in the box from x 175 and y 25, 30 wide and 10
            // high. This box covers the stored HRID position of 175,27.
            Assert.Equal("URN9 2/2", Pdfs.GetBox(path, 3, 175, 25, 30, 10));
            // The data matrix's readable text is expected on page 1 near the envelope barcode at
            // 20,250.
            Assert.Equal("HRID-9", Pdfs.GetBox(path, 1, 15, 262, 40, 10));
            Assert.Equal((180f, 175f), (new BarcodeConfigurationManager().GetBarcodeConfiguration().BarcodeX, new BarcodeConfigurationManager().GetBarcodeConfiguration().WhiteZoneX));
            Assert.False(manager.IsPasswordProtected(path));
        }

        [Fact]
        public void CollectedValuesAreStoredForTheOrganisationsTemplateFieldsOnly()
        {
            var user = Poster();
            // The text field is listed first and the predefined list last. The option's Id is
            // assigned when Save commits the template.
            var template = Save(new DataCollectionTemplate { OrganizationId = user.OrganizationId, DataCollectionFields = new List<DataCollectionField> { new DataCollectionField { Name = "Ref", TypeId = (int)DataCollectionFieldTypes.Text }, new DataCollectionField { Name = "Dept", TypeId = (int)DataCollectionFieldTypes.PreDefinedList, PredefinedValues = new List<DataCollectionFieldPredefinedValue> { new DataCollectionFieldPredefinedValue { Value = "Sales" } } } } });
            var text = template.DataCollectionFields.First();
            var list = template.DataCollectionFields.Last();
            var option = list.PredefinedValues.Single().Id;
            var submission = Save(new DocumentSubmission { TypeId = 1, StatusId = (int)DocumentSubmissionStatusTypes.Processed, PostedByUserProfileId = user.Id, BatchIdFromClient = Guid.NewGuid(), CreatedDate = DateTime.UtcNow });
            var manager = new DocumentSubmissionManager();

            Assert.Equal(new[] { "Dept", "Ref" }, new DataCollectionManager().GetTemplatesByOrganizationId(user.OrganizationId).Single().DataCollectionFields.Select(f => f.Name).OrderBy(n => n));
            // Keys are raw field ids. The text field stores its value, the list field stores the
            // chosen option's id with a null Value, and key 999 is no field of the template, so no
            // row is written for it.
            manager.SaveCollectedData(submission.Id, new Dictionary<string, string> { { text.Id.ToString(), "PO-7" }, { list.Id.ToString(), option.ToString() }, { "999", "ignored" } });
            // The overload that takes the submission entity reads keys as "field-" plus a base64
            // field id, with base64 values. It adds a second row for the list field.
            manager.SaveCollectedData(manager.GetById(submission.Id), new Dictionary<string, string> { { "field-" + StringHelper.Base64Encode(list.Id.ToString()), StringHelper.Base64Encode(option.ToString()) } });

            var values = Db.DataCollectionFieldValues.AsNoTracking().OrderBy(v => v.Id).ToList();
            Assert.Equal(new[] { (text.Id, "PO-7", (int?)null), (list.Id, null, option), (list.Id, null, option) }, values.Select(v => (v.DataCollectionFieldId, v.Value, v.DataCollectionFieldPredefinedValueId)));
        }
    }
}
