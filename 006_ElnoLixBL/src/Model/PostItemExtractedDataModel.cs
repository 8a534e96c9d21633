/*
 * Holds one named value extracted from a page of a post item. It can link to a data item and keeps
 * both the keys and the model or entity objects, plus BaseModel fields.
 */
using ElnoLix.DL.Entities;

namespace ElnoLix.BL.Model
{
    public class PostItemExtractedDataModel : BaseModel
    {
        public int? PostItemId { get; set; }
        public PostItemModel PostItem { get; set; }
        public string FieldName { get; set; }
        public string Value { get; set; }
        public int PageNumber { get; set; }
        public int? DataItemId { get; set; }
        public DataItem DataItem { get; set; }
    }
}
