/*
 * Logs an action of an ActionTypes kind taken by a user profile on a post box.
 */
using System;
using ElnoLix.Utilities.Enums;

namespace ElnoLix.DL.Entities
{
    public class PostboxUpdateLog
    {
        public int Id { get; set; }
        public Guid UserprofileId { get; set; }
        public Guid PostboxId { get; set; }
        public ActionTypes ActionType { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
