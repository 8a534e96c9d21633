/*
 * Settings of one postbox: owner email, name, split rule, print side and colour, delivery type,
 * PBID, and team and default flags.
 */
using ElnoLix.Utilities.Enums;
using System.ComponentModel.DataAnnotations.Schema;

namespace ElnoLix.CommonModels.Results
{
    public class PostboxModel
    {
        public string Id { get; set; }

        public string UserEmail { get; set; }

        public string Name { get; set; }

        public SplitTypes SplitType { get; set; }

        public int? Page { get; set; }

        public SideTypes SideType { get; set; }

        public PrintColorTypes ColorType { get; set; }

        public PostageTypes DeliveryType { get; set; }

        public string PBID { get; set; }

        // Page, keyword and dimension properties are used for splitting
        public string Keyword { get; set; }

        public float? X { get; set; }

        public float? Y { get; set; }

        public float? Width { get; set; }

        public float? Height { get; set; }

        /// <summary>
        /// NotMapped keeps Entity Framework from mapping IsTeamBox to a column, so that mapping
        /// never reads it from the database or writes it there.
        /// </summary>
        [NotMapped]
        public bool IsTeamBox { get; set; }

        public bool IsDefault { get; set; }
    }
}
