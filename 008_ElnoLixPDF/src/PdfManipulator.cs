/*
 * Implements IPDFActions with PDFsharp for writing, PdfPig for reading text and images, ZXing for
 * Data Matrix codes and QRCoder, through Pdf, for QR codes. Most edits go through Pdf.Edit or
 * Pdf.Draw, which load the file into memory and save it back to its own path, so each public call
 * is a complete read-modify-write of the file. Validation methods report failure through a message
 * instead of throwing, while drawing methods let exceptions propagate. Text removal works on the
 * content stream itself, tracking graphics and text matrices in WithoutText.
 */
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.Content;
using PdfSharp.Pdf.Content.Objects;
using PdfSharp.Pdf.IO;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using ZXing;
using static ElnoLix.PDF.Pdf;

namespace ElnoLix.PDF
{
    /// <summary>
    /// Validates, stamps, merges and reads the documents the platform posts and receives. Files are
    /// changed in place; pages are 1-based; coordinates are millimetres from the top-left corner.
    /// </summary>
    public class PdfManipulator : IPDFActions
    {
        /// <summary>
        /// Sizes in millimetres; a page passes when each side is within 2 mm of A4, so 209 x 298 mm
        /// passes and US Letter (216 x 279 mm) fails.
        /// </summary>
        private const double A4Width = 210, A4Height = 297, A4Tolerance = 2;

        /// <summary>
        /// Runs once before the class is first used, so the fallback fonts are in place before any
        /// drawing.
        /// </summary>
        static PdfManipulator() => UseFonts();

        /// <summary>
        /// Delegates to Pdf.PageCount, which turns any read failure into -1 and the exception's
        /// message.
        /// </summary>
        public int GetPageCount(string path, out string message) => Pdf.PageCount(path, out message);

        /// <summary>
        /// Pdf.ZoneText picks PdfPig words whose centres fall in the zone and groups them into
        /// lines.
        /// </summary>
        public string GetBox(string path, int page, float x, float y, float width, float height) => ZoneText(path, page, x, y, width, height);

        /// <summary>
        /// Same work as GetBox, with the page number as the last argument.
        /// </summary>
        public string GetTextFromPage(string path, float x, float y, float width, float height, int page) => ZoneText(path, page, x, y, width, height);

        /// <summary>The caller passes the watch zone of the envelope (EasyMailer has its own), so the flag needs no other handling.</summary>
        public string GetAddressBox(string path, float x, float y, float width, float height, bool isEasyMailer) => ZoneText(path, 1, x, y, width, height);

        public string GetPdfMetadata(string path, string key)
        {
            // The key becomes a PDF name by a leading slash, so callers pass "Title", not
            // "/Title".
            using (var document = Open(path, PdfDocumentOpenMode.Import))
                return document.Info.Elements.GetString("/" + key);
        }

        public bool Flatten(string path, out string error)
        {
            error = string.Empty;
            // Edit saves only after FlattenAnnotations finishes, so a failure leaves the file as
            // it was and returns its message.
            try { Edit(path, FlattenAnnotations); return true; }
            catch (Exception ex) { error = ex.Message; return false; }
        }

