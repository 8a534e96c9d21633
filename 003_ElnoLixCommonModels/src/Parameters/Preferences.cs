/*
 * Upload preferences sent by a client: batch and postbox ids, page count, print side and colour,
 * postage, split settings with a keyword and region, and a uniqueness hash.
 */
using ElnoLix.Utilities.Enums;
using System;

namespace ElnoLix.CommonModels.Parameters
{
    public class Preferences
    {
        /// <summary>
        /// Backing field for PostageType. Null means no explicit choice was stored, and then the
        /// getter falls back to IsFirstClass.
        /// </summary>
        private PostageTypes? postageType = null;

        public Guid BatchIdFromClient { get; set; }

        public string PostBoxId { get; set; }

        public string Email { get; set; }

        public int PageCount { get; set; }

        public int DocumentTypeId { get; set; }

        public bool IsSimplex { get; set; }

        /// <summary>
        /// IsSimplex and IsDuplex are independent flags, and nothing here stops both, or neither,
        /// from being true.
        /// </summary>
        public bool IsDuplex { get; set; }

        public bool IsFirstClass { get; set; }

        public bool IsSecondClass { get; set; }

        public bool IsPriority { get; set; }

        public bool IsEco { get; set; }

        public bool IsMono { get; set; }

        public bool IsColour { get; set; }

        public bool IsSplittedByPage { get; set; }

        public bool IsSplittedByKeyword { get; set; }

        public string Keyword { get; set; }

        public float? X { get; set; }

        public float? Y { get; set; }

        public float? Width { get; set; }

        public float? Height { get; set; }

        public int? UploadMethod { get; set; }

        public bool HasDRE { get; set; }

        public string UniquenessHash { get; set; }

        public bool IsEasyMailer { get; set; }

        public PostageTypes? PostageType
        {
            get
            {
                // Added for backwards compatibility
                if (!postageType.HasValue)
                {
                    // For example, with nothing stored and IsFirstClass false, this yields
                    // SecondClass. The getter therefore never returns null, and assigning null
                    // brings this fallback back.
                    return IsFirstClass ? PostageTypes.FirstClass : PostageTypes.SecondClass;
                }

                return postageType;
            }
            set
            {
                postageType = value;
            }
        }
    }
}
