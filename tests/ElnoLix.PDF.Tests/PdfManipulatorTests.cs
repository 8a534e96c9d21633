/*
 * Tests PdfManipulator and TextSharpManipulator on throwaway PDFs built by Make, where each page
 * is blank apart from one text written through AddText. Results are mostly read back with GetBox,
 * whose zone is given in millimetres from the top-left of the page. PdfPig is used where images,
 * annotations or split streams must be inspected. The tests cover page and dimension checks, zone
 * reading, address deletion and rewriting, covers, images, attachments, barcodes, merging,
 * splitting, metadata, DataMatrix reading, password detection and form flattening.
 */
using ElnoLix.PDF;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace ElnoLix.PDF.Tests
{
    public class PdfManipulatorTests
    {
        /// <summary>
        /// One manipulator serves every test, and each test works on its own temp files.
        /// </summary>
        private readonly PdfManipulator pdf = new PdfManipulator();

        /// <summary>A new file of blank pages (A4 unless given in points); each text is written at 20, 20 mm on its page.</summary>
        private string Make(params string[] pageTexts) => Make(595, 842, pageTexts);

        /// <summary>
        /// Gives every page the stated size in points, and the default of 595 by 842 is A4. The
        /// empty document is saved first, then text is added page by page to the saved file.
        /// </summary>
        private string Make(double width, double height, params string[] pageTexts)
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
            using (var document = new PdfDocument())
            {
                foreach (var _ in pageTexts) { var page = document.AddPage(); page.Width = XUnit.FromPoint(width); page.Height = XUnit.FromPoint(height); }
                document.Save(path);
            }
            for (int i = 0; i < pageTexts.Length; i++)
                if (pageTexts[i] != null) pdf.AddText(path, i + 1, pageTexts[i], "Arial", 10, 0, "#000000", 20m, 20m, false);
            return path;
        }

        /// <summary>
        /// A 300 by 300 mm zone from the corner covers a whole A4 page of 210 by 297 mm, so this
        /// reads all the text on the page.
        /// </summary>
        private string Text(string path, int page = 1) => pdf.GetBox(path, page, 0, 0, 300, 300);

        [Fact]
        public void PageCountAndItsChecksGiveTheCallersMessages()
        {
            var path = Make("a", "b", "c");
            Assert.Equal(3, pdf.GetPageCount(path, out var message));
            // Asked for 1 page, the three-page file fails the check but still reports its count of
            // 3.
            Assert.False(pdf.ValidatePageCount(path, 1, false, out var pages, out message));
            Assert.Equal(3, pages);
            Assert.StartsWith("Invalid page count", message);
            Assert.True(pdf.ValidatePageCount(path, 3, true, out pages, out message));
            // Three pages do not divide into pieces of 2, but they do divide into pieces of 3.
            Assert.False(pdf.ValidateSplitability(path, 2, out pages, out message));
            Assert.StartsWith("Invalid split", message);
            Assert.True(pdf.ValidateSplitability(path, 3, out pages, out message));
            Assert.True(pdf.ValidateDimension(path, out message));
            // 612 by 792 points is US Letter, so the A4 check fails.
            Assert.False(pdf.ValidateDimension(Make(612, 792, "letter"), out message));
            Assert.StartsWith("Invalid page dimensions", message);
            File.WriteAllText(path, "not a pdf");
            // A file that is not a PDF gives -1 and a non-empty message instead of throwing.
            Assert.Equal(-1, pdf.GetPageCount(path, out message));
            Assert.NotEmpty(message);
        }

        [Fact]
        public void TextIsReadFromAZoneInMillimetresAndPagesFromTheSetting()
        {
            var path = Make("Mr A Smith\n1 High Street\nLeeds LS1 1AA", "x", "y");
            // Written at 150, 200 mm, outside the address zone that is read next.
            pdf.AddText(path, 1, "Outside", "Arial", 10, 0, "black", 150m, 200m, false);
            // The 15, 15, 90, 30 zone encloses the three lines written at 20, 20 mm and returns
            // them joined by newlines.
            Assert.Equal("Mr A Smith\n1 High Street\nLeeds LS1 1AA", pdf.GetAddressBox(path, 15, 15, 90, 30, false));
            Assert.Equal("Outside", pdf.GetTextFromPage(path, 140, 195, 50, 20, 1));
            // A zone with no text in it gives an empty string, not null.
            Assert.Equal(string.Empty, pdf.GetBox(path, 1, 100, 100, 10, 10));
            // With the flag set, the setting F gives pages 1 and 3 of three, and without it gives
            // every page. The range 2-5 is cut at the file's last page, giving 2 and 3.
            Assert.Equal(new List<int> { 1, 3 }, pdf.GetPagesFromSetting(path, "F", true));
            Assert.Equal(new List<int> { 1, 2, 3 }, pdf.GetPagesFromSetting(path, "F", false));
            Assert.Equal(new List<int> { 2, 3 }, pdf.GetPagesFromSetting(path, "2-5", false));
        }

        [Fact]
        public void AddressTextIsDeletedAndRewrittenInTheMustZone()
        {
            var path = Make("Mr A Smith\n1 High Street");
            pdf.AddText(path, 1, "Keep me", "Arial", 10, 0, "black", 20m, 100m, false);
            // Only the matching text inside the 15, 15, 90, 30 zone is removed, so Keep me,
            // written 100 mm down, survives.
            pdf.DeleteTextFromPage(path, 1, "Mr A Smith\n1 High Street", 15, 15, 90, 30, true);
            Assert.Equal(string.Empty, pdf.GetBox(path, 1, 15, 15, 90, 30));
            Assert.Equal("Keep me", pdf.GetBox(path, 1, 15, 95, 90, 20));

            // The two lines are written back so that they appear in the 20, 45, 80, 30 zone read
            // next.
            pdf.RepositionAddress(path, new List<string> { "Mr A Smith", "1 High Street" }, true, 10, 40, 100, 40, 15, 15, 90, 30, 20, 45, 80, 30, false);
            Assert.Equal("Mr A Smith\n1 High Street", pdf.GetBox(path, 1, 20, 45, 80, 30));

            // A blank one-page cover letter that receives the copied address.
            var coverLetter = Make((string)null);
            // The copied lines are found around 15, 145 on the cover letter. Pointing the source
            // at 100, 200, where nothing was written, gives false.
            Assert.True(pdf.CopyAddressArea(path, coverLetter, 20m, 45m, 30m, 80m, 10, 140, 100, 40, 20, 150, 30, 80));
            Assert.Equal("Mr A Smith\n1 High Street", pdf.GetBox(coverLetter, 1, 15, 145, 90, 35));
            Assert.False(pdf.CopyAddressArea(path, coverLetter, 100m, 200m, 30m, 80m, 10, 140, 100, 40, 20, 150, 30, 80));
        }

        [Fact]
        public void CoversImagesTextBlankPagesAttachmentsAndBarcodesAreAdded()
        {
            var path = Make("Letter", "Page two", "Page three");
            var cover = Make((string)null);
            // The cover page carries LETTERHEAD so that its placement onto page 1 can be seen.
            pdf.AddText(cover, 1, "LETTERHEAD", "Arial", 10, 2, "navy", 190m, 100m, true);
            pdf.AddCover(path, 1, cover, 1, true);
            Assert.Contains("LETTERHEAD", Text(path));
            // Asking for page 9 of a three-page file throws InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => pdf.AddCover(path, 9, cover, 1, false));

            var image = Path.ChangeExtension(cover, ".png");
            // AddImage only needs a PNG, and the barcode generator supplies one.
            File.WriteAllBytes(image, TextSharpManipulator.GenerateBarcode("https://127.0.0.1/"));
            pdf.AddImage(path, 2, image, 10m, 10m);
            // PdfPig finds exactly one image on page 2.
            using (var read = UglyToad.PdfPig.PdfDocument.Open(path))
                Assert.Single(read.GetPage(2).GetImages());

            pdf.AddBlankPage(path, 4);
            Assert.Equal(4, pdf.GetPageCount(path, out _));
            // The page count goes from 4 to 5 after a one-page attachment, then to 7 after the
            // next one, whose text is on page 7. So here, after five pages, one extra page comes
            // before the attachment.
            new TextSharpManipulator().AddAttachment(path, Make("Attachment"), true);
            Assert.Equal(5, pdf.GetPageCount(path, out _));
            new TextSharpManipulator().AddAttachment(path, Make("Second"), true);
            Assert.Equal(7, pdf.GetPageCount(path, out _));
            Assert.Equal("Second", Text(path, 7));

            // The text URN123 2/4 is expected in the 175, 25 zone of page 3.
            pdf.AddDocumentIntegrityBarcode(path, false, false, "URN123", 4, 180, 10, 15, 15, 175, 5, 25, 35, 180, 27);
            Assert.Equal("URN123 2/4", pdf.GetBox(path, 3, 175, 25, 30, 10));
            // The readable text HRID-1 is expected near 145, 262 on page 1.
            pdf.AddDataMatrixToPdf(path, "KEY", "HRID-1", 150, 250, 15, 15, 6);
            Assert.Equal("HRID-1", pdf.GetBox(path, 1, 145, 262, 40, 10));
        }

        [Fact]
        public void DocumentsAreMergedResizedToA4AndMatchedFromAFolder()
        {
            var target = Make("Target");
            // One target page plus an added blank page plus two merged pages make four.
            Assert.True(pdf.MergeDocuments(target, Make("One", "Two"), addBlankPageToTarget: true, addCustomAttachmentFlag: false));
            Assert.Equal(4, pdf.GetPageCount(target, out _));
            // A missing source gives false rather than throwing.
            Assert.False(pdf.MergeDocuments(target, target + ".missing", false, false));

            var cover = Make("Cover letter");
            var posted = Make("Posted");
            // With the custom attachment flag set, the result lands in the second file, with the
            // cover letter on page 1 and the posted page on page 2.
            Assert.True(pdf.MergeDocuments(cover, posted, false, true));
            Assert.Equal("Cover letter", Text(posted, 1));
            Assert.Equal("Posted", Text(posted, 2));

            var letter = Make(612, 792, "Letter size");
            // After resizing, the page passes the A4 check and its text still lies within the
            // A4-sized zone.
            pdf.ResizeToA4Format(letter);
            Assert.True(pdf.ValidateDimension(letter, out _));
            Assert.Equal("Letter size", pdf.GetBox(letter, 1, 0, 0, 210, 297));

            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            File.Copy(Make("First"), Path.Combine(folder, "a.pdf"));
            File.Copy(Make("Second", "Third"), Path.Combine(folder, "b.pdf"));
            var merged = Path.Combine(folder, "merged.pdf");
            // Given 2, the folder's three pages are not merged and no output file is left behind,
            // while with int.MaxValue the merge succeeds.
            Assert.False(pdf.MatchAndMergePDF(merged, folder, 2));
            Assert.False(File.Exists(merged));
            Assert.True(pdf.MatchAndMergePDF(merged, folder, int.MaxValue));
            // Third on page 3 shows that a.pdf's single page comes first, followed by b.pdf's two
            // pages.
            Assert.Equal("Third", Text(merged, 3));
        }

        [Fact]
        public void PagesAreExtractedAndSplitIntoStreamsAndByKeyword()
        {
            var path = Make("INVOICE 1", "more", "INVOICE 2", "more", "more");
            var part = path + ".part.pdf";
            // Pages 2 to 3 are extracted, giving two pages, the second of which is the old page 3.
            pdf.ExtractPages(2, 3, path, part);
            Assert.Equal(2, pdf.GetPageCount(part, out _));
            Assert.Equal("INVOICE 2", Text(part, 2));

            var splitter = new TextSharpManipulator();
            // Searching the whole file finds keyword pages 1 and 3. The other two windows narrow
            // the search: one yields only page 3, and one set beyond the five pages yields
            // nothing.
            Assert.Equal(new[] { 1, 3 }, splitter.GenerateSplitByKeywordIntervals(path, "INVOICE", 15, 15, 50, 10, 0, 10));
            Assert.Equal(new[] { 3 }, splitter.GenerateSplitByKeywordIntervals(path, "INVOICE", 15, 15, 50, 10, 2, 2));
            Assert.Empty(splitter.GenerateSplitByKeywordIntervals(path, "INVOICE", 15, 15, 50, 10, 10, 10));

            // Each interval is an inclusive first and last page, so 3 to 5 gives a three-page
            // stream that starts with INVOICE 2.
            var streams = splitter.SplitFileToStreams(path, new[] { new[] { 1, 2 }, new[] { 3, 5 } });
            Assert.Equal(2, streams.Length);
            using (var second = UglyToad.PdfPig.PdfDocument.Open(streams[1]))
            {
                Assert.Equal(3, second.NumberOfPages);
                Assert.StartsWith("INVOICE 2", second.GetPage(1).Text);
            }
        }

        [Fact]
        public void MetadataIsWrittenAndRead()
        {
            var path = Make("x");
            // Values are written through the static TextSharpManipulator method and read back
            // through PdfManipulator, and a key that was never set reads as an empty string.
            TextSharpManipulator.SetPdfMetadata(path, "Keywords", "REF-42");
            TextSharpManipulator.SetPdfMetadata(path, "Title", "Statement");
            Assert.Equal("REF-42", pdf.GetPdfMetadata(path, "Keywords"));
            Assert.Equal("Statement", pdf.GetPdfMetadata(path, "Title"));
            Assert.Equal(string.Empty, pdf.GetPdfMetadata(path, "Author"));
        }

        [Fact]
        public void TheUrnIsReadFromAScannedPagesBarcode()
        {
            // A 120-pixel DataMatrix encoding fields separated by bars.
            var writer = new ZXing.BarcodeWriter { Format = ZXing.BarcodeFormat.DATA_MATRIX, Options = { Width = 120, Height = 120, Margin = 4 } };
            var png = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            using (var bitmap = writer.Write("ELX0001|1|2|0")) bitmap.Save(png, System.Drawing.Imaging.ImageFormat.Png);
            var scan = Make((string)null);
            // Placed at 170, 10 mm on an otherwise blank page.
            pdf.AddImage(scan, 1, png, 170m, 10m);

            // A zone over the image returns the field before the first bar, and a zone elsewhere
            // returns an empty string. The full-page scan finds the code without any zone.
            Assert.Equal("ELX0001", pdf.GetPostItemUrn(scan, 160, 0, 50, 60));
            Assert.Equal(string.Empty, pdf.GetPostItemUrn(scan, 10, 200, 40, 40));
            Assert.Equal("ELX0001", pdf.GetPostItemUrnFullPageScan(scan));
        }

        [Fact]
        public void PasswordProtectionIsDetected()
        {
            var path = Make("secret");
            Assert.False(pdf.IsPasswordProtected(path));
            // Setting user and owner passwords makes PdfSharp encrypt the file when it is saved.
            using (var document = PdfSharp.Pdf.IO.PdfReader.Open(path, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Modify))
            {
                document.SecuritySettings.UserPassword = "user";
                document.SecuritySettings.OwnerPassword = "owner";
                document.Save(path);
            }
            Assert.True(pdf.IsPasswordProtected(path));
        }

        [Fact]
        public void FormFieldsAreFlattenedIntoThePage()
        {
            var path = Make((string)null);
            using (var document = PdfSharp.Pdf.IO.PdfReader.Open(path, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Modify))
            {
                // A text field whose appearance shows its value in Helvetica.
                PdfDictionary Dictionary(params (string Key, PdfItem Value)[] entries)
                {
                    var d = new PdfDictionary(document);
                    foreach (var e in entries) d.Elements[e.Key] = e.Value;
                    return d;
                }
                PdfArray Numbers(params int[] n) => new PdfArray(document, n.Select(i => (PdfItem)new PdfInteger(i)).ToArray());
                var font = Dictionary(("/Type", new PdfName("/Font")), ("/Subtype", new PdfName("/Type1")), ("/BaseFont", new PdfName("/Helvetica")));
                var appearance = Dictionary(("/Type", new PdfName("/XObject")), ("/Subtype", new PdfName("/Form")), ("/BBox", Numbers(0, 0, 200, 20)),
                    ("/Resources", Dictionary(("/Font", Dictionary(("/Helv", font))))));
                appearance.CreateStream(System.Text.Encoding.ASCII.GetBytes("BT /Helv 12 Tf 2 5 Td (FILLED VALUE) Tj ET"));
                document.Internals.AddObject(appearance);
                var field = Dictionary(("/Type", new PdfName("/Annot")), ("/Subtype", new PdfName("/Widget")), ("/FT", new PdfName("/Tx")), ("/T", new PdfString("name")),
                    ("/Rect", Numbers(100, 700, 300, 720)), ("/AP", Dictionary(("/N", appearance.Reference))));
                document.Internals.AddObject(field);
                // The widget is listed both in the page's annotations and in the AcroForm fields.
                document.Pages[0].Elements["/Annots"] = new PdfArray(document, field.Reference);
                document.Internals.Catalog.Elements["/AcroForm"] = Dictionary(("/Fields", new PdfArray(document, field.Reference)));
                document.Save(path);
            }
            // Before flattening, the value exists only in the annotation's appearance stream, so
            // the page's own text is empty.
            Assert.Equal(string.Empty, Text(path));

            Assert.True(pdf.Flatten(path, out var error));
            // The Rect starts 100 pt from the left, and the text baseline sits 705 pt up an 842-pt
            // page. That places the text about 35 mm across and 48 mm down, inside the 30, 40, 80,
            // 15 zone read back here.
            Assert.Equal("FILLED VALUE", pdf.GetBox(path, 1, 30, 40, 80, 15));
            // Flattening leaves no annotations on the page.
            using (var read = UglyToad.PdfPig.PdfDocument.Open(path))
                Assert.Empty(read.GetPage(1).ExperimentalAccess.GetAnnotations());
            File.WriteAllText(path, "not a pdf");
            // A non-PDF makes Flatten return false with a non-empty error.
            Assert.False(pdf.Flatten(path, out error));
            Assert.NotEmpty(error);
        }
    }
}
