/*
 * Maps a material to maintenance.Materials: a name and an Id the database assigns as identity.
 */
namespace VELTADEX.Maintenance.Entities
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("Materials", Schema = "maintenance")]
    public class Material
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
