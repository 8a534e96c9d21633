/*
 * Holds the yes/no flags on a user profile: mono or colour, first or second class, price
 * visibility, international and inbound post, and fast tracking.
 */
namespace ElnoLix.BL.Model
{
    public class PermissionModel : BaseModel
    {
        public bool Mono { get; set; }

        public bool Colour { get; set; }

        public bool FirstClass { get; set; }

        public bool SecondClass { get; set; }

        public bool PriceVisibility { get; set; }

        public bool InternationalPost { get; set; }

        public bool InboundPost { get; set; }

        public bool FastTracking { get; set; }
    }
}
