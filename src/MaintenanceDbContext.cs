/*
 * Entity Framework context over the maintenance tables, with one set each for priorities,
 * statuses, materials, technicians and interventions. It opens from the named configuration entry
 * and then hands Settings.DataSource to ConnectionTools.ChangeDatabase, or it wraps a connection
 * the caller already holds.
 */
using System.Data.Common;
using VELTADEX.Maintenance.Entities;
using VELTADEX.UTL;
using System.Data.Entity;
using VELTADEX.UTL.Interfaces;

namespace VELTADEX.Maintenance
{
    public class MaintenanceDbContext : DbContext, IMaintenanceDbContext, IDbContext
    {
        public MaintenanceDbContext()
            : base("name=MaintenanceDbContext")
        {
            ConnectionTools.ChangeDatabase(
                this,
                initialCatalog: "",
                dataSource: Settings.DataSource,
                userId: "",
                password: "",
                integratedSecurity: false,
                configConnectionStringName: "");
        }

        /// <summary>
        /// Passing false means the context does not own existingConnection, so disposing the
        /// context leaves it open for the caller to close.
        /// </summary>
        public MaintenanceDbContext(DbConnection existingConnection)
            : base(existingConnection, false)
        {

        }

        public DbSet<MaintenancePriority> Priorities { get; set; }
        public DbSet<MaintenanceStatus> Statuses { get; set; }
        public DbSet<Material> Materials { get; set; }
        public DbSet<Technician> Technicians { get; set; }
        public DbSet<Intervention> Interventions { get; set; }
    }
}
