namespace VELTADEX.Maintenance.Entities
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// A material used by an intervention; it belongs to its Intervention through
    /// Intervention.Materials.
    /// </summary>
    [Table("InterventionMaterials", Schema = "maintenance")]
    public class InterventionMaterial
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        public int MaterialId { get; set; }

        public virtual Material Material { get; set; }
    }
}
