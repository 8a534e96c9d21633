/*
 * Wraps a list of address result items; the list starts null until assigned.
 */
using System.Collections.Generic;

namespace ElnoLix.BL.Model
{
    public class LoqateCleanseResultModel
    {
        public List<LoqateAddressResultModel> Items { get; set; }
    }
}
