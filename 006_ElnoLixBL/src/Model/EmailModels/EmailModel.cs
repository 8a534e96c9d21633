/*
 * Carries the recipient, subject, callback link and domain for an outgoing email, and inherits its
 * other members from BaseModel.
 */
namespace ElnoLix.BL.Model.EmailModels
{
    public class EmailModel : BaseModel
    {
        public string ToEmail { get; set; }

        public string ToName { get; set; }

        public string Subject { get; set; }

        public string CallbackUrl { get; set; }

        public string Domain { get; set; }
    }
}
