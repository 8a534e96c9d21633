/*
 * Collects the string identifiers of recalled items into two lists: recalls that succeeded and
 * recalls that failed.
 */
using System.Collections.Generic;

namespace ElnoLix.BL.Model
{
    public class RecallItemsModel
    {
        /// <summary>
        /// Both lists start empty rather than null, so items can be added straight away.
        /// </summary>
        public RecallItemsModel()
        {
            SuccessfullyRecalledItems = new List<string>();
            RecallFailedItems = new List<string>();
        }
        public List<string> SuccessfullyRecalledItems { get; set; }
        public List<string> RecallFailedItems { get; set; }
    }
}
