/*
 * Lists industry sectors with Description labels for display. No value is explicit, so members
 * number from 0 in source order: NotSpecified is 0, Accounting is 1, and so on through Wholesale
 * at 57, giving 58 members in all.
 */
using System.ComponentModel;

namespace ElnoLix.Utilities.Enums
{
    public enum IndustryTypes
    {
        /// <summary>
        /// NotSpecified stays first so that it keeps 0, which is also what an unset field of this
        /// type holds.
        /// </summary>
        [Description("Not Specified")]
        NotSpecified,
        /// <summary>
        /// After NotSpecified the members follow the alphabetical order of their labels. Inserting
        /// a new sector in that order shifts every later number: a sector placed between
        /// FoodBeverage and Healthcare would take 28 and move Healthcare from 28 to 29.
        /// </summary>
        [Description("Accounting")]
        Accounting,
        [Description("Advertising")]
        Advertising,
        [Description("Aerospace")]
        Aerospace,
        [Description("Agriculture")]
        Agriculture,
        /// <summary>
        /// Labels keep the ampersand that an identifier cannot hold, so ApparelAccessories displays
        /// as Apparel &amp; Accessories.
        /// </summary>
        [Description("Apparel & Accessories")]
        ApparelAccessories,
        [Description("Automotive")]
        Automotive,
        [Description("Banking")]
        Banking,
        [Description("Beauty & Cosmetics")]
        BeautyCosmetics,
        [Description("Biotechnology")]
        Biotechnology,
        /// <summary>
        /// CharityNotForProfit at 10 drops the ampersand and hyphens of its label.
        /// </summary>
        [Description("Charity & Not-for-Profit")]
        CharityNotForProfit,
        [Description("Chemical")]
        Chemical,
        [Description("Communications")]
        Communications,
        [Description("Computer Hardware")]
        ComputerHardware,
        [Description("Construction")]
        Construction,
        [Description("Consulting")]
        Consulting,
        [Description("Consumer Products")]
        ConsumerProducts,
        [Description("Education")]
        Education,
        [Description("Electronics")]
        Electronics,
        [Description("Employment")]
        Employment,
        [Description("Energy")]
        Energy,
        [Description("Engineering")]
        Engineering,
        [Description("Entertainment")]
        Entertainment,
        [Description("Estate Agents")]
        EstateAgents,
        [Description("Facilities Management")]
        FacilitiesManagement,
        [Description("Fashion")]
        Fashion,
        [Description("Financial Services")]
        FinancialServices,
        [Description("Food & Beverage")]
        FoodBeverage,
        [Description("Healthcare")]
        Healthcare,
        [Description("Industrial")]
        Industrial,
        [Description("Information Technology")]
        InformationTechnology,
        [Description("Insurance")]
        Insurance,
        [Description("Journalism")]
        Journalism,
        [Description("Legal Services")]
        LegalServices,
        [Description("Manufacturing")]
        Manufacturing,
        [Description("Media & Broadcasting")]
        MediaBroadcasting,
        [Description("Medical Devices & Supplies")]
        MedicalDevicesSupplies,
        [Description("Music")]
        Music,
        [Description("Pharmaceutical")]
        Pharmaceutical,
        [Description("Political")]
        Political,
        [Description("Property")]
        Property,
        [Description("Public Relations")]
        PublicRelations,
        /// <summary>
        /// The label adds a bracketed term that the identifier folds in, giving
        /// PublicSectorGovernment at 42.
        /// </summary>
        [Description("Public Sector (Government)")]
        PublicSectorGovernment,
        [Description("Publishing")]
        Publishing,
        [Description("Retail")]
        Retail,
        [Description("Sales")]
        Sales,
        [Description("Service")]
        Service,
        [Description("Software Development")]
        SoftwareDevelopment,
        [Description("Sports")]
        Sports,
        [Description("Technology")]
        Technology,
        [Description("Telecommunications")]
        Telecommunications,
        [Description("Tourism & Leisure")]
        TourismLeisure,
        [Description("Transport")]
        Transport,
        [Description("Travel")]
        Travel,
        [Description("Unions")]
        Unions,
        [Description("Utilities")]
        Utilities,
        [Description("Web Services")]
        WebServices,
        /// <summary>
        /// Wholesale is last at 57. Appending a new sector here instead of in its alphabetical
        /// place keeps every existing number.
        /// </summary>
        [Description("Wholesale")]
        Wholesale
    }
}
