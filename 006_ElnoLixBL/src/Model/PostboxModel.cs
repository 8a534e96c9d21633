/*
 * Settings of a postbox: a user email, split, side, colour and delivery settings as enums, and an
 * optional page and keyword. It also has an optional rectangle given by X, Y, Width and Height,
 * team and DRE flags, and a mail-merge template.
 */
using ElnoLix.Utilities;

namespace ElnoLix.BL.Model
{
    public class PostboxModel
    {
        public string Id { get; set; }
        public string UserEmail { get; set; }
        public string Name { get; set; }
        public ElnoLix.Utilities.Enums.SplitTypes SplitType { get; set; }
        public int? Page { get; set; }
        public ElnoLix.Utilities.Enums.SideTypes SideType { get; set; }
        public ElnoLix.Utilities.Enums.PrintColorTypes ColorType { get; set; }
        public ElnoLix.Utilities.Enums.DeliveryTypes DeliveryType { get; set; }
        public string PBID { get; set; }
        public string Keyword { get; set; }
        public float? X { get; set; }
        public float? Y { get; set; }
        public float? Width { get; set; }
        public float? Height { get; set; }
        public bool IsTeamBox { get; set; }
        public bool DRE { get; set; }
        public DocumentLibraryModel MailmergeTemplate { get; set; }
    }
}
