/*
 * Creates the six tables of the maintenance schema, with their keys and indexes, and removes them
 * again. Up builds Interventions and InterventionMaterials, with foreign keys to the four lookup
 * tables, and then the lookup tables themselves. Down undoes this in reverse dependency order:
 * foreign keys first, then indexes, then tables. The tests step back to this migration from
 * NullableDates and check that the Interventions columns match what Up declares here.
 */
namespace VELTADEX.Maintenance.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Initial : DbMigration
    {
        public override void Up()
        {
            // At this stage DateStart, DateEnd and OwnerId may not be null, and Claimant is the
            // only nullable number. TecnicianRate keeps two decimals, so 12.5 is stored as 12.50.
            // Deleting a priority, status or technician deletes its interventions through
            // cascadeDelete.
            CreateTable(
                "maintenance.Interventions",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        CommonholdId = c.String(),
                        PriorityId = c.Int(nullable: false),
                        StatusId = c.Int(nullable: false),
                        TecnicianId = c.Int(nullable: false),
                        TecnicianRate = c.Decimal(nullable: false, precision: 18, scale: 2),
                        Observations = c.String(),
                        DateStart = c.DateTime(nullable: false),
                        DateEnd = c.DateTime(nullable: false),
                        Claimant = c.Int(),
                        OwnerId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("maintenance.MaintenancePriorities", t => t.PriorityId, cascadeDelete: true)
                .ForeignKey("maintenance.MaintenanceStatuses", t => t.StatusId, cascadeDelete: true)
                .ForeignKey("maintenance.Technicians", t => t.TecnicianId, cascadeDelete: true)
                .Index(t => t.PriorityId)
                .Index(t => t.StatusId)
                .Index(t => t.TecnicianId);
            
            // InterventionMaterial has no property for its intervention, so Intervention.Materials
            // is stored in the nullable Intervention_Id column. Deleting a material cascades to
            // these rows, but deleting an intervention does not.
            CreateTable(
                "maintenance.InterventionMaterials",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        MaterialId = c.Int(nullable: false),
                        Intervention_Id = c.Int(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("maintenance.Materials", t => t.MaterialId, cascadeDelete: true)
                .ForeignKey("maintenance.Interventions", t => t.Intervention_Id)
                .Index(t => t.MaterialId)
                .Index(t => t.Intervention_Id);
            
            // Each of the four lookup tables holds only an identity Id and a nullable Name.
            CreateTable(
                "maintenance.Materials",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(),
                    })
                .PrimaryKey(t => t.Id);
            
            CreateTable(
                "maintenance.MaintenancePriorities",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(),
                    })
                .PrimaryKey(t => t.Id);
            
            CreateTable(
                "maintenance.MaintenanceStatuses",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(),
                    })
                .PrimaryKey(t => t.Id);
            
            CreateTable(
                "maintenance.Technicians",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(),
                    })
                .PrimaryKey(t => t.Id);
            
        }
        
        public override void Down()
        {
            // Foreign keys go first, each named by its table, column and referenced table exactly
            // as Up created it.
            DropForeignKey("maintenance.Interventions", "TecnicianId", "maintenance.Technicians");
            DropForeignKey("maintenance.Interventions", "StatusId", "maintenance.MaintenanceStatuses");
            DropForeignKey("maintenance.Interventions", "PriorityId", "maintenance.MaintenancePriorities");
            DropForeignKey("maintenance.InterventionMaterials", "Intervention_Id", "maintenance.Interventions");
            DropForeignKey("maintenance.InterventionMaterials", "MaterialId", "maintenance.Materials");
            DropIndex("maintenance.InterventionMaterials", new[] { "Intervention_Id" });
            DropIndex("maintenance.InterventionMaterials", new[] { "MaterialId" });
            DropIndex("maintenance.Interventions", new[] { "TecnicianId" });
            DropIndex("maintenance.Interventions", new[] { "StatusId" });
            DropIndex("maintenance.Interventions", new[] { "PriorityId" });
            // With no keys left, no table is still referenced when it is dropped.
            DropTable("maintenance.Technicians");
            DropTable("maintenance.MaintenanceStatuses");
            DropTable("maintenance.MaintenancePriorities");
            DropTable("maintenance.Materials");
            DropTable("maintenance.InterventionMaterials");
            DropTable("maintenance.Interventions");
        }
    }
}
