/*
 * Maps a status to maintenance.MaintenanceStatuses: a name and an Id the database assigns as
 * identity.
 */
namespace VELTADEX.Maintenance.Entities
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("MaintenanceStatuses", Schema = "maintenance")]
    public class MaintenanceStatus
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
