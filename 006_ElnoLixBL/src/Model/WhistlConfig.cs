/*
 * Holds a flat set of string settings for a client's mailing: client id, name and code, location,
 * mailing house, the format fields including an XLSX format, machinability, sortation, access
 * point, service register, zone values, SCID, e-manifest, KNP and large mailing.
 */
namespace ElnoLix.BL.Model
{
    public class WhistlConfig
    {
        public string ClientId { get; set; }

        public string ClientName { get; set; }

        public string ClientCode { get; set; }

        public string Location { get; set; }

        public string MailingHouseID { get; set; }

        public string Format { get; set; }

        public string FormatWhistlXLSX { get; set; }

        public string Machinable { get; set; }

        public string Machinability { get; set; }

        public string Sortation { get; set; }

        public string AccessPoint { get; set; }

        public string ServiceRegister { get; set; }

        /// <summary>
        /// Zones 1 to 4 each pair a code with a count, but zone 5 has only a code. The counts are
        /// stored as strings, not numbers.
        /// </summary>
        public string Zn1Cd { get; set; }

        public string Zn1Cnt { get; set; }

        public string Zn2Cd { get; set; }

        public string Zn2Cnt { get; set; }

        public string Zn3Cd { get; set; }

        public string Zn3Cnt { get; set; }

        public string Zn4Cd { get; set; }

        public string Zn4Cnt { get; set; }

        public string Zn5Cd { get; set; }

        public string SCID { get; set; }

        public string EManifest { get; set; }

        public string KNP { get; set; }

        public string LargeMailing { get; set; }
    }
}
