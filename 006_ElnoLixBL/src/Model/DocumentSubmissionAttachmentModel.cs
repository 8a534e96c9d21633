/*
 * One attachment of a submission: its file name, position by OrderNumber and preflighted file
 * name.
 */
namespace ElnoLix.BL.Model
{
    public class DocumentSubmissionAttachmentModel
    {
        public string FileName { get; set; }
        public int OrderNumber { get; set; }
        public string PreflightedFileName { get; set; }
    }
}
