/*
 * Extends EmailModel with FirstName, Password and SuperUser strings for invitation emails.
 */
namespace ElnoLix.BL.Model.EmailModels
{
    public class InvitationEmailModel : EmailModel
    {
        public string FirstName { get; set; }

        public string Password { get; set; }

        public string SuperUser { get; set; }
    }
}
