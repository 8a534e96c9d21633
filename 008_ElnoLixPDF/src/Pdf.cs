/*
 * Helpers behind PdfManipulator. Each edit goes through Edit, which loads the whole file into
 * memory, runs the change and saves back to the same path, so no handle stays open on the file
 * being overwritten. Draw layers an XGraphics on one page through Edit, while ZoneText and InZone
 * turn top-down millimetre zones into PdfPig's bottom-up point space to pick words or letters.
 * Barcodes go through DrawModules, which paints a boolean module grid as black squares. PageCount
 * has a throwing form and a form that reports failure as -1 with the message.
 */
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using QRCoder;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UglyToad.PdfPig.Content;
using ZXing;
using ZXing.Datamatrix;

namespace ElnoLix.PDF
{
    /// <summary>
    /// Shared work of both manipulators: PDFsharp opens, edits and draws, PdfPig reads text.
    /// Coordinates come in millimetres from the top-left corner of the page.
    /// </summary>
    internal static class Pdf
    {
        /// <summary>Outside Windows PDFsharp finds no platform fonts: its built-in fail-safe fonts then draw the text.</summary>
        internal static void UseFonts()
        {
            // Only sets the fallback when no resolver is set, so a resolver configured elsewhere
            // in the process is kept.
            if (GlobalFontSettings.FontResolver == null && GlobalFontSettings.FallbackFontResolver == null)
                GlobalFontSettings.FallbackFontResolver = new PdfSharp.Snippets.Font.FailsafeFontResolver();
        }

        /// <summary>
        /// 72 points per inch over 25.4 mm per inch: 210 mm gives about 595.3 pt, the A4 width in
        /// points.
        /// </summary>
        internal static double Pt(double mm) => mm * 72 / 25.4;

        /// <summary>
        /// Coordinates stay top-down, since XGraphics on a PDFsharp page also measures from the
        /// top-left corner; only the unit changes.
        /// </summary>
        internal static XRect Rect(double x, double y, double width, double height) => new XRect(Pt(x), Pt(y), Pt(width), Pt(height));

        /// <summary>
        /// Reads the file into memory first, so the document holds no handle on the file and Edit
        /// can save over the same path.
        /// </summary>
        internal static PdfDocument Open(string path, PdfDocumentOpenMode mode = PdfDocumentOpenMode.Modify) =>
            PdfReader.Open(new MemoryStream(File.ReadAllBytes(path)), mode);

        internal static void Edit(string path, Action<PdfDocument> edit)
        {
            using (var document = Open(path))
            {
                edit(document);
                // Saves to the path it was opened from; an exception inside edit skips the save
                // and leaves the file as it was.
                document.Save(path);
            }
        }

        internal static PdfPage Page(PdfDocument document, int page)
        {
            // Pages are 1-based: page 0 or one past the count throws this message instead of an
            // index error.
            if (page < 1 || page > document.PageCount)
                throw new InvalidOperationException($"Page {page} does not exist in a document of {document.PageCount} pages.");
            return document.Pages[page - 1];
        }

        /// <summary>
        /// Prepend puts the drawing before the existing content, so the page's own content paints
        /// over it; Append draws on top.
        /// </summary>
        internal static void Draw(string path, int page, Action<XGraphics> draw, bool underContent = false) =>
            Edit(path, d => { using (var g = XGraphics.FromPdfPage(Page(d, page), underContent ? XGraphicsPdfPageOptions.Prepend : XGraphicsPdfPageOptions.Append)) draw(g); });

        internal static void White(XGraphics g, double x, double y, double width, double height) => g.DrawRectangle(XBrushes.White, Rect(x, y, width, height));

        /// <summary>A PDF's pages as a form, or an image; formats PDFsharp can't import are redrawn as a 32-bit PNG first.</summary>
        internal static XImage Image(string path)
        {
            // TestPdfFile returns the PDF version, 0 for a non-PDF, so any PDF becomes a form
            // whose pages draw like an image.
            if (PdfReader.TestPdfFile(path) > 0) return XPdfForm.FromStream(new MemoryStream(File.ReadAllBytes(path)));
            try { return XImage.FromFile(path); }
            catch (InvalidOperationException)
            {
                // Copying into a new Bitmap gives a 32-bit image, which is re-encoded as PNG in
                // memory for PDFsharp.
                var png = new MemoryStream();
                using (var source = new System.Drawing.Bitmap(path))
                using (var copy = new System.Drawing.Bitmap(source)) copy.Save(png, System.Drawing.Imaging.ImageFormat.Png);
                return XImage.FromStream(png);
            }
        }

        internal static int PageCount(string path)
        {
            // Import mode is enough to count pages.
            using (var document = Open(path, PdfDocumentOpenMode.Import))
                return document.PageCount;
        }

        internal static int PageCount(string path, out string message)
        {
            message = string.Empty;
            // Any exception, such as a missing or unreadable file, gives -1 and its message
            // instead of propagating.
            try { return PageCount(path); }
            catch (Exception ex) { message = ex.Message; return -1; }
        }

        /// <summary>Appends the source's pages (after a blank page when asked) to the target and saves to output.</summary>
        internal static void Append(string target, string source, bool blankFirst, string output)
        {
            using (var document = Open(target))
            using (var attachment = Open(source, PdfDocumentOpenMode.Import))
            {
                // The blank page goes at the end of the target before the source's pages, so the
                // attachment starts on a fresh page of the last page's size.
                if (blankFirst) AddBlank(document, document.PageCount + 1);
                foreach (var page in attachment.Pages) document.AddPage(page);
                // Output may be the target or the source path; both were read into memory, so
                // either can be overwritten.
                document.Save(output);
            }
        }

