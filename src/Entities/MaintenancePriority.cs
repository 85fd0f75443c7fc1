/*
 * Maps a priority to maintenance.MaintenancePriorities: a name and an Id the database assigns as
 * identity on insert.
 */
namespace VELTADEX.Maintenance.Entities
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("MaintenancePriorities", Schema = "maintenance")]
    public class MaintenancePriority
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
