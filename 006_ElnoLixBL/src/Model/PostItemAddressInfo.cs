/*
 * Holds the address data found for one post item's file: the raw address and its split lines, the
 * recipient, the parsed postcode, the SSC codes, a destination code and a PAF validation flag.
 */
using ElnoLix.BL.Model.APIPostcodesModels;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Enums;
using System.Collections.Generic;

namespace ElnoLix.BL.Model
{
    // Model for holding various addresses of a single PostItem(Envelope)
    public class PostItemAddressInfo
    {
        public string File { get; set; }

        public string Address { get; set; }

        public List<string> AddressLines { get; set; }

        public string Recipient { get; set; }

        public PostCodes PostCode { get; set; }

        public string SSCResidue
        {
            get; set;
        }

        public string SSCDirect
        {
            get; set;
        }

        /// <summary>
        /// This is nullable, so a missing code differs from every enum value.
        /// PostItemProcessInfo.IsInternationalPostage treats null as not international.
        /// </summary>
        public DestinationCode? DestinationCode
        {
            get; set;
        }

        public bool PAFAddressValidation { get; set; }
    }
}