        /// <summary>
        /// Draws each annotation's normal appearance (form fields' widgets among them) into its
        /// page's content at the annotation's rectangle and removes the annotation; the form goes.
        /// </summary>
        private static void FlattenAnnotations(PdfDocument document)
        {
            foreach (var page in document.Pages)
            {
                // Pages without an /Annots array are skipped and their content is not rewritten.
                var annotations = page.Elements.GetArray("/Annots");
                if (annotations == null) continue;
                var drawn = new StringBuilder();
                // Annotations that can't be drawn are collected here and stay on the page; only
                // drawn ones are removed.
                var kept = new PdfArray(document);
                foreach (var item in annotations.Elements)
                {
                    // Entries are usually indirect references; a direct dictionary is taken as it
                    // is, and anything else becomes null and is kept.
                    var annotation = (item is PdfReference reference ? reference.Value : item) as PdfDictionary;
                    var appearance = Appearance(annotation);
                    var rect = annotation?.Elements.GetArray("/Rect");
                    // Drawing needs both an appearance stream and a /Rect; a check box whose /AS
                    // names no state, for example, is kept.
                    if (appearance == null || rect == null) { kept.Elements.Add(item); continue; }
                    // A direct appearance stream gets an object number here, since the XObject
                    // entry below must refer to it indirectly.
                    if (appearance.Reference == null) document.Internals.AddObject(appearance);
                    // The stream's /BBox is its own coordinate box; without one the annotation
                    // rectangle serves, which makes the scale 1.
                    var box = appearance.Elements.GetArray("/BBox") ?? rect;
                    // Lower-left corners, taken with Min because a rectangle's corners may come in
                    // either order.
                    double left = Math.Min(rect.Elements.GetReal(0), rect.Elements.GetReal(2)), bottom = Math.Min(rect.Elements.GetReal(1), rect.Elements.GetReal(3));
                    double boxLeft = Math.Min(box.Elements.GetReal(0), box.Elements.GetReal(2)), boxBottom = Math.Min(box.Elements.GetReal(1), box.Elements.GetReal(3));
                    // Scale from the appearance box to the annotation rectangle; the 1e-6 floor
                    // keeps a zero-width box from dividing by zero. Example: /Rect [100 200 300
                    // 250] and /BBox [0 0 100 25] give sx = sy = 2.
                    double sx = Math.Abs(rect.Elements.GetReal(2) - rect.Elements.GetReal(0)) / Math.Max(1e-6, Math.Abs(box.Elements.GetReal(2) - box.Elements.GetReal(0)));
                    double sy = Math.Abs(rect.Elements.GetReal(3) - rect.Elements.GetReal(1)) / Math.Max(1e-6, Math.Abs(box.Elements.GetReal(3) - box.Elements.GetReal(1)));
                    var xobjects = page.Resources.Elements.GetDictionary("/XObject");
                    // Creates the page's /XObject resource dictionary when it has none, so the Do
                    // operator below can resolve the name.
                    if (xobjects == null) page.Resources.Elements["/XObject"] = xobjects = new PdfDictionary(document);
                    // Named after the stream's object number, so annotations sharing one
                    // appearance share one name.
                    var name = "/Flat" + appearance.Reference.ObjectNumber;
                    xobjects.Elements[name] = appearance.Reference;
                    // Scales the box, then moves its corner onto the rectangle's: in the example,
                    // 100 - 0 * 2 = 100 and 200 - 0 * 2 = 200. q and Q keep this matrix from
                    // affecting later drawing, and invariant formatting keeps decimal points
                    // whatever the culture.
                    drawn.Append(FormattableString.Invariant($"q {sx} 0 0 {sy} {left - boxLeft * sx} {bottom - boxBottom * sy} cm {name} Do Q\n"));
                }
                // Nothing drawn on this page: its /Annots and content stay untouched.
                if (drawn.Length == 0) continue;
                page.Elements["/Annots"] = kept;
                var content = ContentReader.ReadContent(page).ToContent();
                // The old content is wrapped in q ... Q so a transform it leaves in force doesn't
                // shift the appended appearances, which are painted last, on top. The bytes are
                // parsed again because ReplaceContent takes a content sequence.
                page.Contents.ReplaceContent(ContentReader.ReadContent(Encoding.ASCII.GetBytes("q\n").Concat(content).Concat(Encoding.ASCII.GetBytes("\nQ\n" + drawn)).ToArray()));
            }
            // The form dictionary is removed from the catalog once all pages are done, also when
            // no field had a drawable appearance.
            document.Internals.Catalog.Elements.Remove("/AcroForm");
        }

        /// <summary>The normal appearance stream; for a field with states (a check box) the one its /AS names.</summary>
        private static PdfDictionary Appearance(PdfDictionary annotation)
        {
            var normal = annotation?.Elements.GetDictionary("/AP")?.Elements.GetDictionary("/N");
            // A normal appearance that is itself a stream is used directly; a missing one gives
            // null.
            if (normal == null || normal.Stream != null) return normal;
            var state = annotation.Elements.GetName("/AS");
            // Otherwise /N is a dictionary of states and /AS picks one, e.g. /Yes or /Off; without
            // /AS nothing is drawn.
            return string.IsNullOrEmpty(state) ? null : normal.Elements.GetDictionary(state);
        }

        public bool ValidateDimension(string path, out string message)
        {
            message = string.Empty;
            try
            {
                // Import mode reads page sizes; the first page that fails ends the check.
                using (var document = Open(path, PdfDocumentOpenMode.Import))
                    for (int i = 0; i < document.PageCount; i++)
                    {
                        // PDFsharp's XUnit converts the point sizes to millimetres.
                        double width = document.Pages[i].Width.Millimeter, height = document.Pages[i].Height.Millimeter;
                        // Checked both ways, so landscape A4 (297 x 210 mm) passes too.
                        if (!IsA4(width, height) && !IsA4(height, width))
                        {
                            // Page numbers in the message are 1-based and sizes are rounded to
                            // whole millimetres.
                            message = $"Invalid page dimensions: page {i + 1} is {width:0} x {height:0} mm, pages must be A4 ({A4Width:0} x {A4Height:0} mm).";
                            return false;
                        }
                    }
                return true;
            }
            catch (Exception ex) { message = "Failed to validate dimension: " + ex.Message; return false; }
        }

