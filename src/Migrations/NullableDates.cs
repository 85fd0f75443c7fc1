/*
 * Changes the schema of maintenance.Interventions. Up adds CreatedOn and CreatedBy, makes
 * DateStart and DateEnd nullable and drops OwnerId, while Down undoes those steps in reverse
 * order.
 */
namespace VELTADEX.Maintenance.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class NullableDates : DbMigration
    {
        public override void Up()
        {
            // Both new columns are declared non-nullable, matching the non-nullable CreatedOn and
            // CreatedBy properties on Intervention.
            AddColumn("maintenance.Interventions", "CreatedOn", c => c.DateTime(nullable: false));
            AddColumn("maintenance.Interventions", "CreatedBy", c => c.Int(nullable: false));
            AlterColumn("maintenance.Interventions", "DateStart", c => c.DateTime());
            AlterColumn("maintenance.Interventions", "DateEnd", c => c.DateTime());
            DropColumn("maintenance.Interventions", "OwnerId");
        }
        
        public override void Down()
        {
            // OwnerId comes back as an empty non-nullable column, and the values dropped by Up are
            // not restored.
            AddColumn("maintenance.Interventions", "OwnerId", c => c.Int(nullable: false));
            // Making the dates non-nullable again fails if any row still holds a null DateStart or
            // DateEnd.
            AlterColumn("maintenance.Interventions", "DateEnd", c => c.DateTime(nullable: false));
            AlterColumn("maintenance.Interventions", "DateStart", c => c.DateTime(nullable: false));
            DropColumn("maintenance.Interventions", "CreatedBy");
            DropColumn("maintenance.Interventions", "CreatedOn");
        }
    }
}
