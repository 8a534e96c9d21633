/*
 * Describes one section of a split inbound item by start and end page and order number, with an
 * optional document type id, a document name and a sequence of document types.
 */
using System.Collections.Generic;
using ElnoLix.Utilities.Helper;

namespace ElnoLix.BL.Model
{
    public class InboundPostSplitItemModel
    {
        public int Id { get; set; }

        /// <summary>
        /// Returns null while Id is 0, its default; otherwise it applies StringHelper.Base64Encode
        /// to the decimal digits of Id, so Id 12 passes the text "12".
        /// </summary>
        public string EncodedId => this.Id == 0 ? null : StringHelper.Base64Encode(this.Id.ToString());
        public int? DocumentTypeId { get; set; }
        public int StartPage { get; set; }
        public int EndPage { get; set; }
        public int OrderNumber { get; set; }
        public string DocumentName { get; set; }
        public IEnumerable<InboundSplitDocumentTypeModel> DocumentTypes { get; set; }
    }

    public class InboundSplitDocumentTypeModel
    {
        public int? Id { get; set; }
        public string Name { get; set; }
    }
}
