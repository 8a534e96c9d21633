/*
 * A set of nullable feature switches, so each can be true, false or left unset, alongside creation
 * and update timestamps; Package references one by PermissionId.
 */
using System;

namespace ElnoLix.DL.Entities
{
    public class Permission
    {
        public int Id { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime? UpdatedDate { get; set; }
        public bool? FastTracking { get; set; }
        public bool? Mono { get; set; }
        public bool? Colour { get; set; }
        public bool? FirstClass { get; set; }
        public bool? SecondClass { get; set; }
        public bool? InboundPost { get; set; }
        public bool? InternationalPost { get; set; }
        public bool? PriceVisibility { get; set; }
    }
}
