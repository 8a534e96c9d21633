/*
 * Looks up the Sorta row for an out code and splits its SSC into a three-character residue and a
 * two-character direct part. The residue is then swapped for its new value from a conversion table
 * when one exists.
 */
using System.Linq;
using ElnoLix.DL.Entities;

namespace ElnoLix.BL.Managers
{
    /// <summary>
    /// Sorta Manager
    /// </summary>
    public class SortaManager : BaseManager, Contracts.ISortaManager
    {
        /// <summary>
        /// Gets sscResidue and sscDirect.
        /// </summary>
        public void GetSSCParts(string outCode, out string sscResidue, out string sscDirect)
        {
            // A null or empty code returns both parts as null without querying the database.
            if (string.IsNullOrEmpty(outCode))
            {
                sscResidue = null;
                sscDirect = null;
            }
            else
            {
                var sorta = DbContext.Sorta.FirstOrDefault(s => s.OutCode == outCode);

                // An SSC shorter than five characters cannot supply both parts, so both come back
                // null.
                if (sorta==null || sorta.SSC.Length<5)
                {
                    sscResidue = null;
                    sscDirect = null;
                }
                else
                {
                    // For example, SSC "12345" gives residue "123" and direct "45", and any
                    // characters after the fifth are ignored.
                    sscResidue = sorta.SSC.Substring(0, 3);
                    sscResidue = convertSSCResidue(sscResidue);

                    sscDirect = sorta.SSC.Substring(3, 2);
                }
            }
        }

        private string convertSSCResidue(string sscResidue)
        {
            var ssconvert = DbContext.SSCResidueConvertTable.FirstOrDefault(s => s.SSCResidueOld == sscResidue);

            // With no row for the old residue, it is returned unchanged.
            if (ssconvert == null)
            {
                return sscResidue;
            }
            else

            return ssconvert.SSCResidueNew;
        }
    }

}
