/*
 * Reads and writes interventions through an injected maintenance context. List and Get build
 * untracked queries that also load each intervention's materials, status and priority. Create and
 * UpdateCharge check the Id, queue a change, and let Execute save it and turn any exception into a
 * failed Result.
 */
using VELTADEX.Maintenance.Entities;
using VELTADEX.UTL;
using VELTADEX.UTL.Helper;
using log4net;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace VELTADEX.Maintenance.Services
{
    public class InterventionService : IDisposable
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(InterventionService));
        /// <summary>
        /// May be null; each method then returns an empty query, null or a failed Result without
        /// touching the database.
        /// </summary>
        private readonly IMaintenanceDbContext _context;

        public InterventionService(IMaintenanceDbContext dbContext)
        {
            _context = dbContext;
        }

        public IQueryable<Intervention> List()
        {
            if (_context == null)
            {
                return new List<Intervention>().AsQueryable();
            }

            try
            {
                // The query is deferred, so this try only covers building it; the database is read
                // when the caller enumerates the result.
                return _context
                    .Interventions
                    .Include(sel => sel.Materials)
                    .Include(sel => sel.Status)
                    .Include(sel => sel.Priority)
                    .AsNoTracking();
            }
            catch (Exception e)
            {
                if (log.IsFatalEnabled) log.Fatal(e.Message, e);
                throw;
            }
        }

        public async Task<Intervention> Get(Int32 id)
        {
            if (_context == null)
            {
                return null;
            }

            try
            {
                // Gives null when no row has this id, the same value as when there is no context.
                return await _context
                    .Interventions
                    .Include(sel => sel.Materials)
                    .Include(sel => sel.Status)
                    .Include(sel => sel.Priority)
                    .AsNoTracking()
                    .FirstOrDefaultAsync(sel => sel.Id == id);
            }
            catch (Exception e)
            {
                if (log.IsFatalEnabled) log.Fatal(e.Message, e);
                throw;
            }
        }

        public async Task<Result> Create(Intervention data)
        {
            // Only new records pass: an Id of 5 returns the failure without saving, while 0 goes
            // on to Add.
            if (data.Id > 0 || _context == null)
            {
                return new Result(false, "Argumentos inválidos");
            }
            // Add marks every untracked object reachable from data as new, so clearing these
            // references keeps their objects from being inserted too; Materials is left in place.
            data.Priority = null;
            data.Status = null;
            data.Tecnician = null;

            return
                await
                    Execute(
                        () =>
                        {
                            _context.Interventions.Add(data);
                        });
        }

        public async Task<Result> UpdateCharge(Intervention data)
        {
            if (data.Id == 0 || _context == null)
            {
                return new Result(false, "Argumentos inválidos");
            }
            data.Priority = null;
            data.Status = null;
            data.Tecnician = null;

            return
                await
                    Execute(
                        () =>
                        {
                            // Loaded with tracking so SetValues marks the changed scalar columns
                            // for SaveChangesAsync; when no row matches, nothing changes and
                            // Execute still reports success.
                            var model = _context.Interventions.FirstOrDefault(sel => sel.Id == data.Id);
                            if (model != null) _context.Entry(model).CurrentValues.SetValues(data);
                        });
        }

        /// <summary>
        /// Exceptions thrown by the action itself, such as the lookup in UpdateCharge, are caught
        /// here along with save errors and returned as a failed Result rather than rethrown.
        /// </summary>
        private async Task<Result> Execute(Action action)
        {
            try
            {
                action();
                await _context.SaveChangesAsync();
                return new Result(true);
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException ex)
            {
                // Joins the validation messages: one entity with errors X and Y and another with Z
                // give X;Y;Z.
                if (log.IsFatalEnabled) log.Fatal(ex.Message + " -----> " + ex.EntityValidationErrors.Select(sel => sel.ValidationErrors.Select(x => x.ErrorMessage).Aggregate((prev, curr) => prev + ";" + curr)).Aggregate((prev, curr) => prev + ";" + curr), ex);
                return new Result(false, ex.Message);
            }
            catch (Exception ex)
            {
                if (log.IsFatalEnabled) log.Fatal(ex.Message, ex);
                return new Result(false, ex.Message);
            }
        }


        /// <summary>
        /// Empty, so the injected context is not disposed by this service.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
