/*
 * Lists mail centres with Description labels, numbered 1 to 37 in an order that is not
 * alphabetical. They are followed by a member named Default at 38 with a general label.
 */
using System.ComponentModel;
namespace ElnoLix.Utilities.Enums
{
    public enum RoyalMailCenterTypes
    {
        /// <summary>
        /// No member holds 0, so an unset field of this type matches no centre and is not Default
        /// either.
        /// </summary>
        [Description("Plymouth Mail Centre")]
        PlymouthMailCentre = 1,

        [Description("Tyneside Mail Centre")]
        TynesideMailCentre = 2,

        [Description("Sheffield Mail Centre")]
        SheffieldMailCentre = 3,

        [Description("Warrington Mail Centre")]
        WarringtonMailCentre = 4,

        [Description("Nottingham Mail Centre")]
        NottinghamMailCentre = 5,

        [Description("Gatwick Mail Centre")]
        GatwickMailCentre = 6,

        [Description("Cardiff Mail Centre")]
        CardiffMailCentre = 7,

        [Description("Bristol Mail Centre")]
        BristolMailCentre = 8,

        [Description("Swindon Mail Centre")]
        SwindonMailCentre = 9,

        [Description("London Central Mail Centre")]
        LondonCentralMailCentre = 10,

        [Description("Preston Mail Centre")]
        PrestonMailCentre = 11,

        [Description("Manchester Mail Centre")]
        ManchesterMailCentre = 12,

        [Description("NW Midlands Mail Centre")]
        NWMidlandsMailCentre = 13,

        [Description("Dorset Mail Centre")]
        DorsetMailCentre = 14,

        [Description("Croydon Mail Centre")]
        CroydonMailCentre = 15,

        [Description("Inverness Mail Centre")]
        InvernessMailCentre = 16,

        [Description("Medway Mail Centre")]
        MedwayMailCentre = 17,

        [Description("Norwich Mail Centre")]
        NorwichMailCentre = 18,

        [Description("Exeter Mail Centre")]
        ExeterMailCentre = 19,

        [Description("Chester Mail Centre")]
        ChesterMailCentre = 20,

        [Description("Southampton Mail Centre")]
        SouthamptonMailCentre = 21,

        [Description("Truro Mail Centre")]
        TruroMailCentre = 22,

        [Description("Chelmsford Mail Centre")]
        ChelmsfordMailCentre = 23,

        [Description("Leeds Mail Centre")]
        LeedsMailCentre = 24,

        [Description("Romford Mail Centre")]
        RomfordMailCentre = 25,
   
        /// <summary>
        /// Northern Ireland at 26 names a region rather than a town, as do NW Midlands at 13, Home
        /// Counties North at 29 and South Midlands at 36.
        /// </summary>
        [Description("Northern Ireland Mail Centre")]
        NorthernIrelandMailCentre = 26,

        [Description("Birmingham Mail Centre")]
        BirminghamMailCentre = 27,

        [Description("Aberdeen Mail Centre")]
        AberdeenMailCentre = 28,

        /// <summary>
        /// HomeCountiesNorthMC at 29 is the only centre whose label ends in MC rather than Mail
        /// Centre.
        /// </summary>
        [Description("Home Counties North MC")]
        HomeCountiesNorthMC = 29,

        [Description("Glasgow Mail Centre")]
        GlasgowMailCentre = 30,

        [Description("Swansea Mail Centre")]
        SwanseaMailCentre = 31,

        [Description("Edinburgh Mail Centre")]
        EdinburghMailCentre = 32,

        [Description("Jubilee Mail Centre")]
        JubileeMailCentre = 33,

        [Description("Carlisle Mail Centre")]
        CarlisleMailCentre = 34,

        [Description("Greenford Mail Centre")]
        GreenfordMailCentre = 35,

        [Description("South Midlands Mail Centre")]
        SouthMidlandsMailCentre = 36,

        /// <summary>
        /// Peterborough at 37 holds the highest centre value. A new centre must not take 38, or it
        /// would share that value with Default, so it needs 39 or above.
        /// </summary>
        [Description("Peterborough Mail Centre")]
        PeterboroughMailCentre = 37,
        
        /// <summary>
        /// Default here is an ordinary member with value 38, distinct from
        /// default(RoyalMailCenterTypes), which is 0 and names no member.
        /// </summary>
        [Description("Royal Mail Centre")]
        Default = 38
    }
}
