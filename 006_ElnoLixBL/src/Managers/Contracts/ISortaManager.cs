/*
 * Declares getting two string parts for an outcode through out parameters.
 */
namespace ElnoLix.BL.Managers.Contracts
{
    public interface ISortaManager
    {
        void GetSSCParts(string outCode, out string sscResidue, out string sscDirect);
    }
}
