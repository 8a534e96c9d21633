/*
 * Attachment source and posting choices, each with the same text in its Display and Description
 * labels.
 */
namespace ElnoLix.Utilities.Enums
{
    /// <summary>
    /// Values start at 1, so a default of 0 matches no action.
    /// </summary>
    public enum AttachmentActionTypes
    {
        [System.ComponentModel.DataAnnotations.Display(Name = "Upload File")]
        [System.ComponentModel.Description("Upload File")]
        UploadFile = 1,
        [System.ComponentModel.DataAnnotations.Display(Name = "Use Text")]
        [System.ComponentModel.Description("Use Text")]
        UseText = 2,
        /// <summary>
        /// PostAttachment and PostAttachmentList differ only by the word "list" in their labels, so
        /// posting a single item and posting a list stay distinct as values 3 and 4.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Post attachment")]
        [System.ComponentModel.Description("Post attachment")]
        PostAttachment = 3,
        [System.ComponentModel.DataAnnotations.Display(Name = "Post attachment list")]
        [System.ComponentModel.Description("Post attachment list")]
        PostAttachmentList = 4
    }
}
