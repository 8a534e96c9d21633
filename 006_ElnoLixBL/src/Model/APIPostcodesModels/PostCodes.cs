/*
 * Carries a postcode string along with its Incode and Outcode parts, all as plain text.
 */
namespace ElnoLix.BL.Model.APIPostcodesModels
{
    public class PostCodes
    {
        public string Postcode { get; set; }

        public string Incode { get; set; }

        public string Outcode { get; set; }
    }
}
