/*
 * Counts post items at each stage, from processing and post tray through post room, van, postman
 * and posted, plus failed, returned and awaiting validation. It also flags whether the user has a
 * PAF rule.
 */
using ElnoLix.BL.Managers;

namespace ElnoLix.BL.Model
{
    public class PostStatiticsModel
    {
        /// <summary>
        /// This total is stored on its own; nothing here works it out from the stage counts.
        /// </summary>
        public int AllItemsCount { get; set; }

        //PhaseOneStarted
        public int ProcessingCount { get; set; }

        public int PostTrayCount { get; set; }

        //PhaseTwoStarted

        // In Room count must be fixed
        public int PostRoomCount { get; set; }

        public int PostVanCount { get; set; }

        public int PostManCount { get; set; }

        public int PostedCount { get; set; }

        public int FailedCount { get; set; }

        public int ReturnedCount { get; set; }

        public int WaitingValidation { get; set; }

        public bool UserHasPAFRule { get; set; }
    }
}
