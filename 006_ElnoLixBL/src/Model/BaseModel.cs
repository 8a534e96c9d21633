/*
 * Shared base that gives each derived model an integer Id, a creation timestamp and an optional
 * update timestamp.
 */
using System;

namespace ElnoLix.BL.Model
{
    public class BaseModel
    {
        public int Id { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime? UpdatedDate { get; set; }
    }
}
