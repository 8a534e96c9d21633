namespace ElnoLix.BL.Model
{
    // Simple data structure for mapping the item and the status. Due to errors in creating a post item.
    public class PostItemStatusModel
    {
        /// <summary>
        /// Starts with the None error code and empty text, so HasError is false until an error is
        /// set.
        /// </summary>
        public PostItemStatusModel()
        {
            Error = new PostItemError { ErrorCode = (int)Enums.PostItemErrors.None, ErrorDescription = string.Empty };
        }

        public PostItemModel ItemModel { get; set; }

        public PostItemError Error { get; set; }

        /// <summary>
        /// Throws if Error is set to null, since Error is read without a check.
        /// </summary>
        public bool HasError
        {
            get { return Error.ErrorCode != (int)Enums.PostItemErrors.None; }
        }
    }

    // Represents an error on the post item. It has the related code and reason on why that error happens.
    public class PostItemError
    {
        public string ErrorDescription { get; set; }

        public int ErrorCode { get; set; }
    }
}
