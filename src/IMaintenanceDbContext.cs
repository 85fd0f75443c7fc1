/*
 * Declares the tables a maintenance database context exposes on top of IDbContext, so callers can
 * work through an interface.
 */
using System.Data.Entity;
using VELTADEX.Maintenance.Entities;
using VELTADEX.UTL.Interfaces;

namespace VELTADEX.Maintenance
{
    public interface IMaintenanceDbContext : IDbContext
    {
        DbSet<Intervention> Interventions { get; set; }
        DbSet<Material> Materials { get; set; }
        DbSet<MaintenancePriority> Priorities { get; set; }
        DbSet<MaintenanceStatus> Statuses { get; set; }
        DbSet<Technician> Technicians { get; set; }
    }
}
