/*
 * Tests the services, the migrations and the connection handling against real PostgreSQL
 * databases. The databases are reached through the MaintenanceDbContext connection string, with
 * Settings.DataSource as the host. FreshDatabase drops the shared database once, so the first
 * context recreates and seeds it, and each test then works through its own context, disposed after
 * it. The migration test drops and migrates a separate database through DbMigrator directly. Rows
 * and Drop run raw SQL through Npgsql, so tables and columns are checked without the context.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Migrations;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using Npgsql;
using VELTADEX.Maintenance.Entities;
using VELTADEX.Maintenance.Services;
using VELTADEX.UTL;
using VELTADEX.UTL.Helper;
using Xunit;

namespace VELTADEX.Maintenance.Tests
{
    /// <summary>
    /// Drops the tests' database once, so that the first context migrates and seeds it anew through
    /// the initializer that testhost.dll.config names, as the example's App.config does.
    /// </summary>
    public class FreshDatabase
    {
        /// <summary>
        /// IF EXISTS lets the first run pass with no database, and WITH (FORCE) ends any sessions
        /// still open on it.
        /// </summary>
        public FreshDatabase() => JobsTests.Drop("veltadex_tests");
    }

    public class JobsTests : IClassFixture<FreshDatabase>, IDisposable
    {
        /// <summary>
        /// xUnit builds the class anew for each test, so each test gets a fresh context, closed by
        /// Dispose.
        /// </summary>
        private readonly MaintenanceDbContext _context = new MaintenanceDbContext();

        public void Dispose() => _context.Dispose();

        [Fact]
        public void Migrate_applies_Initial_and_NullableDates_seeds_once_and_reverts_to_Initial()
        {
            const string database = "veltadex_tests_migrate";
            // Dropping first makes Update apply every migration from nothing.
            Drop(database);
            var migrator = new DbMigrator(new Migrations.Configuration { TargetDatabase = new DbConnectionInfo(ConnectionString(database), "Npgsql") });
            migrator.Update();
            // The second Update has nothing pending; the counts below, five priorities and nine
            // statuses rather than ten and eighteen, show it seeded no duplicate rows.
            migrator.Update();
            // GetDatabaseMigrations lists the newest first.
            Assert.Equal(new[] { "201801192334013_NullableDates", "201801151200000_Initial" }, migrator.GetDatabaseMigrations());
            Assert.Equal(new[] { "Muito Baixa", "Baixa", "Normal", "Rápido", "Urgente" }, Rows(database, "SELECT \"Name\" FROM maintenance.\"MaintenancePriorities\" ORDER BY \"Id\""));
            var statuses = Rows(database, "SELECT \"Name\" FROM maintenance.\"MaintenanceStatuses\" ORDER BY \"Id\"");
            Assert.Equal(new object[] { 9, "Registado", "Pagamento aceite" }, new object[] { statuses.Count, statuses[0], statuses[8] });

            // Gives one "name YES" or "name NO" row per column, for example "OwnerId NO"; the
            // table name goes in as the @table parameter.
            const string columns = "SELECT column_name || ' ' || is_nullable FROM information_schema.columns WHERE table_name = @table";
            // Updating to Initial reverts NullableDates, so the columns must again match
            // Initial.Up: dates and OwnerId not null, and no Created columns.
            migrator.Update("Initial");
            var initial = Rows(database, columns, "Interventions");
            Assert.Contains("OwnerId NO", initial);
            Assert.Contains("DateStart NO", initial);
            Assert.Contains("DateEnd NO", initial);
            Assert.DoesNotContain(initial, c => c.StartsWith("Created"));
            // Reapplying NullableDates makes DateStart nullable, adds CreatedOn as not null and
            // removes OwnerId.
            migrator.Update();
            var latest = Rows(database, columns, "Interventions");
            Assert.Contains("DateStart YES", latest);
            Assert.Contains("CreatedOn NO", latest);
            Assert.DoesNotContain(latest, c => c.StartsWith("OwnerId"));
        }

        [Fact]
        public void Connect_takes_the_data_source_from_Settings_and_leaves_a_callers_connection_open()
        {
            // The configured host is the placeholder "unset", so the next assertion shows the
            // context put Settings.DataSource in its place.
            Assert.Equal("unset", new NpgsqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings["MaintenanceDbContext"].ConnectionString).Host);
            Assert.Equal(Settings.DataSource, new NpgsqlConnectionStringBuilder(_context.Database.Connection.ConnectionString).Host);
            Assert.Equal(5, _context.Priorities.Count(p => p.Id <= 5));

            using (var connection = new NpgsqlConnection(ConnectionString("veltadex_tests")))
            {
                connection.Open();
                // A context built on an already open connection; after it is disposed the
                // connection must still be open, so the context did not close it.
                using (var context = new MaintenanceDbContext(connection))
                {
                    Assert.Equal("Normal", context.Priorities.Single(p => p.Id == 3).Name);
                }
                Assert.Equal(ConnectionState.Open, connection.State);
            }
        }

        [Fact]
        public async Task Interventions_are_created_with_materials_read_with_status_and_priority_and_updated()
        {
            // Material and technician are created first, so their Ids exist for the intervention's
            // foreign keys.
            var material = new Material { Name = "Pipe" };
            var technician = new Technician { Name = "Rui" };
            await new MaterialService(_context).Create(material);
            await new TechnicianService(_context).Create(technician);
            var service = new InterventionService(_context);
            // Priority 3 and status 1 are the seeded "Normal" and "Registado". Both material rows
            // may name the same material, because each row has its own identity Id.
            var intervention = new Intervention
            {
                PriorityId = 3, StatusId = 1, TecnicianId = technician.Id, CreatedOn = DateTime.Today,
                Materials = new List<InterventionMaterial> { new InterventionMaterial { MaterialId = material.Id }, new InterventionMaterial { MaterialId = material.Id } }
            };
            Assert.True((await service.Create(intervention)).Success);

            // With lazy loading off, Materials, Status and Priority are non-null only if Get and
            // List load them themselves.
            _context.Configuration.LazyLoadingEnabled = false; // what was not included stays null
            var found = await service.Get(intervention.Id);
            // Get returns a new object, not the instance Create was given, so the values below
            // come from the database.
            Assert.NotSame(intervention, found);
            // DateStart was never set, so it reads back as null.
            Assert.Equal(new object[] { 2, "Registado", "Normal", null }, new object[] { found.Materials.Count, found.Status.Name, found.Priority.Name, found.DateStart });
            var listed = service.List().Single(i => i.Id == intervention.Id);
            Assert.Equal(new object[] { 2, "Registado", "Normal" }, new object[] { listed.Materials.Count, listed.Status.Name, listed.Priority.Name });

            found.DateStart = new DateTime(2026, 1, 2);
            Assert.True((await service.UpdateCharge(found)).Success);
            Assert.Equal(found.DateStart, (await service.Get(intervention.Id)).DateStart);
        }

        [Fact]
        public Task Priorities_are_created_listed_got_and_updated()
            => CreateListGetUpdate(new MaintenancePriorityService(_context), new MaintenancePriority { Name = "Alta" }, new MaintenancePriority());

        [Fact]
        public Task Statuses_are_created_listed_got_and_updated()
            => CreateListGetUpdate(new MaintenanceStatusService(_context), new MaintenanceStatus { Name = "Anulado" }, new MaintenanceStatus());

        [Fact]
        public Task Materials_are_created_listed_got_and_updated()
            => CreateListGetUpdate(new MaterialService(_context), new Material { Name = "Cabo" }, new Material());

        [Fact]
        public Task Technicians_are_created_listed_got_and_updated()
            => CreateListGetUpdate(new TechnicianService(_context), new Technician { Name = "Ana" }, new Technician());

        [Fact]
        public async Task Every_service_refuses_bad_ids_and_works_on_nothing_without_a_context()
        {
            // Services are checked with the real context and with none. Create with an Id already
            // set and UpdateCharge with Id 0 are both refused with the same message.
            foreach (var (service, item) in Services(_context).Concat(Services(null)))
            {
                var existing = item();
                existing.Id = 1;
                Assert.Equal("Argumentos inválidos", ((Result)await service.Create(existing)).Message);
                Assert.Equal("Argumentos inválidos", ((Result)await service.UpdateCharge(item())).Message);
            }
            // Without a context, List is empty, Get gives null and even a valid Create is refused.
            foreach (var (service, item) in Services(null))
            {
                Assert.Empty(service.List());
                Assert.Null(await service.Get(1));
                Assert.Equal("Argumentos inválidos", ((Result)await service.Create(item())).Message);
            }
        }

        [Fact]
        public async Task An_unknown_id_changes_nothing_and_a_refused_write_fails_and_is_logged()
        {
            var priorities = new MaintenancePriorityService(_context);
            // Updating an Id no row has still reports success, and the Get below shows that no row
            // was made.
            Assert.True((await priorities.UpdateCharge(new MaintenancePriority { Id = int.MaxValue, Name = "Nobody" })).Success);
            Assert.Null(await priorities.Get(int.MaxValue));

            var technician = new Technician { Name = "Rui" };
            await new TechnicianService(_context).Create(technician);
            var appender = new MemoryAppender();
            // Adds a memory appender to the services' log4net repository, so the events logged by
            // the failing write can be read back.
            BasicConfigurator.Configure(LogManager.GetRepository(typeof(InterventionService).Assembly), appender);
            // No status has Id int.MaxValue, so the insert breaks the foreign key.
            var result = await new InterventionService(_context).Create(new Intervention { PriorityId = 3, StatusId = int.MaxValue, TecnicianId = technician.Id });

            Assert.False(result.Success);
            var logged = appender.GetEvents().Single(e => e.Level == Level.Fatal);
            // The failure is logged once at Fatal, with the same message the Result carries and
            // the PostgreSQL foreign-key error as its base exception.
            Assert.Equal(result.Message, logged.RenderedMessage);
            Assert.Equal(PostgresErrorCodes.ForeignKeyViolation, ((PostgresException)logged.ExceptionObject.GetBaseException()).SqlState);
        }

        /// <summary>
        /// dynamic lets one helper drive all four lookup services. Its results are cast to Result,
        /// int or string before xUnit compares them.
        /// </summary>
        private static async Task CreateListGetUpdate(dynamic service, dynamic item, dynamic change)
        {
            Assert.True(((Result)await service.Create(item)).Success);
            int id = item.Id;
            Assert.Contains(id, ((IEnumerable<dynamic>)service.List()).Select(x => (int)x.Id));
            Assert.Equal((string)item.Name, (string)(await service.Get(id)).Name);
            // change is a separate object given only the Id, so the update is found by Id and not
            // by the tracked instance.
            change.Id = id;
            change.Name = "Renamed";
            Assert.True(((Result)await service.UpdateCharge(change)).Success);
            Assert.Equal("Renamed", (string)(await service.Get(id)).Name);
        }

        /// <summary>
        /// Pairs each of the five services with a factory of blank entities, so each call to Item
        /// gives a new object; context may be null.
        /// </summary>
        private static (dynamic Service, Func<dynamic> Item)[] Services(IMaintenanceDbContext context) => new (dynamic, Func<dynamic>)[]
        {
            (new InterventionService(context), () => new Intervention()),
            (new MaintenancePriorityService(context), () => new MaintenancePriority()),
            (new MaintenanceStatusService(context), () => new MaintenanceStatus()),
            (new MaterialService(context), () => new Material()),
            (new TechnicianService(context), () => new Technician()),
        };

        /// <summary>
        /// Copies the configured connection string, replacing the host with Settings.DataSource and
        /// the database with the one named.
        /// </summary>
        internal static string ConnectionString(string database) => new NpgsqlConnectionStringBuilder(
            ConfigurationManager.ConnectionStrings["MaintenanceDbContext"].ConnectionString) { Host = Settings.DataSource, Database = database }.ConnectionString;

        /// <summary>
        /// Connects to the postgres database, because PostgreSQL cannot drop the database a session
        /// is connected to; the statement returns no rows, so Rows gives an empty list.
        /// </summary>
        internal static void Drop(string database) => Rows("postgres", "DROP DATABASE IF EXISTS \"" + database + "\" WITH (FORCE)");

        private static List<string> Rows(string database, string sql, string table = null)
        {
            using (var connection = new NpgsqlConnection(ConnectionString(database)))
            using (var command = new NpgsqlCommand(sql, connection))
            {
                if (table != null) command.Parameters.AddWithValue("table", table);
                connection.Open();
                var rows = new List<string>();
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read()) rows.Add(reader.GetString(0));
                }
                return rows;
            }
        }
    }
}
