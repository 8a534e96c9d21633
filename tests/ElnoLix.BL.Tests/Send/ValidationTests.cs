/*
 * Drives PostValidationManager from end to end against a seeded batch and submission.
 * ProcessPostDocument tags, splits and uploads a whole posted document, while ValidateItem reads,
 * checks and rewrites the address of one item. Info seeds the rows that each case needs and
 * returns the process info that both entry points take, with a callback that lets a test switch on
 * page or keyword splitting. Pieces polls the split bucket until the expected number of keys is
 * present, and only then are the key names compared. Rejections are checked through the error code
 * and description on the returned status.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using ElnoLix.BL.Managers;
using ElnoLix.BL.Managers.API;
using ElnoLix.BL.Model;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Enums;
using Xunit;

namespace ElnoLix.BL.Tests.Send
{
    /// <summary>A posted document checked and split (PostValidationManager, Validation/*, SplitDocumentManager).</summary>
    public class ValidationTests : SendTest
    {
        /// <summary>
        /// Seeds a simplex, mono, first-class batch and a Split submission in Processing status for
        /// a new poster, then builds the info from them. SplitPath carries the batch id, so each
        /// test's pieces land under their own prefix. The submission is read back through
        /// DocumentSubmissionManager rather than passed as the saved entity.
        /// </summary>
        private PostItemProcessInfo Info(string path, Action<PostItemProcessInfo> set = null)
        {
            var user = Poster();
            var batch = Save(new PostBatch { BatchIdFromClient = Guid.NewGuid(), PostedByUserProfileId = user.Id, SubmittedDate = DateTime.UtcNow, IsSimplex = true, IsMono = true, IsFirstClass = true });
            var submission = Save(new DocumentSubmission { TypeId = (int)PostTypes.Split, StatusId = (int)DocumentSubmissionStatusTypes.Processing, PostedByUserProfileId = user.Id, BatchIdFromClient = batch.BatchIdFromClient, CreatedDate = DateTime.UtcNow });
            var info = new PostItemProcessInfo
            {
                FilePath = path, FileName = Path.GetFileName(path), OriginalFileName = "letters.pdf", BatchId = batch.Id, SplitPath = "split-" + batch.Id,
                DocumentSubmission = new DocumentSubmissionManager().GetById(submission.Id), InternationalPost = false,
                Envelope = new EnvelopeModel { AddressConfiguration = new AddressConfigurationModel { WatchZoneX = 15, WatchZoneY = 15, WatchZoneWidth = 100, WatchZoneHeight = 40 } }
            };
            // Runs after the defaults are set, so a test's settings such as SplitPageCount or a
            // narrower SplitConfiguration override them.
            set?.Invoke(info);
            return info;
        }

        /// <summary>
        /// Waits for at most 100 polls of 100 ms each, about ten seconds, until the bucket holds at
        /// least count keys. It then returns whatever keys exist, sorted. The eight-digit zero
        /// padding in the names makes that order follow page numbers, and a shortfall shows up in
        /// the caller's comparison.
        /// </summary>
        private static string[] Pieces(int count)
        {
            for (int i = 0; i < 100 && Keys("AmazonSplitBucketName").Count < count; i++) Thread.Sleep(100);
            return Keys("AmazonSplitBucketName").OrderBy(k => k).ToArray();
        }

        [Fact]
        public void APostedDocumentIsTaggedFlattenedAndSplitByPageIntoS3Pieces()
        {
            Bucket("AmazonSplitBucketName");
            var path = Pdf("a", "b", "c", "d", "e", "f");
            var info = Info(path, i => { i.IsSplittedByPage = true; i.SplitPageCount = 2; });

            var status = new PostValidationManager().ProcessPostDocument(info);

            Assert.False(status.HasError);
            // The posted file's Keywords metadata is set to OriginalFileName.
            Assert.Equal("letters.pdf", Pdfs.GetPdfMetadata(path, "Keywords"));
            // Six pages cut into pieces of two give three items.
            Assert.Equal(3, Db.DocumentSubmissions.AsNoTracking().Single().TotalItemsCount);
            var name = Path.GetFileNameWithoutExtension(path);
            // Each piece is named after its first and last page, giving 1-2, 3-4 and 5-6, for
            // example name_00000001_00000002.pdf.
            Assert.Equal(new[] { 1, 3, 5 }.Select(p => $"{info.SplitPath}/{name}_{p:00000000}_{p + 1:00000000}.pdf"), Pieces(3));
        }

        [Fact]
        public void ADocumentIsSplitWhereTheKeywordStandsInTheWatchZone()
        {
            Bucket("AmazonSplitBucketName");
            var path = Pdf("Dear Ann INVOICE", "page two", "Dear Bob INVOICE", "INVOICE out of the zone");
            var info = Info(path, i => { i.IsSplitByKeyword = true; i.SplitKeyword = "INVOICE"; i.PageCount = 4; i.SplitConfiguration = new SplitConfiguration { WatchZoneX = 15, WatchZoneY = 15, WatchZoneWidth = 100, WatchZoneHeight = 20 }; });
            // Moves page 4's keyword from inside the watch zone to 20, 200 mm, so that page must
            // not start a piece.
            Pdfs.DeleteTextFromPage(path, 4, "INVOICE out of the zone", 15, 15, 100, 20, true);
            Pdfs.AddText(path, 4, "INVOICE out of the zone", "Arial", 10, 0, "#000000", 20m, 200m, false);

            var status = new PostValidationManager().ProcessPostDocument(info);

            Assert.False(status.HasError);
            // Keywords in the zone on pages 1 and 3 give two pieces, 1-2 and 3-4, and page 4 stays
            // with page 3.
            Assert.Equal(2, Db.DocumentSubmissions.AsNoTracking().Single().TotalItemsCount);
            var name = Path.GetFileNameWithoutExtension(path);
            Assert.Equal(new[] { $"{info.SplitPath}/{name}_00000001_00000002.pdf", $"{info.SplitPath}/{name}_00000003_00000004.pdf" }, Pieces(2));
        }

        [Fact]
        public void AKeywordBeyondTheFirstSearchWindowSplitsTheDocumentThere()
        {
            // The search runs in windows of SplitDocumentChunkSize (10) pages; the page count is read from the file.
            Bucket("AmazonSplitBucketName");
            // Only page 11 of 12 holds the keyword, which lies past the first ten-page window.
            var path = Pdf(Enumerable.Range(1, 12).Select(p => p == 11 ? "Dear Ann INVOICE" : "page " + p).ToArray());
            var info = Info(path, i => { i.IsSplitByKeyword = true; i.SplitKeyword = "INVOICE"; i.SplitConfiguration = new SplitConfiguration { WatchZoneX = 15, WatchZoneY = 15, WatchZoneWidth = 100, WatchZoneHeight = 20 }; });

            Assert.False(new PostValidationManager().ProcessPostDocument(info).HasError);

            Assert.Equal(2, Db.DocumentSubmissions.AsNoTracking().Single().TotalItemsCount);
            var name = Path.GetFileNameWithoutExtension(path);
            // The first piece starts at page 1 even though that page holds no keyword, and it ends
            // at page 10, just before the keyword page.
            Assert.Equal(new[] { $"{info.SplitPath}/{name}_00000001_00000010.pdf", $"{info.SplitPath}/{name}_00000011_00000012.pdf" }, Pieces(2));
        }

        [Fact]
        public void ASplitCountThatLeavesPagesOverIsRejectedBeforeAnythingIsSplit()
        {
            Bucket("AmazonSplitBucketName");
            // Three pages cut into pieces of two would leave one page over.
            var info = Info(Pdf("a", "b", "c"), i => { i.IsSplittedByPage = true; i.SplitPageCount = 2; });

            var status = new PostValidationManager().ProcessPostDocument(info);

            Assert.Equal((int)ReasonTypes.Splitability, status.Error.ErrorCode);
            // No item count is written and nothing reaches the bucket, so the check runs before
            // any splitting.
            Assert.Null(Db.DocumentSubmissions.AsNoTracking().Single().TotalItemsCount);
            Assert.Empty(Keys("AmazonSplitBucketName"));
        }

        [Fact]
        public void AnItemsAddressIsReadCleansedLookedUpAndSortedAndTakenOffThePage()
        {
            Config();
            // Sort data for outcode LS1 supplies the SSC that the item's address is expected to
            // carry.
            Save(new Sorta { OutCode = "LS1", SSC = "ABCDE" });
            using (Addresses(new AddressServices.Address { Line1 = "1 High Street", PostTown = "Leeds", Postcode = "LS1 1AA" }))
            {
                // The page holds a recipient, an abbreviated street, a date-shaped line, a town
                // and an unspaced lower-case postcode.
                var path = Pdf("Mr A Smith\n1 High St\n12/03/2024\nLeeds\nls11aa");
                var info = Info(path, i => i.PAFAddressChecker = true);

                var status = new PostValidationManager().ValidateItem(info);

                Assert.False(status.HasError);
                var address = info.PostItemAddressInfo;
                Assert.Equal("Mr A Smith", address.Recipient);
                // The street comes back spelled in full, the date-shaped line is dropped and the
                // postcode is upper-cased and spaced, with each line ending in
                // Environment.NewLine.
                Assert.Equal("1 High Street" + Environment.NewLine + "Leeds" + Environment.NewLine + "LS1 1AA" + Environment.NewLine, address.Address);
                Assert.Equal(DestinationCode.Local, address.DestinationCode);
                Assert.Equal("LS1", address.PostCode.Outcode);
                // The five-character SSC is split into its first three characters as residue and
                // its last two as direct.
                Assert.Equal(("ABC", "DE"), (address.SSCResidue, address.SSCDirect));
                Assert.False(address.PAFAddressValidation);
                // The address text is removed from the page once it has been read.
                Assert.True(string.IsNullOrWhiteSpace(Text(path)));

                // This second address differs from the one given to Addresses, and it is expected
                // to end with no postcode and with PAFAddressValidation set, the opposite of the
                // first item.
                info = Info(Pdf("Mr B Jones\n5 Low Lane\nYork\nYO1 7HH"), i => i.PAFAddressChecker = true);
                new PostValidationManager().ValidateItem(info);

                Assert.Null(info.PostItemAddressInfo.PostCode.Postcode);
                Assert.True(info.PostItemAddressInfo.PAFAddressValidation);
            }
        }

        [Fact]
        public void TheStreetBeforeTheTownAndPostcodeOnOneLineIsKept()
        {
            Config();
            using (Addresses())
            {
                // Street, town and postcode share the last line here, and the street-and-town part
                // must stay right after the flat line.
                var info = Info(Pdf("Mr A Smith\nFlat 1\n12 High Street Leeds LS1 1AA"));

                Assert.False(new PostValidationManager().ValidateItem(info).HasError);

                Assert.Contains("Flat 1" + Environment.NewLine + "12 High Street Leeds", info.PostItemAddressInfo.Address);
            }
        }

        /// <summary>
        /// Each row gives the page text together with the expected error code and description. The
        /// null row passes null as the page text.
        /// </summary>
        [Theory]
        [InlineData("Mme Claire Dubois\n3 Rue Royale\nParis\nFrance", 16, "International postage not allowed")]
        [InlineData("Mr A Smith\nLS1 1AA", 10, "Invalid number of address lines")]
        [InlineData(null, 10, "An address cannot be found in the correct area")]
        public void AnAddressThatCannotBeSentIsRefusedWithItsReason(string address, int code, string reason)
        {
            Config();
            // The first row's last line names this country.
            Save(new Country { Name = "France", Code = "FR", Class = "EUR" });

            var status = new PostValidationManager().ValidateItem(Info(Pdf(address)));

            Assert.Equal(code, status.Error.ErrorCode);
            Assert.Equal(reason, status.Error.ErrorDescription);
        }

        [Fact]
        public void TooManySheetsOrAPageThatIsNotA4FailTheItem()
        {
            // With at most two sheets simplex, a three-page simplex item fails with Splitability,
            // the same code an uneven split gets.
            Config(c => c.MaxNumberOfSheetSimplex = 2);
            var manager = new PostValidationManager();

            Assert.Equal((int)ReasonTypes.Splitability, manager.ValidateItem(Info(Pdf("a", "b", "c"))).Error.ErrorCode);
            var letter = Path.Combine(Root, Guid.NewGuid() + ".pdf");
            using (var document = new PdfSharp.Pdf.PdfDocument())
            {
                var page = document.AddPage();
                // 612 by 792 points is US Letter rather than A4's 595 by 842. The file has a
                // single page, so only the dimension check can fail.
                page.Width = PdfSharp.Drawing.XUnit.FromPoint(612);
                page.Height = PdfSharp.Drawing.XUnit.FromPoint(792);
                document.Save(letter);
            }
            Assert.Equal((int)ReasonTypes.DimensionViolation, manager.ValidateItem(Info(letter)).Error.ErrorCode);
        }
    }
}