        private static bool IsA4(double width, double height) => Math.Abs(width - A4Width) <= A4Tolerance && Math.Abs(height - A4Height) <= A4Tolerance;

        public bool ValidatePageCount(string path, int? maxSheets, bool isSimplex, out int pageCount, out string message)
        {
            // A read failure comes back as -1; the reader's message is kept after the prefix.
            pageCount = Pdf.PageCount(path, out message);
            if (pageCount < 0) { message = "Invalid page count: " + message; return false; }
            // An empty document fails before the sheet rule, whatever maxSheets says.
            if (pageCount == 0) { message = "Invalid page count: the document has no pages."; return false; }
            // Duplex prints two pages per sheet, rounding up: 5 pages need 3 sheets, 4 need 2;
            // simplex uses one sheet per page.
            var sheets = isSimplex ? pageCount : (pageCount + 1) / 2;
            // A null limit never fails; a limit of 0 fails every non-empty document.
            if (maxSheets.HasValue && sheets > maxSheets.Value)
            {
                message = $"Invalid page count: {pageCount} pages need {sheets} sheets, at most {maxSheets} are allowed.";
                return false;
            }
            return true;
        }

        public bool ValidateSplitability(string path, int splitPageCount, out int pageCount, out string message)
        {
            pageCount = Pdf.PageCount(path, out message);
            if (pageCount < 0) { message = "Invalid split: " + message; return false; }
            // splitPageCount is checked before the remainder, so 0 can't divide by zero. Example:
            // 12 pages by 4 pass, 10 by 4 fail, and an empty document fails.
            if (splitPageCount <= 0 || pageCount == 0 || pageCount % splitPageCount != 0)
            {
                message = $"Invalid split: {pageCount} pages can't be split into documents of {splitPageCount} pages.";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Pages named by a setting: "F" the front-facing pages (every page simplex, odd pages duplex),
        /// "A" all, "L" the last, otherwise numbers and ranges such as "1,3-4". Empty means page 1;
        /// pages past the end are left out.
        /// </summary>
        public List<int> GetPagesFromSetting(string path, string applyToPages, bool isDuplex)
        {
            // This overload throws on an unreadable file instead of returning -1.
            var count = Pdf.PageCount(path);
            // Letter settings compare after trimming and upper-casing, so " f" means "F".
            var setting = string.IsNullOrWhiteSpace(applyToPages) ? "1" : applyToPages.Trim().ToUpperInvariant();
            var all = Enumerable.Range(1, count);
            // Duplex keeps odd pages, the front of each sheet: 5 pages give 1, 3 and 5.
            if (setting == "F") return all.Where(p => !isDuplex || p % 2 == 1).ToList();
            if (setting == "A") return all.ToList();
            // Skip(count - 1) leaves only the last page; an empty document gives an empty list.
            if (setting == "L") return all.Skip(count - 1).ToList();
            var pages = new List<int>();
            // Each comma part is a number or a range; "5" is the range 5-5 because its first and
            // last pieces coincide. A reversed range such as "4-2" adds nothing, and a part that
            // isn't a number, "1-" included, makes int.Parse throw.
            foreach (var part in setting.Split(','))
            {
                var ends = part.Split('-');
                for (int p = int.Parse(ends[0]), last = int.Parse(ends[ends.Length - 1]); p <= last; p++)
                    if (p >= 1 && p <= count && !pages.Contains(p)) pages.Add(p);
            }
            // Pages keep the setting's order and appear once: "3,1-3" on a 5-page file gives 3, 1,
            // 2.
            return pages;
        }

        /// <summary>Draws a page of the cover (a PDF or an image) over the whole page, on top with overlay, else under the content.</summary>
        public void AddCover(string path, int page, string coverPath, int coverPage, bool overlay)
        {
            // Pdf.Image gives a PDF cover as a form and any other file as an image; disposing
            // after the edit releases either.
            using (var cover = Image(coverPath))
            {
                if (cover is XPdfForm form)
                {
                    // Only a PDF cover has pages to pick; for an image coverPage is not checked.
                    if (coverPage < 1 || coverPage > form.PageCount)
                        throw new InvalidOperationException($"The cover has no page {coverPage}.");
                    form.PageNumber = coverPage;
                }
                // Drawn across the full page size, so the cover stretches to the page whatever its
                // proportions; with overlay false it is prepended under the page's content.
                Draw(path, page, g => g.DrawImage(cover, 0, 0, g.PageSize.Width, g.PageSize.Height), !overlay);
            }
        }

        /// <summary>Draws the image (or a PDF's first page) at its own size with its top-left corner at x, y.</summary>
        public void AddImage(string path, int page, string imagePath, decimal x, decimal y)
        {
            // Draws at the image's own size, with x and y converted from millimetres to points.
            using (var image = Image(imagePath))
                Draw(path, page, g => g.DrawImage(image, Pt((double)x), Pt((double)y)));
        }

        /// <summary>
        /// Writes the text with its top at y; align 0 puts its left edge at x, 1 its centre, 2 its right
        /// edge. The colour is an HTML colour; withBackground lays a white box under each line.
        /// </summary>
        public void AddText(string path, int page, string text, string font, float size, int align, string color, decimal x, decimal y, bool withBackground)
        {
            // An empty font name falls back to Arial and a size of 0 or less to 10 pt.
            var xfont = new XFont(string.IsNullOrEmpty(font) ? "Arial" : font, size > 0 ? size : 10);
            // Takes HTML forms such as "#FF0000" or "Red"; alpha is dropped, so the text is
            // opaque.
            var rgb = string.IsNullOrEmpty(color) ? Color.Black : ColorTranslator.FromHtml(color);
            var brush = new XSolidBrush(XColor.FromArgb(rgb.R, rgb.G, rgb.B));
            // Any align other than 1 or 2 draws left-aligned.
            var format = align == 1 ? XStringFormats.TopCenter : align == 2 ? XStringFormats.TopRight : XStringFormats.TopLeft;
            Draw(path, page, g =>
            {
                double left = Pt((double)x), top = Pt((double)y);
                // Carriage returns are removed so both LF and CRLF split lines; a null text draws
                // one empty line.
                foreach (var line in (text ?? string.Empty).Replace("\r", string.Empty).Split('\n'))
                {
                    if (withBackground)
                    {
                        var width = g.MeasureString(line, xfont).Width;
                        // Shifts the box left by half its width for centred text and by all of it
                        // for right-aligned text, matching where DrawString places the line: width
                        // 100 pt at align 2 starts the box at left - 100.
                        g.DrawRectangle(XBrushes.White, left - width * align / 2, top, width, xfont.GetHeight());
                    }
                    g.DrawString(line, xfont, brush, new XRect(left, top, 0, 0), format);
                    // Lines step down from y by the font's line height.
                    top += xfont.GetHeight();
                }
            });
        }

        /// <summary>
        /// Copies the source's first-page address area (as drawn) into the must zone of the
        /// destination's first page after clearing its white zone. False when the area holds no text.
        /// </summary>
        public bool CopyAddressArea(string source, string destination, decimal x, decimal y, decimal height, decimal width,
            float whiteZoneX, float whiteZoneY, float whiteZoneWidth, float whiteZoneHeight,
            float mustZoneX, float mustZoneY, float mustZoneHeight, float mustZoneWidth)
        {
            // The area is first read as text; a blank area returns false and leaves the
            // destination untouched. Height comes before width in this signature, for the area and
            // the must zone alike.
            if (string.IsNullOrWhiteSpace(ZoneText(source, 1, (double)x, (double)y, (double)width, (double)height)))
                return false;
            // The source's first page is loaded as a form so it can be drawn like an image, text
            // and graphics together.
            using (var form = XPdfForm.FromStream(new MemoryStream(File.ReadAllBytes(source))))
                Draw(destination, 1, g =>
                {
                    // The white zone is painted first, so the copy lands over it.
                    White(g, whiteZoneX, whiteZoneY, whiteZoneWidth, whiteZoneHeight);
                    XRect area = Rect((double)x, (double)y, (double)width, (double)height), must = Rect(mustZoneX, mustZoneY, mustZoneWidth, mustZoneHeight);
                    // Shrinks the area to fit the must zone but never enlarges it: a 100 x 40 mm
                    // area into an 80 x 50 mm zone gives scale 0.8.
                    var scale = Math.Min(1, Math.Min(must.Width / area.Width, must.Height / area.Height));
                    g.Save();
                    // Clips to the scaled area at the must zone's corner, so only the address part
                    // of the drawn page shows.
                    g.IntersectClip(new XRect(must.X, must.Y, area.Width * scale, area.Height * scale));
                    // The whole source page is drawn at that scale and moved so the area's
                    // top-left corner lands on the must zone's: with area x 20 mm and scale 0.8
                    // the page starts 16 mm left of must.X.
                    g.DrawImage(form, must.X - area.X * scale, must.Y - area.Y * scale, form.PointWidth * scale, form.PointHeight * scale);
                    // Restore drops the clip set after Save, so later drawing on the page is not
                    // clipped.
                    g.Restore();
                });
            return true;
        }

        /// <summary>
        /// Appends the source's pages to the target (after a blank page when asked). The merged
        /// document replaces the target, or with addCustomAttachmentFlag the source: the document
        /// being posted when a cover letter is put in front of it. False when either can't be read.
        /// </summary>
        public bool MergeDocuments(string target, string source, bool addBlankPageToTarget, bool addCustomAttachmentFlag)
        {
            // Pdf.Append reads both files into memory before saving, so the output may be either
            // input; any exception becomes false.
            try { Append(target, source, addBlankPageToTarget, addCustomAttachmentFlag ? source : target); return true; }
            catch (Exception) { return false; }
        }

        /// <summary>Scales every page to fit an A4 page (landscape pages to landscape A4), centred.</summary>
        public void ResizeToA4Format(string path)
        {
            // The source is read into memory as a form, so the new document can be saved over the
            // same path.
            using (var form = XPdfForm.FromStream(new MemoryStream(File.ReadAllBytes(path))))
            using (var document = new PdfDocument())
            {
                for (int i = 1; i <= form.PageCount; i++)
                {
                    form.PageNumber = i;
                    var page = document.AddPage();
                    // Each page is A4, turned landscape when the source page is wider than tall.
                    page.Size = PdfSharp.PageSize.A4;
                    if (form.PointWidth > form.PointHeight) page.Orientation = PdfSharp.PageOrientation.Landscape;
                    using (var g = XGraphics.FromPdfPage(page))
                    {
                        // One scale for both directions keeps proportions and both enlarges small
                        // pages and shrinks large ones. Example: US Letter (612 x 792 pt) on
                        // portrait A4 (about 595 x 842 pt) gets about 0.97, limited by width.
                        var scale = Math.Min(g.PageSize.Width / form.PointWidth, g.PageSize.Height / form.PointHeight);
                        double width = form.PointWidth * scale, height = form.PointHeight * scale;
                        // Centred, leaving equal margins on the side with spare room.
                        g.DrawImage(form, (g.PageSize.Width - width) / 2, (g.PageSize.Height - height) / 2, width, height);
                    }
                }
                // The rebuilt document replaces the file at path.
                document.Save(path);
            }
        }

        /// <summary>Copies pages start to end (1-based, inclusive) of the source into a new file.</summary>
        public void ExtractPages(int start, int end, string source, string destination)
        {
            using (var input = Open(source, PdfDocumentOpenMode.Import))
            using (var output = new PdfDocument())
            {
                // Pdf.Page throws for a page outside the source; with start above end no page is
                // added and PDFsharp refuses to save an empty document.
                for (int p = start; p <= end; p++) output.AddPage(Page(input, p));
                output.Save(destination);
            }
        }

        /// <summary>
        /// Appends every other PDF of the folder, in name order, to the target (created when missing).
        /// False, with the target unchanged, when the pages would pass the limit or nothing can be merged.
        /// </summary>
        public bool MatchAndMergePDF(string targetPDF, string sourceDir, int maxNumberOfPages)
        {
            try
            {
                // An existing target is opened in memory for changes; otherwise a new empty
                // document collects the pages.
                using (var output = File.Exists(targetPDF) ? Open(targetPDF) : new PdfDocument())
                {
                    // The target is excluded by full path, and files go in ordinal name order, so
                    // "B.pdf" comes before "a.pdf".
                    foreach (var file in Directory.GetFiles(sourceDir, "*.pdf").Where(f => Path.GetFullPath(f) != Path.GetFullPath(targetPDF)).OrderBy(f => f, StringComparer.Ordinal))
                        using (var input = Open(file, PdfDocumentOpenMode.Import))
                        {
                            // Returning before Save leaves the target file unchanged even though
                            // earlier files were already added in memory. Example: limit 10,
                            // target 4 pages, files of 3 and 5: the first brings 7, the second
                            // would make 12, so false.
                            if (output.PageCount + input.PageCount > maxNumberOfPages) return false;
                            foreach (var page in input.Pages) output.AddPage(page);
                        }
                    // No pages at all, from no target and no or empty files, gives false, since an
                    // empty document can't be saved.
                    if (output.PageCount == 0) return false;
                    output.Save(targetPDF);
                    return true;
                }
            }
            catch (Exception) { return false; }
        }

        /// <summary>The URN of a scanned page's integrity barcode, looked for in the barcode zone of page 1.</summary>
        public string GetPostItemUrn(string path, float x, float y, float width, float height) => ReadUrn(path, Rect(x, y, width, height));

        /// <summary>The same, looked for on the whole of page 1.</summary>
        public string GetPostItemUrnFullPageScan(string path) => ReadUrn(path, null);

        /// <summary>
        /// Searches only raster images on page 1, as a scan has, for the first Data Matrix or QR
        /// code that decodes; a null zone searches each image whole.
        /// </summary>
        private static string ReadUrn(string path, XRect? zone)
        {
            // TryHarder spends more time per image on a thorough search.
            var reader = new BarcodeReader { Options = { TryHarder = true, PossibleFormats = new[] { BarcodeFormat.DATA_MATRIX, BarcodeFormat.QR_CODE } } };
            using (var document = UglyToad.PdfPig.PdfDocument.Open(path))
            {
                var page = document.GetPage(1);
                foreach (var image in page.GetImages())
                {
                    // PdfPig converts what it can to PNG; otherwise the raw stream bytes, a JPEG
                    // for example, are tried as a bitmap.
                    var bitmap = image.TryGetPng(out var png) ? new Bitmap(new MemoryStream(png)) : TryBitmap(image.RawBytes.ToArray());
                    // Images neither path can decode are skipped.
                    if (bitmap == null) continue;
                    using (bitmap)
                    {
                        var crop = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
                        if (zone.HasValue)
                        {
                            // Image pixels per point, the zone turned from page space into the image's pixels.
                            double sx = bitmap.Width / image.Bounds.Width, sy = bitmap.Height / image.Bounds.Height;
                            // The zone is in points from the top and image.Bounds in PDF space
                            // from the bottom, so the zone's top is page.Height - z.Y and its
                            // distance below the image's top is scaled to pixels. Example: a
                            // full-page image 2480 px across a 595 pt page (sx about 4.17) on an
                            // 842 pt page, zone y 100 pt: crop y = (842 - 742) * 4.17, about 417
                            // px.
                            var z = zone.Value;
                            crop.Intersect(new Rectangle((int)((z.X - image.Bounds.Left) * sx), (int)((image.Bounds.Top - (page.Height - z.Y)) * sy), (int)(z.Width * sx), (int)(z.Height * sy)));
                            // A zone that misses this image leaves an empty crop, and the next
                            // image is tried.
                            if (crop.Width <= 0 || crop.Height <= 0) continue;
                        }
                        // The crop is copied into its own bitmap, which the reader decodes whole.
                        using (var part = new Bitmap(crop.Width, crop.Height))
                        {
                            using (var g = Graphics.FromImage(part)) g.DrawImage(bitmap, new Rectangle(0, 0, crop.Width, crop.Height), crop, GraphicsUnit.Pixel);
                            var result = reader.Decode(part);
                            // Returns the text before the first '|', the URN of the
                            // urn|sheet|sheets|dre payload AddDocumentIntegrityBarcode writes; a
                            // code without '|' is returned whole.
                            if (result != null) return result.Text.Split('|')[0];
                        }
                    }
                }
            }
            // Empty when page 1 has no image or none holds a readable code.
            return string.Empty;
        }

        /// <summary>
        /// Returns null instead of throwing for bytes GDI+ can't read.
        /// </summary>
        private static Bitmap TryBitmap(byte[] bytes)
        {
            try { return new Bitmap(new MemoryStream(bytes)); }
            catch (Exception) { return null; }
        }

        public bool IsPasswordProtected(string path)
        {
            // Set by the password callback, which PDFsharp calls when opening needs a password.
            var asked = false;
            // The callback aborts the open, and the exception that follows is swallowed only when
            // the callback ran; any other read failure reaches the caller.
            try { using (PdfReader.Open(new MemoryStream(File.ReadAllBytes(path)), PdfDocumentOpenMode.Import, a => { asked = true; a.Abort = true; })) { } }
            catch (Exception) when (asked) { }
            // A file that opens without asking for a password gives false.
            return asked;
        }

        public void DeleteTextFromPage(string path, int page, string text, float x, float y, float width, float height, bool whiteOut)
        {
            // Blank text does nothing; otherwise the text only gates the call, and every text
            // operator starting in the zone is removed, whatever it shows.
            if (string.IsNullOrWhiteSpace(text)) return;
            // With whiteOut, the glyph boxes PdfPig finds in the zone are merged into one
            // rectangle, turned from bottom-up PDF space into the top-down points XGraphics uses.
            var covered = XRect.Empty;
            if (whiteOut)
                using (var document = UglyToad.PdfPig.PdfDocument.Open(path))
                {
                    var pigPage = document.GetPage(page);
                    foreach (var letter in InZone(pigPage, pigPage.Letters, l => l.GlyphRectangle, x, y, width, height))
                        covered.Union(new XRect(letter.GlyphRectangle.Left, pigPage.Height - letter.GlyphRectangle.Top, letter.GlyphRectangle.Width, letter.GlyphRectangle.Height));
                }
            // The glyph boxes are read before Edit rewrites the file, since PdfPig reads the file
            // on disk.
            Edit(path, d =>
            {
                var pdfPage = Page(d, page);
                // The zone is turned into bottom-up PDF points to compare with the start points
                // WithoutText computes.
                double pageHeight = pdfPage.Height.Point, left = Pt(x), right = Pt(x + width), top = pageHeight - Pt(y), bottom = pageHeight - Pt(y + height);
                // Only the content stream is replaced; resources and annotations stay.
                pdfPage.Contents.ReplaceContent(WithoutText(ContentReader.ReadContent(pdfPage), (px, py) => px >= left && px <= right && py >= bottom && py <= top));
                // The white box is drawn after the content is replaced, on top, covering the
                // removed text's area and anything else under it.
                if (!covered.IsEmpty)
                    using (var g = XGraphics.FromPdfPage(pdfPage)) g.DrawRectangle(XBrushes.White, covered);
            });
        }

        /// <summary>
        /// Drops the text-showing operators whose start point (text matrix times the current
        /// transformation) falls in the zone; everything else is kept as it is.
        /// </summary>
        private static CSequence WithoutText(CSequence content, Func<double, double, bool> inZone)
        {
            // Matrices are six numbers [a b c d e f] as in PDF; the shared identity array is never
            // changed, since Multiply always returns a new one. line is the start of the current
            // text line, text the current text matrix.
            double[] identity = { 1, 0, 0, 1, 0, 0 }, ctm = identity, line = identity, text = identity;
            // Leading set by TL or TD, used by T*, ' and " to move down one line.
            double leading = 0;
            // q and Q save and restore only the current transformation matrix, which is all the
            // start point needs.
            var saved = new Stack<double[]>();
            var kept = new CSequence();
            foreach (var item in content)
            {
                if (item is COperator op)
                {
                    // The operator's numeric operands in order; strings, names and arrays are left
                    // out.
                    var n = op.Operands.OfType<CNumber>().Select(o => o is CInteger i ? i.Value : ((CReal)o).Value).ToArray();
                    switch (op.OpCode.OpCodeName)
                    {
                        case OpCodeName.q: saved.Push(ctm); break;
                        // An unmatched Q is ignored instead of emptying the stack.
                        case OpCodeName.Q: if (saved.Count > 0) ctm = saved.Pop(); break;
                        // The new matrix is applied before the existing one, as PDF's cm requires.
                        case OpCodeName.cm: ctm = Multiply(n, ctm); break;
                        case OpCodeName.BT: line = text = identity; break;
                        case OpCodeName.Tm: line = text = n; break;
                        case OpCodeName.TL: leading = n[0]; break;
                        // TD sets leading to minus its ty, then moves like Td.
                        case OpCodeName.TD: leading = -n[1]; line = text = Multiply(new[] { 1, 0, 0, 1, n[0], n[1] }, line); break;
                        // Td moves from the start of the current line, not from the current text
                        // position.
                        case OpCodeName.Td: line = text = Multiply(new[] { 1, 0, 0, 1, n[0], n[1] }, line); break;
                        // Tx stands for T*: it moves down by the leading.
                        case OpCodeName.Tx: line = text = Multiply(new[] { 1, 0, 0, 1, 0, -leading }, line); break;
                        case OpCodeName.QuoteSingle:
                        case OpCodeName.QuoteDouble:
                        case OpCodeName.Tj:
                        case OpCodeName.TJ:
                            // ' and " move to the next line before showing text, so their start is
                            // that new line.
                            if (op.OpCode.OpCodeName == OpCodeName.QuoteSingle || op.OpCode.OpCodeName == OpCodeName.QuoteDouble)
                                line = text = Multiply(new[] { 1, 0, 0, 1, 0, -leading }, line);
                            // Text matrix times CTM gives the start in page space, its translation
                            // part (indices 4 and 5) being the point. Shown glyphs don't advance
                            // the text matrix, so a second Tj on a line is judged by the line's
                            // last set position.
                            var start = Multiply(text, ctm);
                            // continue skips the Add below, dropping the operator together with
                            // the operands it holds.
                            if (inZone(start[4], start[5])) continue;
                            break;
                    }
                }
                // Everything else, BT/ET, fonts, colours and graphics, is kept unchanged.
                kept.Add(item);
            }
            return kept;
        }

        /// <summary>
        /// Product of two affine matrices with m applied first. Example: translate (10, 20) times
        /// scale 2 gives [2 0 0 2 20 40].
        /// </summary>
        private static double[] Multiply(double[] m, double[] n) => new[]
        {
            m[0] * n[0] + m[1] * n[2], m[0] * n[1] + m[1] * n[3],
            m[2] * n[0] + m[3] * n[2], m[2] * n[1] + m[3] * n[3],
            m[4] * n[0] + m[5] * n[2] + n[4], m[4] * n[1] + m[5] * n[3] + n[5]
        };

        public void RepositionAddress(string path, List<string> lines, bool clearWatchZone,
            float whiteZoneX, float whiteZoneY, float whiteZoneWidth, float whiteZoneHeight,
            float watchZoneX, float watchZoneY, float watchZoneWidth, float watchZoneHeight,
            float mustZoneX, float mustZoneY, float mustZoneWidth, float mustZoneHeight, bool isAddressLocked)
        {
            // A locked address or a null list draws nothing; an empty list still whites out the
            // zones.
            if (isAddressLocked || lines == null) return;
            Draw(path, 1, g =>
            {
                // Order matters: the watch zone and white zone are painted over first, then the
                // lines are written on top in Courier, shrunk by WriteLines to fit the must zone.
                if (clearWatchZone) White(g, watchZoneX, watchZoneY, watchZoneWidth, watchZoneHeight);
                White(g, whiteZoneX, whiteZoneY, whiteZoneWidth, whiteZoneHeight);
                WriteLines(g, lines, "Courier", Rect(mustZoneX, mustZoneY, mustZoneWidth, mustZoneHeight));
            });
        }

        /// <summary>
        /// Pdf.AddBlank clamps the position, so 0 inserts first and a number past the end appends;
        /// the new page copies its neighbour's size.
        /// </summary>
        public void AddBlankPage(string path, int page) => Edit(path, d => AddBlank(d, page));

        public void AddDataMatrixToPdf(string path, string text, string hrid, float x, float y, float width, float height, int size) =>
            Draw(path, 1, g =>
            {
                var box = Rect(x, y, width, height);
                // A white box behind the code keeps underlying content from mixing with its
                // modules.
                g.DrawRectangle(XBrushes.White, box);
                DrawDataMatrix(g, text, box);
                // The readable id goes 1 pt below the box's bottom edge; a size of 0 or less falls
                // back to 6 pt.
                if (!string.IsNullOrEmpty(hrid))
                    g.DrawString(hrid, new XFont("Arial", size > 0 ? size : 6), XBrushes.Black, new XRect(box.X, box.Bottom + 1, 0, 0), XStringFormats.TopLeft);
            });

        /// <summary>
        /// Unlike the Data Matrix, no white box is drawn behind the QR code.
        /// </summary>
        public void AddQRCodeToPdf(string path, string text, float x, float y, float width, float height) =>
            Draw(path, 1, g => DrawQRCode(g, text, Rect(x, y, width, height)));

        public void AddDocumentIntegrityBarcode(string path, bool isSimplex, bool hasDre, string urn, int sheets,
            float barcodeX, float barcodeY, float barcodeWidth, float barcodeHeight,
            float whiteZoneX, float whiteZoneY, float whiteZoneWidth, float whiteZoneHeight, float hridX, float hridY) =>
            Edit(path, d =>
            {
                // Sheet fronts are every page simplex and every other page duplex; the loop stops
                // at the last page or after sheets sheets. Example: duplex, 5 pages, sheets 3
                // stamps pages 1, 3 and 5.
                for (int index = 0, sheet = 1; index < d.PageCount && sheet <= sheets; index += isSimplex ? 1 : 2, sheet++)
                    using (var g = XGraphics.FromPdfPage(d.Pages[index]))
                    {
                        White(g, whiteZoneX, whiteZoneY, whiteZoneWidth, whiteZoneHeight);
                        // hasDre becomes 1 or 0 as the fourth field; ReadUrn later keeps only the
                        // part before the first '|'.
                        DrawDataMatrix(g, $"{urn}|{sheet}|{sheets}|{(hasDre ? 1 : 0)}", Rect(barcodeX, barcodeY, barcodeWidth, barcodeHeight));
                        // The readable line reads like "urn 2/3", in 6 pt Arial at the HRID point.
                        g.DrawString($"{urn} {sheet}/{sheets}", new XFont("Arial", 6), XBrushes.Black, new XRect(Pt(hridX), Pt(hridY), 0, 0), XStringFormats.TopLeft);
                    }
            });
    }
}
