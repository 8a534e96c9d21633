/*
 * Describes a post box owned by an optional user profile or linked to teams through PostBoxTeam
 * rows, and the settings it carries: split, side, colour and delivery types, a page or keyword for
 * splitting, an area, and flags for attachments, preview, DRE and EasyMailer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using ElnoLix.Utilities.Enums;

namespace ElnoLix.DL.Entities
{
    public class PostBox
    {
        /// <summary>
        /// Keyed by Guid, unlike most entities here which use int ids; PostBoxTeam, PostBatchBase
        /// and PostboxUpdateLog refer to it by Guid.
        /// </summary>
        public Guid Id { get; set; }
        public string Name { get; set; }
        public Guid? UserProfileId { get; set; }
        public virtual UserProfile UserProfile { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsTeamBox { get; set; }
        public virtual ICollection<PostBoxTeam> Teams { get; set; }
        public SplitTypes splitType { get; set; }
        public SideTypes sideType { get; set; }
        public PrintColorTypes colorType { get; set; }
        public DeliveryTypes deliveryType { get; set; }
        public int? Page { get; set; }
        public string Keyword { get; set; }
        public float? X { get; set; }
        public float? Y { get; set; }
        public float? Width { get; set; }
        public float? Height { get; set; }
        public string PBID { get; set; }
        public bool AllowProcessAttachments { get; set; }
        public bool ShowPreview { get; set; }
        public bool DRE { get; set; }
        public bool IsEasyMailer { get; set; }
        public int? MailmergeTemplateId { get; set; }
        [ForeignKey("MailmergeTemplateId")]
        public virtual DocumentLibrary MailmergeTemplate { get; set; }
    }
}
