/*
 * Per-feature permission flags for a user. Each flag is nullable, so an absent value stays apart
 * from false, while IsActive is a plain flag that defaults to false.
 */
namespace ElnoLix.CommonModels.Models
{
    public class UserPermissionModel
    {
        public bool? Mono { get; set; }

        public bool? Colour { get; set; }

        public bool? FirstClass { get; set; }

        public bool? SecondClass { get; set; }

        public bool? PriorityClass { get; set; }

        public bool? EcoClass { get; set; }

        public bool? InternationalPost { get; set; }

        public bool? InboundPost { get; set; }

        public bool? FastTracking { get; set; }

        public bool? Email { get; set; }

        public bool? EmailToLetter { get; set; }

        public bool? Sms { get; set; }

        public bool IsActive { get; set; }
    }
}
