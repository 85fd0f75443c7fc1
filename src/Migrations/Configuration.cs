/*
 * Sets up Code First migrations for MaintenanceDbContext and seeds the fixed priority and status
 * lookup rows whenever migrations run.
 */
namespace VELTADEX.Maintenance.Migrations
{
    using System.Data.Entity;
    using System.Data.Entity.Migrations;
    using VELTADEX.Maintenance.Entities;

    internal sealed class Configuration : DbMigrationsConfiguration<MaintenanceDbContext>
    {
        public Configuration()
        {
            // With automatic migrations off, model changes reach the database only through
            // explicit migration classes such as NullableDates.
            AutomaticMigrationsEnabled = false;
        }

        protected override void Seed(MaintenanceDbContext context)
        {
            // AddOrUpdate matches on Id, so running Seed again updates the names for ids 1 to 5
            // rather than inserting duplicate rows.
            context.Priorities.AddOrUpdate(p => p.Id,
                new MaintenancePriority { Id = 1, Name = "Muito Baixa" },
                new MaintenancePriority { Id = 2, Name = "Baixa" },
                new MaintenancePriority { Id = 3, Name = "Normal" },
                new MaintenancePriority { Id = 4, Name = "Rápido" },
                new MaintenancePriority { Id = 5, Name = "Urgente" });

            // Intervention.StatusId stores these ids 1 to 9, so renumbering them would change the
            // meaning of existing intervention rows.
            context.Statuses.AddOrUpdate(p => p.Id,
                new MaintenanceStatus { Id = 1, Name = "Registado" },
                new MaintenanceStatus { Id = 2, Name = "Recebido" },
                new MaintenanceStatus { Id = 3, Name = "Iniciado" },
                new MaintenanceStatus { Id = 4, Name = "Suspenso" },
                new MaintenanceStatus { Id = 5, Name = "Finalizado" },
                new MaintenanceStatus { Id = 6, Name = "Revisto" },
                new MaintenanceStatus { Id = 7, Name = "Autorização de Pagamento" },
                new MaintenanceStatus { Id = 8, Name = "Pago" },
                new MaintenanceStatus { Id = 9, Name = "Pagamento aceite" });
        }
    }
}
