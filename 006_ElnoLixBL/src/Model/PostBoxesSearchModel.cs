/*
 * Carries paging, search and sort input for a post box listing. It also turns displayed column
 * names into the property names or dotted paths used for sorting.
 */
namespace ElnoLix.BL.Model
{
    public class PostBoxesSearchModel
    {
        #region Properties  

        public int draw { get; set; }
        public int start { get; set; }
        public int length { get; set; }
        public string SearchBy { get; set; }
        public string SortBy { get; set; }
        /// <summary>
        /// Direction is a bool, so only two sort orders can be expressed.
        /// </summary>
        public bool SortDir { get; set; }
        

        /// <summary>
        /// when column header have different name to data
        /// </summary>
        public string SortByFormatted
        {
            get
            {
                // Matching is exact and case-sensitive. Any name not listed, including null, is
                // returned unchanged. For example, "Organisation" becomes
                // "UserProfile.Organization.AccountNumber", while "Reference" passes through as it
                // is.
                switch (SortBy)
                {
                    case "Submitted":
                        return "CreatedDate";
                    case "Updated":
                        return "UpdatedDate";
                    // Most ...Str columns just lose the suffix. DeletedStr is the exception and
                    // maps to IsDeleted.
                    case "splitTypeStr":
                        return "splitType";
                    case "colorTypeStr":
                        return "colorType";
                    case "sideTypeStr":
                        return "sideType";
                    case "deliveryTypeStr":
                        return "deliveryType";
                    // The two dotted results name members reached through UserProfile, not members
                    // of the row itself.
                    case "UserEmail":
                        return "UserProfile.Email";
                    case "Organisation":
                        return "UserProfile.Organization.AccountNumber";
                    case "DeletedStr":
                        return "IsDeleted";
                    case "AllowProcessAttachmentsStr":
                        return "AllowProcessAttachments";
                    case "ShowPreviewStr":
                        return "ShowPreview";
                    default:
                        return SortBy;
                }
            }
        }
        #endregion
    }

}
