/*
 * Carries a single user's email address as a settable property.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Elnolix.PdfDriver.Models
{
    public class UserInfo
    {
        public string Email { get; set; }
    }
}
