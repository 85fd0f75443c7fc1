/*
 * Maps a technician to maintenance.Technicians: a name and an Id the database assigns as identity.
 */
namespace VELTADEX.Maintenance.Entities
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("Technicians", Schema = "maintenance")]
    public class Technician
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
