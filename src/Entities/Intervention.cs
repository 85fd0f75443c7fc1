/*
 * Maps one row of the maintenance.Interventions table. Each related record is held twice: as a
 * foreign-key id and as a virtual navigation property for priority, status, technician and
 * materials.
 */
namespace VELTADEX.Maintenance.Entities
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("Interventions", Schema = "maintenance")]
    public class Intervention
    {
        /// <summary>
        /// The database generates this value as an identity, so Entity Framework does not use a
        /// value set here when inserting.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        public string CommonholdId { get; set; }

        public int PriorityId { get; set; }
        public int StatusId { get; set; }
        public int TecnicianId { get; set; }

        public decimal TecnicianRate { get; set; }

        public string Observations { get; set; }

        /// <summary>
        /// Both dates are nullable since the NullableDates migration, so either one may be unset.
        /// </summary>
        public DateTime? DateStart { get; set; }
        public DateTime? DateEnd { get; set; }
        public int? Claimant { get; set; }
        public DateTime CreatedOn { get; set; }
        public int CreatedBy { get; set; }

        /// <summary>
        /// Entity Framework pairs these with PriorityId, StatusId and TecnicianId by naming
        /// convention, and can lazy-load them because they are virtual.
        /// </summary>
        public virtual MaintenancePriority Priority { get; set; }
        public virtual MaintenanceStatus Status { get; set; }
        public virtual Technician Tecnician { get; set; }
        public virtual ICollection<InterventionMaterial> Materials { get; set; } 
    }
}
