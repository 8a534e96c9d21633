/*
 * Scans a Word document's text for {#name#} markers and turns each distinct name into a merge
 * placeholder that carries the value to insert. Values come either from an XML node or from a
 * worksheet: whichever constructor was used sets _xml or _sheet, and every dispatcher checks _xml
 * first. Names without the insert prefix become text placeholders, and prefixed names are routed
 * by their declared type to image or QR code builders. A missing value falls back to a text
 * placeholder holding one empty string, while malformed image or QR data throws. Generated QR code
 * bytes are kept in a static cache that all instances share.
 */
using Aspose.Cells;
using Aspose.Words;
using ElnoLix.BL.Model;
using ElnoLix.BL.Model.Contracts;
using ElnoLix.PDF;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace ElnoLix.BL.Factories
{
    public partial class MergePlaceholderFactory
    {
        #region fields and const
        /// <summary>
        /// Lazy match, so each {#...#} pair is taken on its own: "{#A#} x {#B#}" gives two matches,
        /// not one spanning both.
        /// </summary>
        private static readonly string PATTERN = "{#(.+?)#}";
        /// <summary>
        /// Names that start with this prefix are inserts whose kind comes from a type value; all
        /// other names are plain text.
        /// </summary>
        private static readonly string PLACEHOLDER_ELNOLIX_INSERT = "pw-insert";

        /// <summary>
        /// Shared across every instance and call and keyed by content, so equal content reuses one
        /// generated byte array; the shown code only adds entries.
        /// </summary>
        private static Dictionary<string,byte[]> CACHED_QR_CODES = new Dictionary<string,byte[]>();
        private static Dictionary<string, byte[]> CACHED_IMAGES = new Dictionary<string, byte[]>();

        private readonly Document _wdoc;
        /// <summary>
        /// Set only by the XML constructor. When it is present, the XML lookups are used everywhere
        /// and names containing spaces are skipped.
        /// </summary>
        private readonly XmlNode _xml;
        /// <summary>
        /// Set only by the sheet constructor and consulted only when _xml is null.
        /// </summary>
        private readonly Worksheet _sheet;
        private readonly int? _sheetRow;

        #endregion

        #region ctors

        /// <summary>
        /// Values are read from children of this node, located by using each placeholder name
        /// directly as an XPath expression.
        /// </summary>
        public MergePlaceholderFactory(Document wdoc, XmlNode xml)
        {
            _wdoc = wdoc;
            _xml = xml;
        }

        /// <summary>
        /// _xml stays null here, so every lookup goes to the worksheet.
        /// </summary>
        public MergePlaceholderFactory(Document wdoc, Worksheet sheet, int sheetRow)
        {
            _wdoc = wdoc;
            _sheet = sheet;
            _sheetRow = sheetRow;
        }



        #endregion

        #region Public methods

        /// <summary>
        /// Returns one placeholder per distinct name; the order comes from a HashSet and is not
        /// guaranteed to follow the document. Null results are dropped before the list is returned.
        /// </summary>
        public IList<IMergePlaceholder> GetPlaceholders()
        {
            var placeholders = new List<IMergePlaceholder>();

            foreach(var pName in GetUniquePlaceholderNames())
            {
                var ph = GetPlaceholderByType(pName);
                if (ph != null)
                    placeholders.Add(ph);
            }

            return placeholders;
        }

        /// <summary>
        /// Example: "Title" has no prefix and goes to the text lookup. "pw-insert-logo" with type
        /// "image" goes to the image builder. A prefixed name with no type found becomes empty
        /// text. Any other type string, compared case-sensitively, throws.
        /// </summary>
        private IMergePlaceholder GetPlaceholderByType(string placeholderName)
        {
            if (!placeholderName.StartsWith(PLACEHOLDER_ELNOLIX_INSERT))
                return GetPlaceholderText(placeholderName);
                
            string type = GetPlaceholderType(placeholderName);
            if (type == null)
                return new MergeTextPlaceholder(placeholderName, new List<string> { "" });

            switch (type)
            {
                case "image":
                    return GetPlaceholderImage(placeholderName);
                case "qr":
                    return GetQRCodePlaceholder(placeholderName);
                default:
                    throw new Exception($"Placeholder error for {placeholderName}: Unknown insert type found '{type}'.");
            }
        }

        /// <summary>
        /// Returns null when neither source is set, which the caller treats as an empty text value.
        /// </summary>
        private string GetPlaceholderType(string placeholderName)
        {
            if (_xml != null)
            {
                return GetPlaceholderTypeXML(placeholderName);
            }
            else if (_sheet != null)
            {
                return GetPlaceholderTypeExcel(placeholderName);
            }

            return null;
        }

        /// <summary>
        /// Each builder picks the XML or sheet reader and replaces a null result with a text
        /// placeholder holding a single empty string, so an unmatched name merges as blank text.
        /// </summary>
        private IMergePlaceholder GetPlaceholderText(string placeholderName)
        {
            IMergePlaceholder ph = null;
            if (_xml != null)
            {
                ph = GetTextPlaceholderXML(placeholderName);
            }
            else if (_sheet != null)
            {
                ph = GetTextPlaceholderExcel(placeholderName);
            }

            if (ph == null)
                return new MergeTextPlaceholder(placeholderName, new List<string> { "" });

            return ph;
        }

        /// <summary>
        /// A null from the reader, such as a missing node or a sheet value with fewer than two
        /// fields, becomes empty text rather than an image.
        /// </summary>
        private IMergePlaceholder GetPlaceholderImage(string placeholderName)
        {
            IMergePlaceholder ph = null;
            if (_xml != null)
            {
                ph = GetImagePlaceholderXML(placeholderName);
            }
            else if (_sheet != null)
            {
                ph = GetImagePlaceholderExcel(placeholderName);
            }

            if (ph == null)
                return new MergeTextPlaceholder(placeholderName, new List<string> { "" });

            return ph;
        }

        private IMergePlaceholder GetQRCodePlaceholder(string placeholderName)
        {
            IMergePlaceholder ph = null;
            if (_xml != null)
            {
                ph = GetQRCodePlaceholderXML(placeholderName);
            }
            else if (_sheet != null)
            {
                ph = GetQRCodePlaceholderExcel(placeholderName);
            }

            if (ph == null)
                return new MergeTextPlaceholder(placeholderName, new List<string> { "" });

            return ph;
        }
        #endregion

        #region Private XML
        /// <summary>
        /// Reads the child element "type" under the node selected by the name, so
        /// &lt;pw-insert-logo&gt;&lt;type&gt;image&lt;/type&gt;&lt;/pw-insert-logo&gt; gives
        /// "image". A missing node or child gives null.
        /// </summary>
        private string GetPlaceholderTypeXML(string placeholderName)
        {
            if (_xml == null)
                return null;

            XmlNode prop = _xml.SelectSingleNode(placeholderName);

            if (prop == null)
                return null;

            // Check properties type
            XmlNode typeProp = prop.SelectSingleNode("type");

            if (typeProp == null)
                return null;

            return typeProp.InnerText;
        }

        private MergeTextPlaceholder GetTextPlaceholderXML(string placeholderName)
        {
            if (_xml == null)
                return null;

            // Every node matching the name contributes its inner text, so repeated elements give a
            // multi-valued placeholder; for example, two <Line> children give two strings.
            XmlNodeList props = _xml.SelectNodes(placeholderName);

            if (props == null || props.Count < 1)
                return null;

            var texts = props.Cast<XmlNode>().Select(n => n.InnerText);

            if (texts == null || texts.Count() < 1)
                return null;

            return new MergeTextPlaceholder(placeholderName, texts);
        }
        private MergeImagePlaceholder GetImagePlaceholderXML(string placeholderName)
        {
            if (_xml == null)
                return null;

            XmlNode prop = _xml.SelectSingleNode(placeholderName);

            if (prop == null)
                return null;

            // A missing node yields null, but a node that is found with blank or absent content is
            // an error.
            string content = prop.SelectSingleNode("content")?.InnerText;

            if (string.IsNullOrWhiteSpace(content))
            {
                throw new Exception($"Placeholder error for {placeholderName}: Image content is empty or whitespace.");
            }

            // Width and height are optional: absent or blank elements parse to 0, and other
            // non-integer text throws with the property named.
            string widthStr = prop.SelectSingleNode("width")?.InnerText;
            string heightStr = prop.SelectSingleNode("height")?.InnerText;

            int width = 0;
            int height = 0;

            try
            {
                width = ParseNumberOrWhitespace(widthStr);
            }
            catch
            {
                throw new Exception($"Placeholder error for {placeholderName}. Invalid value '{widthStr}' for property 'width'.");
            }
            try
            {
                height = ParseNumberOrWhitespace(heightStr);
            }
            catch
            {
                throw new Exception($"Placeholder error for {placeholderName}. Invalid value '{heightStr}' for property 'height'.");
            }

            return new MergeImagePlaceholder(placeholderName, content, width, height);
        }

        private MergeQRCodePlaceholder GetQRCodePlaceholderXML(string placeholderName)
        {
            if (_xml == null)
                return null;

            XmlNode prop = _xml.SelectSingleNode(placeholderName);

            if (prop == null)
                return null;

            string content = prop.SelectSingleNode("content")?.InnerText;

            if (string.IsNullOrWhiteSpace(content))
            {
                throw new Exception($"Placeholder error for {placeholderName}: QR Code content is empty or whitespace.");
            }

            string widthStr = prop.SelectSingleNode("width")?.InnerText;
            string heightStr = prop.SelectSingleNode("height")?.InnerText;

            int width = 0;
            int height = 0;

            try
            {
                width = ParseNumberOrWhitespace(widthStr);
            }
            catch
            {
                throw new Exception($"Placeholder error for {placeholderName}. Invalid value '{widthStr}' for property 'width'.");
            }
            try
            {
                height = ParseNumberOrWhitespace(heightStr);
            }
            catch
            {
                throw new Exception($"Placeholder error for {placeholderName}. Invalid value '{heightStr}' for property 'height'.");
            }


            // A QR code needs at least one non-zero dimension, whereas an image may have both at
            // 0.
            if (height == 0 && width == 0)
            {
                throw new Exception($"Placeholder error for {placeholderName}. QR code Merge insert needs 'height' or 'width' specified.");
            }


            byte[] data;

            // Equal content in another placeholder or a later document reuses the stored bytes
            // instead of calling the generator again.
            if(CACHED_QR_CODES.ContainsKey(content))
            {
                data = CACHED_QR_CODES[content];
            }
            else
            {
                data = TextSharpManipulator.GenerateBarcode(content);
                CACHED_QR_CODES.Add(content, data);
            }

            return new MergeQRCodePlaceholder(placeholderName, content, data, width, height);
        }
        #endregion

        #region Private Excel
        

        /// <summary>
        /// Finds the cell whose whole value equals the placeholder name and returns its column;
        /// with no match, the null-conditional access gives null.
        /// </summary>
        private int? GetSheetColumn(string placeholderName)
        {
            if (_sheet == null)
                return null;

            Cell cell = (Cell)_sheet.Cells.Find(placeholderName, null, new FindOptions()
            {
                LookInType = LookInType.Values,
                LookAtType = LookAtType.EntireContent
            });

            int? column = cell?.Column;

            if (!column.HasValue)
                return null;

            return column.Value;
        }

        /// <summary>
        /// Sheet values are comma-separated as type,content,width,height, and the first field is
        /// the type, so "qr,ABC123,120" gives "qr".
        /// </summary>
        private string GetPlaceholderTypeExcel(string placeholderName)
        {
            if (_sheet == null)
                return null;

            string value = GetSheetValue(placeholderName);

            if (value == null)
                return null;

            string[] parts = value.Split(',');

            if (parts.Length < 1)
                return null;

            return parts[0];
        }

        /// <summary>
        /// The whole sheet value, commas included, becomes the single text value.
        /// </summary>
        private MergeTextPlaceholder GetTextPlaceholderExcel(string placeholderName)
        {
            string value = GetSheetValue(placeholderName);

            if (value == null)
                return null;

            return new MergeTextPlaceholder(placeholderName, new List<string>() { value });
        }

        private MergeImagePlaceholder GetImagePlaceholderExcel(string placeholderName)
        {
            string value = GetSheetValue(placeholderName);

            if (value == null)
                return null;

            // At least type and content are required; with fewer than two fields null is returned
            // and the caller substitutes empty text. Content is the second field, so it cannot
            // itself contain a comma.
            string[] parts = value.Split(',');

            if (parts.Length < 2)
                return null;

            string content = parts[1];

            if (string.IsNullOrWhiteSpace(content))
            {
                throw new Exception($"Placeholder error for {placeholderName}: Image content is empty or whitespace.");
            }

            int width = 0;
            int height = 0;

            try
            {
                // Missing or blank trailing fields default to 0. "image,logo.png" gives width 0
                // and height 0, while "image,logo.png,,80" gives width 0 and height 80.
                width = parts.Length > 2 ? ParseNumberOrWhitespace(parts[2]) : 0;
            }
            catch
            {
                throw new Exception($"Placeholder error for {placeholderName}. Invalid value '{parts[2]}' for property 'width'.");
            }


            try
            {
                height = parts.Length > 3 ? ParseNumberOrWhitespace(parts[3]) : 0;
            }
            catch
            {
                throw new Exception($"Placeholder error for {placeholderName}. Invalid value '{parts[3]}' for property 'height'.");
            }

            return new MergeImagePlaceholder(placeholderName, content, width, height);
        }

        private MergeQRCodePlaceholder GetQRCodePlaceholderExcel(string placeholderName)
        {
            string value = GetSheetValue(placeholderName);

            if (value == null)
                return null;

            // Uses the same field layout as the image reader: type, content, width, height.
            string[] parts = value.Split(',');

            if (parts.Length < 2)
                return null;

            string content = parts[1];

            if (string.IsNullOrWhiteSpace(content))
            {
                throw new Exception($"Placeholder error for {placeholderName}: QR Code content is empty or whitespace.");
            }

            int width = 0;
            int height = 0;

            try
            {
                width = parts.Length > 2 ? ParseNumberOrWhitespace(parts[2]) : 0;
            }
            catch
            {
                throw new Exception($"Placeholder error for {placeholderName}. Invalid value '{parts[2]}' for property 'width'.");
            }

            try
            {
                height = parts.Length > 3 ? ParseNumberOrWhitespace(parts[3]) : 0;
            }
            catch
            {
                throw new Exception($"Placeholder error for {placeholderName}. Invalid value '{parts[3]}' for property 'height'.");
            }


            // Example: "qr,ABC123" leaves both dimensions at 0 and throws, while "qr,ABC123,,50"
            // passes with height 50.
            if (width == 0 && height == 0)
            {
                throw new Exception($"Placeholder error for {placeholderName}. QR code Merge insert needs 'height' or 'width' specified.");
            }


            byte[] data;

            // The cache is shared with the XML path, so equal content from either source reuses
            // one byte array.
            if (CACHED_QR_CODES.ContainsKey(content))
            {
                data = CACHED_QR_CODES[content];
            }
            else
            {
                data = TextSharpManipulator.GenerateBarcode(content);
                CACHED_QR_CODES.Add(content, data);
            }

            return new MergeQRCodePlaceholder(placeholderName, content, data, width, height);
        }
        #endregion

        private IEnumerable<string> GetUniquePlaceholderNames()
        {
            // Each match is the full marker, such as "{#Name#}", which GetPlaceholderName later
            // strips to "Name".
            var matches = Regex.Matches(_wdoc.GetText(), PATTERN);

            var names = new HashSet<string>();

            foreach (var mx in matches)
            {
                if (mx == null)
                    continue;

                string pName = GetPlaceholderName(mx.ToString());

                // This is XML-based Merge, don't find any placehodlers with a space
                if (_xml != null && pName.Contains(" "))
                    continue;

                // A name used several times in the document yields only one placeholder.
                if (names.Contains(pName))
                    continue;

                names.Add(pName);
            }

            return names;
        }


        /// <summary>
        /// Removes every "{#" and "#}" occurrence, so "{#pw-insert-logo#}" becomes
        /// "pw-insert-logo".
        /// </summary>
        private string GetPlaceholderName(string placeholder)
        {
            return placeholder.Replace("{#", "").Replace("#}", "");
        }

        /// <summary>
        /// Blank or null input means 0. Anything else goes through int.Parse, which accepts
        /// surrounding spaces and a sign but throws on other text or out-of-range values; callers
        /// turn that into a message naming the property.
        /// </summary>
        private int ParseNumberOrWhitespace(string numberStr)
        {
            if (string.IsNullOrWhiteSpace(numberStr))
                return 0;

            return int.Parse(numberStr);
        }
    }
}
