/*
 * Entity recording the point in time up to which notifications were checked.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace JaltaRia.Entities
{
    public class LegalNotificationCheck
    {
        [Key]
        [Column(Order = 0)]
        public int Id { get; set; }

        public DateTime CheckedUntil { get; set; }
    }
}
