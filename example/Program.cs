/*
 * Runs each maintenance service once against the configured database and prints what each call
 * returns. Main opens one context and hands it to all five services. Names creates two rows for
 * each of the four lookup kinds, then reads one back, renames it and reads it again. The created
 * objects carry the Ids that key two interventions, each with two materials. The first
 * intervention is then reread, given a start date and updated, and this run's interventions are
 * listed. A create with an Id already set ends the run with a refused result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using log4net.Config;
using VELTADEX.Maintenance;
using VELTADEX.Maintenance.Entities;
using VELTADEX.Maintenance.Services;
using VELTADEX.UTL.Helper;

/// <summary>
/// The host's part: App.config names the database, the provider and the migrating initializer;
/// this program makes the context and the services and calls each of them.
/// </summary>
internal static class Program
{
    private static async Task Main()
    {
        // Gives the services' log4net repository a console appender, so anything they log appears
        // between the printed results.
        BasicConfigurator.Configure(LogManager.GetRepository(typeof(InterventionService).Assembly));
        using (var context = new MaintenanceDbContext())
        {
            // The interventions below take the first priority, status and technician and both
            // materials by the Ids these rows got on insert.
            var priority = await Names("Priority", new MaintenancePriorityService(context), n => new MaintenancePriority { Name = n });
            var status = await Names("Status", new MaintenanceStatusService(context), n => new MaintenanceStatus { Name = n });
            var material = await Names("Material", new MaterialService(context), n => new Material { Name = n });
            var technician = await Names("Technician", new TechnicianService(context), n => new Technician { Name = n });

            var interventions = new InterventionService(context);
            var created = new List<Intervention>();
            foreach (var observations in new[] { "Leaking pipe", "Broken lamp" })
            {
                var intervention = new Intervention
                {
                    CommonholdId = "A-1", PriorityId = priority[0].Id, StatusId = status[0].Id, TecnicianId = technician[0].Id,
                    TecnicianRate = 12.5m, Observations = observations, CreatedOn = DateTime.Now, CreatedBy = 1,
                    Materials = new List<InterventionMaterial> { new InterventionMaterial { MaterialId = material[0].Id }, new InterventionMaterial { MaterialId = material[1].Id } }
                };
                // Relies on Create writing the generated Id back into intervention, which is read
                // again below through created.
                Print("Intervention create", await interventions.Create(intervention));
                created.Add(intervention);
            }
            var started = await interventions.Get(created[0].Id);
            started.DateStart = DateTime.Today;
            Print("Intervention update " + started.Id, await interventions.UpdateCharge(started));
            // Identity Ids only grow, so Id >= firstId keeps the interventions made in this run
            // and skips rows left by earlier runs.
            var firstId = created[0].Id;
            foreach (var i in interventions.List().Where(i => i.Id >= firstId))
            {
                // Status and Priority are read through navigation properties, so List must load
                // them; the second intervention prints no start date because only the first got
                // one.
                Console.WriteLine($"  Intervention {i.Id}: {i.Observations}, started {i.DateStart:d}, status {i.Status.Name}, priority {i.Priority.Name}, materials {string.Join(" ", i.Materials.Select(m => m.MaterialId))}");
            }
            // An Id already set counts as invalid input, so this prints a refusal with the
            // service's message and inserts nothing.
            Print("Intervention create with Id 1", await interventions.Create(new Intervention { Id = 1 }));
        }
    }

    /// <summary>
    /// Creates two named items, lists them, gets the first by Id, renames it and shows it again.
    /// </summary>
    private static async Task<dynamic[]> Names(string kind, dynamic service, Func<string, dynamic> make)
    {
        // dynamic lets one method drive all four lookup services through their Create, List, Get
        // and UpdateCharge; a member one of them lacks fails only at run time.
        var first = make(kind + " A");
        var second = make(kind + " B");
        Print(kind + " create", await service.Create(first));
        Print(kind + " create", await service.Create(second));
        foreach (var item in service.List()) Console.WriteLine($"  {kind} {item.Id}: {item.Name}");
        var found = await service.Get(first.Id);
        found.Name = kind + " A, renamed";
        Print(kind + " update " + found.Id, await service.UpdateCharge(found));
        // Reads the row again after the update, so the printed name is what the database holds.
        Console.WriteLine($"  {kind} {found.Id}: {(await service.Get(first.Id)).Name}");
        return new[] { first, second };
    }

    /// <summary>
    /// Prints "ok" for a successful Result, otherwise "refused, " followed by its message.
    /// </summary>
    private static void Print(string call, Result result)
        => Console.WriteLine(call + ": " + (result.Success ? "ok" : "refused, " + result.Message));
}
