// Stands in for Aspose.Words (a paid library that is not used): the document, its range find-and-replace with a
// replacing callback, runs and the builder's image insert, for the members the mail merge calls. A .docx is read,
// changed and written with DocumentFormat.OpenXml.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Aspose.Words.Replacing;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using A = DocumentFormat.OpenXml.Drawing;
using PIC = DocumentFormat.OpenXml.Drawing.Pictures;

namespace Aspose.Words
{
    public static class ControlChar
    {
        public const string LineBreak = "\v";
        public const string ParagraphBreak = "\r";
        public const string Tab = "\t";
    }

    public enum NodeType { Any, Document, Paragraph, Run }

    /// <summary>A node wraps one OpenXml element of the document.</summary>
    public class Node
    {
        private readonly Document document;
        internal readonly OpenXmlElement Element;

        internal Node(Document document, OpenXmlElement element)
        {
            this.document = document;
            Element = element;
        }

        public Document Document => document ?? (Document)this;
        /// <summary>
        /// Any element other than a document, paragraph or run reports Any in this stub, where
        /// Aspose.Words gives each node its own type, such as Body or Table.
        /// </summary>
        public virtual NodeType NodeType => NodeType.Any;
        /// <summary>
        /// ParentNode and NextSibling wrap the element in a new object on each call, so two
        /// wrappers of one element are never the same reference, unlike Aspose.Words, where a node
        /// is one object.
        /// </summary>
        public CompositeNode ParentNode => Element.Parent == null ? null : new CompositeNode(Document, Element.Parent);
        public Node NextSibling => Wrap(Document, Element.NextSibling());

        public virtual string GetText() => TextOf(Element);

        public void Remove() => Element.Remove();

        public Node Clone(bool isCloneChildren) => Wrap(Document, Element.CloneNode(isCloneChildren));

        internal static Node Wrap(Document document, OpenXmlElement element)
        {
            if (element == null) return null;
            if (element is W.Run) return new Run(document, element);
            if (element is W.Paragraph) return new Paragraph(document, element);
            return new CompositeNode(document, element);
        }

        /// <summary>Text as the callers see it: a paragraph ends with "\r", a line break is "\v", a tab "\t".</summary>
        internal static string TextOf(OpenXmlElement e)
        {
            switch (e)
            {
                case W.Text t: return t.Text;
                case W.Break _: return ControlChar.LineBreak;
                case W.CarriageReturn _: return ControlChar.LineBreak;
                case W.TabChar _: return ControlChar.Tab;
                case W.Paragraph p: return string.Concat(p.ChildElements.Select(TextOf)) + ControlChar.ParagraphBreak;
                case W.Run r: return string.Concat(r.ChildElements.Where(c => c is W.Text || c is W.Break || c is W.CarriageReturn || c is W.TabChar).Select(TextOf));
                default: return string.Concat(e.ChildElements.Select(TextOf));
            }
        }
    }

    public class CompositeNode : Node
    {
        internal CompositeNode(Document document, OpenXmlElement element) : base(document, element) { }

        /// <summary>
        /// A null refChild throws here, where Aspose.Words inserts the new child first among the
        /// children.
        /// </summary>
        public Node InsertAfter(Node newChild, Node refChild)
        {
            Element.InsertAfter(newChild.Element, refChild.Element);
            return newChild;
        }
    }

    public class Paragraph : CompositeNode
    {
        internal Paragraph(Document document, OpenXmlElement element) : base(document, element) { }
        public override NodeType NodeType => NodeType.Paragraph;
    }

    public class Run : Node
    {
        internal Run(Document document, OpenXmlElement element) : base(document, element) { }

        public override NodeType NodeType => NodeType.Run;

        /// <summary>Setting the text keeps the run's formatting and writes "\v" and "\t" as a break and a tab.</summary>
        public string Text
        {
            get => GetText();
            set
            {
                foreach (var old in Element.ChildElements.Where(c => c is W.Text || c is W.Break || c is W.CarriageReturn || c is W.TabChar).ToList())
                    old.Remove();
                foreach (var piece in Regex.Split(value ?? "", "([\v\t])"))
                {
                    if (piece == ControlChar.LineBreak) Element.AppendChild(new W.Break());
                    else if (piece == ControlChar.Tab) Element.AppendChild(new W.TabChar());
                    else if (piece.Length > 0) Element.AppendChild(new W.Text(piece) { Space = SpaceProcessingModeValues.Preserve });
                }
            }
        }
    }

    /// <summary>A Word document (.docx) held in memory.</summary>
    public class Document : CompositeNode
    {
        private readonly MemoryStream stream = new MemoryStream();
        internal readonly WordprocessingDocument Package;

