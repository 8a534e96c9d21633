using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using QRCoder;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using static ElnoLix.PDF.Pdf;

namespace ElnoLix.PDF
{
    /// <summary>
    /// Attachments, metadata, QR images and the page work of document splitting. Pages are
    /// 1-based; zone coordinates are millimetres from the top-left corner.
    /// </summary>
    public class TextSharpManipulator
    {
        static TextSharpManipulator() => UseFonts();

        public int GetPageCount(string path, out string message) => Pdf.PageCount(path, out message);

        /// <summary>Appends the attachment's pages to the source; insertBlankPage first pads an odd page count with a blank page.</summary>
        public void AddAttachment(string source, string attachment, bool insertBlankPage) =>
            Append(source, attachment, insertBlankPage && Pdf.PageCount(source) % 2 == 1, source);

        /// <summary>Sets a document information entry such as Title, Subject, Author or Keywords.</summary>
        public static void SetPdfMetadata(string path, string key, string value) =>
            Edit(path, d => d.Info.Elements.SetString("/" + key, value ?? string.Empty));

        /// <summary>PNG image of a QR code holding the content.</summary>
        public static byte[] GenerateBarcode(string content)
        {
            using (var generator = new QRCodeGenerator())
            using (var data = generator.CreateQrCode(content ?? string.Empty, QRCodeGenerator.ECCLevel.M))
                return new PngByteQRCode(data).GetGraphic(10);
        }

        /// <summary>
        /// The pages, among pageSize pages from the 0-based startIndex, whose zone holds the keyword;
        /// none when the window lies past the end.
        /// </summary>
        public IEnumerable<int> GenerateSplitByKeywordIntervals(string path, string keyword, float x, float y, float width, float height, int startIndex, int pageSize)
        {
            var pages = new List<int>();
            using (var document = UglyToad.PdfPig.PdfDocument.Open(path))
                for (int page = startIndex + 1; page <= Math.Min(startIndex + pageSize, document.NumberOfPages); page++)
                    if (ZoneText(document.GetPage(page), x, y, width, height).Contains(keyword))
                        pages.Add(page);
            return pages;
        }

        /// <summary>One PDF stream for each [start, end] pair of 1-based, inclusive page numbers.</summary>
        public MemoryStream[] SplitFileToStreams(string path, int[][] pageRanges)
        {
            using (var input = Open(path, PdfDocumentOpenMode.Import))
                return pageRanges.Select(range =>
                {
                    var stream = new MemoryStream();
                    using (var output = new PdfDocument())
                    {
                        for (int p = range[0]; p <= range[1]; p++) output.AddPage(Page(input, p));
                        output.Save(stream, false);
                    }
                    stream.Position = 0;
                    return stream;
                }).ToArray();
        }
    }
}
