/*
 * Shared primary key and timestamps for derived entities. Id is mapped as the first column, and
 * UpdatedDate may be null.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
namespace CyneTro.Models.Entities
{
    class BaseEntity
    {
        [Key]
        [Column(Order = 1)]
        public int Id { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime? UpdatedDate { get; set; }
    }
}
