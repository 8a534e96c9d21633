/*
 * Lists the kinds of document an inbound item can be split into, each with a Description label.
 * Values are explicit and run 0 to 38 without gaps, so InitialDocuments is also the default value.
 */
using System.ComponentModel;

namespace ElnoLix.Utilities.Enums
{
    /// <summary>
    /// Indicates the split document type
    /// </summary>
    public enum InboundSplitDocumentTypes
    {
        [Description("Initial Documents")]
        InitialDocuments = 0,
        [Description("Equity Release Questionnaire")]
        EquityReleaseQuestionnaire = 1,
        [Description("Identity Verification Form")]
        IdentityVerificationForm = 2,
        [Description("Buildings Insurance")]
        BuildingsInsurance = 3,
        /// <summary>
        /// The members at 4 and 5 name particular letter senders, and their labels mark them as
        /// miscellaneous letters.
        /// </summary>
        [Description("Moorcroft Debt Recovery Letter (Misc. Letter)")]
        MoorcroftDebtRecoveryLetter = 4,
        [Description("Vanquis Letter (Misc. Letter)")]
        VanquisLetter = 5,
        [Description("Birth Certificate")]
        BirthCertificate = 6,
        [Description("Passport")]
        Passport = 7,
        [Description("Driving License")]
        DrivingLicense = 8,
        [Description("Power of Attorney")]
        PowerofAttorney = 9,
        [Description("Council Tax Bill")]
        CouncilTaxBill = 10,
        [Description("Bank Statements")]
        BankStatements = 11,
        [Description("Third Party Authority Form")]
        ThirdPartyAuthorityForm = 12,
        [Description("Solar Panel Documentation")]
        SolarPanelDocumentation = 13,
        [Description("Will")]
        Will = 14,
        [Description("Grant of Probate")]
        GrantofProbate = 15,
        [Description("Death Certificate")]
        DeathCertificate = 16,
        [Description("Marriage")]
        Marriage = 17,
        [Description("Decree Absolute")]
        DecreeAbsolute = 18,
        [Description("Court Orders")]
        CourtOrders = 19,
        [Description("Change of Name Deed Poll")]
        ChangeofNameDeedPoll = 20,
        [Description("Tenancy Agreement")]
        TenancyAgreement = 21,
        /// <summary>
        /// IDVFAndPhoto at 22 is separate from IdentityVerificationForm at 2, so code matching one
        /// value will not match the other.
        /// </summary>
        [Description("IDVF & Photo")]
        IDVFAndPhoto = 22,
        [Description("Overriding Interests Questionnaire")]
        OverridingInterestsQuestionnaire = 23,
        [Description("Flood Declaration")]
        FloodDeclaration = 24,
        [Description("Parking Declaration")]
        ParkingDeclaration = 25,
        [Description("Garage Declaration")]
        GarageDeclaration = 26,
        [Description("Gifting Letter")]
        GiftingLetter = 27,
        [Description("SDLT Questionnaire")]
        SDLTQuestionnaire = 28,
        [Description("Private Drainage Questionnaire")]
        PrivateDrainageQuestionnaire = 29,
        [Description("Form of Authority")]
        FormofAuthority = 30,
        [Description("Customer Correspondence")]
        CustomerCorrespondence = 31,
        [Description("Consent")]
        Consent = 32,
        [Description("Document checklist")]
        DocumentChecklist = 33,
        /// <summary>
        /// CourtOrder at 34 and CourtOrders at 19 are separate values whose labels differ only by
        /// the plural, so a lookup by label must match exactly.
        /// </summary>
        [Description("Court Order")]
        CourtOrder = 34,
        [Description("Undertaking")]
        Undertaking = 35,
        [Description("Credit Card Statement")]
        CreditCardStatement = 36,
        /// <summary>
        /// The label lists three terms while the name keeps only the first.
        /// </summary>
        [Description("Occupiers Consent/Waiver/Deed")]
        OccupiersConsent = 37,
        /// <summary>
        /// LandRegistry holds the highest value, so a new member takes 39 and every existing number
        /// stays unchanged.
        /// </summary>
        [Description("Land Registry")]
        LandRegistry = 38
    }
}
