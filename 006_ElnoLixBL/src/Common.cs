/*
 * Maps a batch's three print and postage flags to a short stream code. The first letter is S for
 * simplex or D for duplex, the second is C for colour or M for mono, and the third is 1 for first
 * class or 2 otherwise, giving eight possible codes.
 */
using ElnoLix.DL.Entities;

namespace ElnoLix.BL
{
    public class Common
    {
        /// <summary>
        /// Example: IsSimplex false, IsColour true and IsFirstClass false go through the else
        /// branch, then the colour branch, and return "DC2".
        /// </summary>
        public static string GetStreem(PostBatchBase pereference)
        {
            if (pereference.IsSimplex)
            {
                if (pereference.IsColour)
                {
                    if (pereference.IsFirstClass)
                        return "SC1";
                    else
                        return "SC2";
                }
                else
                {
                    if (pereference.IsFirstClass)
                        return "SM1";
                    else
                        return "SM2";
                }

            }
            else
            {
                if (pereference.IsColour)
                {
                    if (pereference.IsFirstClass)
                        return "DC1";
                    else
                        return "DC2";
                }
                else
                {
                    if (pereference.IsFirstClass)
                        return "DM1";
                    else
                        return "DM2";
                }
            }
        }
    }
}