        internal static void AddBlank(PdfDocument document, int page)
        {
            // Clamps to a valid insert position: 0 or less inserts first, past count + 1 appends.
            // Example: with 3 pages, page 7 gives index 3, the end.
            var index = Math.Max(0, Math.Min(page - 1, document.PageCount));
            // The page before the insert point (the first page when inserting first) lends its
            // size; an empty document keeps PDFsharp's default size.
            var like = document.PageCount > 0 ? document.Pages[Math.Max(0, index - 1)] : null;
            var blank = document.InsertPage(index);
            if (like != null) { blank.Width = like.Width; blank.Height = like.Height; }
        }

        internal static string ZoneText(string path, int page, double x, double y, double width, double height)
        {
            // Opens the file with PdfPig for this one call and reads the 1-based page.
            using (var document = UglyToad.PdfPig.PdfDocument.Open(path))
                return ZoneText(document.GetPage(page), x, y, width, height);
        }

        /// <summary>Words whose centre lies in the zone, grouped into lines by baseline, top line first.</summary>
        internal static string ZoneText(Page page, double x, double y, double width, double height)
        {
            // Sorted top line first (PDF y grows upward, so the larger baseline comes first), then
            // left to right.
            var words = InZone(page, page.GetWords(), w => w.BoundingBox, x, y, width, height)
                .OrderByDescending(w => w.Letters[0].StartBaseLine.Y).ThenBy(w => w.BoundingBox.Left);
            var lines = new List<List<Word>>();
            foreach (var word in words)
            {
                var line = lines.LastOrDefault();
                // A word joins the current line when its baseline is within half its height, at
                // least 2 pt, of the line's first word: 10 pt words at baselines 700 and 697 share
                // a line, 700 and 690 don't.
                if (line != null && Math.Abs(line[0].Letters[0].StartBaseLine.Y - word.Letters[0].StartBaseLine.Y) < Math.Max(2, word.BoundingBox.Height / 2))
                    line.Add(word);
                else
                    lines.Add(new List<Word> { word });
            }
            // Each line is re-sorted left to right because words with slightly different baselines
            // may arrive out of order; words join with a space, lines with a newline.
            return string.Join("\n", lines.Select(l => string.Join(" ", l.OrderBy(w => w.BoundingBox.Left).Select(w => w.Text))));
        }

        internal static IEnumerable<T> InZone<T>(Page page, IEnumerable<T> items, Func<T, UglyToad.PdfPig.Core.PdfRectangle> box, double x, double y, double width, double height)
        {
            // Turns the top-down millimetre zone into PDF space, where y runs up from the bottom:
            // the zone's top is page height minus y.
            double left = Pt(x), right = Pt(x + width), top = page.Height - Pt(y), bottom = page.Height - Pt(y + height);
            // Only the item's centre must lie inside, edges included, so a word partly outside the
            // zone still counts.
            return items.Where(i => { var c = box(i).Centroid; return c.X >= left && c.X <= right && c.Y >= bottom && c.Y <= top; });
        }

        /// <summary>Draws dark modules as squares from the top-left corner of the box, as large as fit.</summary>
        internal static void DrawModules(XGraphics g, Func<int, int, bool> dark, int columns, int rows, XRect box)
        {
            // Square modules of one size fit both directions, so a box wider than tall leaves room
            // at the right. Example: a 20 x 20 matrix in a 40 x 30 pt box gives 1.5 pt modules.
            var size = Math.Min(box.Width / columns, box.Height / rows);
            for (int row = 0; row < rows; row++)
                for (int column = 0; column < columns; column++)
                    if (dark(column, row)) g.DrawRectangle(XBrushes.Black, box.X + column * size, box.Y + row * size, size, size);
        }

        internal static void DrawDataMatrix(XGraphics g, string text, XRect box)
        {
            // BitMatrix indexes [x, y], column then row, matching the dark(column, row) callback.
            var matrix = new DataMatrixWriter().encode(text, BarcodeFormat.DATA_MATRIX, 0, 0);
            DrawModules(g, (c, r) => matrix[c, r], matrix.Width, matrix.Height, box);
        }

        internal static void DrawQRCode(XGraphics g, string text, XRect box)
        {
            // QRCoder's ModuleMatrix is a list of rows, hence [r][c]; the symbol is square, so its
            // row count serves as both sizes, and null text encodes the empty string.
            using (var generator = new QRCodeGenerator())
            using (var data = generator.CreateQrCode(text ?? string.Empty, QRCodeGenerator.ECCLevel.M))
                DrawModules(g, (c, r) => data.ModuleMatrix[r][c], data.ModuleMatrix.Count, data.ModuleMatrix.Count, box);
        }

        /// <summary>Writes the lines top-down from the box's corner, shrinking the font until they fit.</summary>
        internal static void WriteLines(XGraphics g, IList<string> lines, string family, XRect box, double size = 10)
        {
            var font = new XFont(family, size);
            // Shrinks in 0.5 pt steps while the lines are too tall together or any is too wide,
            // stopping at 5 pt even if they still don't fit.
            while (size > 5 && (lines.Count * font.GetHeight() > box.Height || lines.Any(l => g.MeasureString(l, font).Width > box.Width)))
                font = new XFont(family, size -= 0.5);
            // Each line sits one font height below the previous, anchored top-left at a zero-size
            // rectangle.
            for (int i = 0; i < lines.Count; i++)
                g.DrawString(lines[i], font, XBrushes.Black, new XRect(box.X, box.Y + i * font.GetHeight(), 0, 0), XStringFormats.TopLeft);
        }
    }
}
