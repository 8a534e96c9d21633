/*
 * Declares one operation that processes MDD files, taking no arguments.
 */
namespace ElnoLix.BL.Managers.Contracts
{
    public interface IClearSendManager
    {
        void ProcessMddFiles();
    }
}