        /// <summary>
        /// Only a .docx (an OpenXml package) opens in this stub; Aspose.Words also reads formats
        /// such as .doc and .rtf.
        /// </summary>
        public Document(string fileName) : this(File.ReadAllBytes(fileName)) { }

        public Document(Stream stream) : this(ReadAll(stream)) { }

        private Document(byte[] content) : this(Open(content, out var package), package) { }

        private Document(MemoryStream stream, WordprocessingDocument package) : base(null, package.MainDocumentPart.Document)
        {
            this.stream = stream;
            Package = package;
        }

        public override NodeType NodeType => NodeType.Document;

        public Range Range => new Range(this);

        /// <summary>The body, then the headers and the footers.</summary>
        internal IEnumerable<OpenXmlPart> Parts =>
            new OpenXmlPart[] { Package.MainDocumentPart }
                .Concat(Package.MainDocumentPart.HeaderParts)
                .Concat(Package.MainDocumentPart.FooterParts);

        internal IEnumerable<W.Paragraph> Paragraphs => Parts.SelectMany(p => p.RootElement.Descendants<W.Paragraph>());

        public override string GetText() => string.Concat(Paragraphs.Select(p => TextOf(p)));

        /// <summary>
        /// The file is always written as .docx whatever its extension, where Aspose.Words picks the
        /// save format from the extension.
        /// </summary>
        public void Save(string fileName)
        {
            using (var file = File.Create(fileName))
                Save(file);
        }

        public void Save(Stream output)
        {
            foreach (var part in Parts)
                part.RootElement.Save();
            Package.Save();
            stream.Position = 0;
            stream.CopyTo(output);
        }

        private static MemoryStream Open(byte[] content, out WordprocessingDocument package)
        {
            var memory = new MemoryStream();
            memory.Write(content, 0, content.Length);
            memory.Position = 0;
            package = WordprocessingDocument.Open(memory, true);
            return memory;
        }

        private static byte[] ReadAll(Stream input)
        {
            using (var memory = new MemoryStream())
            {
                input.CopyTo(memory);
                return memory.ToArray();
            }
        }
    }

    /// <summary>The whole document's text, searched paragraph by paragraph.</summary>
    public class Range
    {
        private readonly Document document;

        internal Range(Document document)
        {
            this.document = document;
        }

        /// <summary>
        /// Replaces each occurrence of the text; a callback sees each match first and may replace it itself (Skip) or
        /// stop. Returns the number of replacements made here.
        /// </summary>
        public int Replace(string pattern, string replacement, FindReplaceOptions options)
        {
            // The pattern is matched literally, case-sensitively and only within one paragraph in
            // this stub, whereas Aspose.Words ignores case unless FindReplaceOptions.MatchCase is
            // set, an option this stub does not have.
            var regex = new Regex(Regex.Escape(pattern));
            int count = 0;
            foreach (var paragraph in document.Paragraphs.ToList())
            {
                int from = 0;
                while (true)
                {
                    var runs = RunsOf(paragraph);
                    var text = string.Concat(runs.Select(r => Node.TextOf(r)));
                    var match = from <= text.Length ? regex.Match(text, from) : Match.Empty;
                    if (!match.Success || match.Length == 0)
                        break;

                    int position = 0, offset = 0;
                    W.Run start = null;
                    foreach (var run in runs)
                    {
                        int length = Node.TextOf(run).Length;
                        if (match.Index < position + length) { start = run; offset = match.Index - position; break; }
                        position += length;
                    }

                    var args = new ReplacingArgs(new Run(document, start), offset, match, replacement);
                    var action = options?.ReplacingCallback?.Replacing(args) ?? ReplaceAction.Replace;
                    if (action == ReplaceAction.Stop)
                        return count;
                    if (action == ReplaceAction.Replace)
                    {
                        ReplaceText(runs, match.Index, match.Length, args.Replacement);
                        count++;
                    }

                    int newLength = string.Concat(RunsOf(paragraph).Select(r => Node.TextOf(r))).Length;
                    // Go on after the match, moved by what the replacement or the callback changed.
                    from = Math.Max(match.Index, match.Index + match.Length + newLength - text.Length);
                }
            }
            return count;
        }

        /// <summary>The runs of this paragraph, not those of paragraphs nested in it (text boxes).</summary>
        private static List<W.Run> RunsOf(W.Paragraph paragraph) =>
            paragraph.Descendants<W.Run>().Where(r => r.Ancestors<W.Paragraph>().First() == paragraph).ToList();

        private void ReplaceText(List<W.Run> runs, int index, int length, string replacement)
        {
            int position = 0;
            bool first = true;
            foreach (var element in runs)
            {
                var run = new Run(document, element);
                string text = run.Text;
                int runStart = position;
                position += text.Length;
                if (position <= index) continue;
                if (runStart >= index + length) break;
                int start = Math.Max(index - runStart, 0), end = Math.Min(index + length - runStart, text.Length);
                run.Text = text.Substring(0, start) + (first ? replacement : "") + text.Substring(end);
                first = false;
            }
        }
    }

