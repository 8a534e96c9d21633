/*
 * Holds the one saved preference, read and written as JSON in preferences.txt by the PDF view.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Elnolix.PdfDriver.Models
{
    public class UserPreferences
    {
        public bool DisableRemoveAttachmentConfirmation { get; set; }
    }
}