    /// <summary>Inserts at the node it was moved to (before that node).</summary>
    public class DocumentBuilder
    {
        private readonly Document document;
        private OpenXmlElement position;

        /// <summary>
        /// The insert position stays null until MoveTo is called, so InsertImage fails before it;
        /// Aspose.Words starts its builder at the beginning of the document.
        /// </summary>
        public DocumentBuilder(Document document)
        {
            this.document = document;
        }

        public void MoveTo(Node node) => position = node.Element;

        /// <summary>
        /// Both InsertImage overloads return nothing in this stub, where Aspose.Words returns the
        /// inserted Shape.
        /// </summary>
        public void InsertImage(string fileName, double width, double height) => InsertImage(File.ReadAllBytes(fileName), width, height);

        /// <summary>
        /// Width and height are in points; where one is 0 or less it follows the image's proportions, where both
        /// are, the image's own size at 96 dpi is used.
        /// </summary>
        public void InsertImage(byte[] image, double width, double height)
        {
            ImagePartType type;
            int pixelWidth, pixelHeight;
            using (var bitmap = System.Drawing.Image.FromStream(new MemoryStream(image)))
            {
                pixelWidth = bitmap.Width;
                pixelHeight = bitmap.Height;
                var format = bitmap.RawFormat;
                type = format.Equals(System.Drawing.Imaging.ImageFormat.Jpeg) ? ImagePartType.Jpeg
                    : format.Equals(System.Drawing.Imaging.ImageFormat.Gif) ? ImagePartType.Gif
                    : format.Equals(System.Drawing.Imaging.ImageFormat.Bmp) ? ImagePartType.Bmp
                    : ImagePartType.Png;
            }
            if (width <= 0 && height <= 0) { width = pixelWidth * 0.75; height = pixelHeight * 0.75; }
            else if (width <= 0) width = height * pixelWidth / pixelHeight;
            else if (height <= 0) height = width * pixelHeight / pixelWidth;

            var root = position.Ancestors().Last();
            var part = document.Parts.First(p => p.RootElement == root);
            ImagePart imagePart;
            if (part is HeaderPart header) imagePart = header.AddImagePart(type);
            else if (part is FooterPart footer) imagePart = footer.AddImagePart(type);
            else imagePart = ((MainDocumentPart)part).AddImagePart(type);
            imagePart.FeedData(new MemoryStream(image));
            string relationshipId = part.GetIdOfPart(imagePart);

            long cx = (long)(width * 12700), cy = (long)(height * 12700);
            uint id = (uint)document.Parts.Sum(p => p.RootElement.Descendants<DW.DocProperties>().Count()) + 1;
            var drawing = new W.Drawing(new DW.Inline(
                new DW.Extent { Cx = cx, Cy = cy },
                new DW.DocProperties { Id = id, Name = "Picture " + id },
                new A.Graphic(new A.GraphicData(
                    new PIC.Picture(
                        new PIC.NonVisualPictureProperties(
                            new PIC.NonVisualDrawingProperties { Id = id, Name = "image" + id },
                            new PIC.NonVisualPictureDrawingProperties()),
                        new PIC.BlipFill(new A.Blip { Embed = relationshipId }, new A.Stretch(new A.FillRectangle())),
                        new PIC.ShapeProperties(
                            new A.Transform2D(new A.Offset { X = 0, Y = 0 }, new A.Extents { Cx = cx, Cy = cy }),
                            new A.PresetGeometry(new A.AdjustValueList()) { Preset = A.ShapeTypeValues.Rectangle })))
                { Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture" }))
            { DistanceFromTop = 0U, DistanceFromBottom = 0U, DistanceFromLeft = 0U, DistanceFromRight = 0U });
            position.InsertBeforeSelf(new W.Run(drawing));
        }
    }
}

namespace Aspose.Words.Replacing
{
    public enum ReplaceAction { Replace, Skip, Stop }

    public interface IReplacingCallback
    {
        ReplaceAction Replacing(ReplacingArgs args);
    }

    public class FindReplaceOptions
    {
        public IReplacingCallback ReplacingCallback { get; set; }
    }

    public class ReplacingArgs
    {
        internal ReplacingArgs(Node matchNode, int matchOffset, Match match, string replacement)
        {
            MatchNode = matchNode;
            MatchOffset = matchOffset;
            Match = match;
            Replacement = replacement;
        }

        /// <summary>The run where the match starts.</summary>
        public Node MatchNode { get; }

        /// <summary>Where the match starts inside MatchNode's text.</summary>
        public int MatchOffset { get; }

        public Match Match { get; }

        public string Replacement { get; set; }
    }
}
