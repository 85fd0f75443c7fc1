/*
 * Reads and writes materials through an injected context. List and Get give untracked results, and
 * Create and UpdateCharge check the Id and hand the change to Execute, which saves it and turns
 * any exception into a failed Result.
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
    public class MaterialService : IDisposable
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(MaterialService));
        /// <summary>
        /// When null, reads return an empty query or null and writes return a failure.
        /// </summary>
        private readonly IMaintenanceDbContext _context;

        public MaterialService(IMaintenanceDbContext dbContext)
        {
            _context = dbContext;
        }

        public IQueryable<Material> List()
        {
            if (_context == null)
            {
                return new List<Material>().AsQueryable();
            }

            try
            {
                // Deferred query: it reaches the database only when enumerated, outside this try.
                return _context
                    .Materials
                    .AsNoTracking();
            }
            catch (Exception e)
            {
                if (log.IsFatalEnabled) log.Fatal(e.Message, e);
                throw;
            }
        }

        public async Task<Material> Get(Int32 id)
        {
            if (_context == null)
            {
                return null;
            }

            try
            {
                // Null when no material has this id.
                return await _context
                    .Materials
                    .AsNoTracking()
                    .FirstOrDefaultAsync(sel => sel.Id == id);
            }
            catch (Exception e)
            {
                if (log.IsFatalEnabled) log.Fatal(e.Message, e);
                throw;
            }
        }

        public async Task<Result> Create(Material data)
        {
            // Rejects positive Ids as existing records; Id 7 fails, Id 0 is added.
            if (data.Id > 0 || _context == null)
            {
                return new Result(false, "Argumentos inválidos");
            }

            return
                await
                    Execute(
                        () =>
                        {
                            _context.Materials.Add(data);
                        });
        }

        public async Task<Result> UpdateCharge(Material data)
        {
            // Only Id 0 fails this check; negative Ids continue and match no row.
            if (data.Id == 0 || _context == null)
            {
                return new Result(false, "Argumentos inválidos");
            }

            return
                await
                    Execute(
                        () =>
                        {
                            // Tracked so SetValues changes are picked up by SaveChangesAsync; no
                            // matching row means nothing is saved and success is still returned.
                            var model = _context.Materials.FirstOrDefault(sel => sel.Id == data.Id);
                            if (model != null) _context.Entry(model).CurrentValues.SetValues(data);
                        });
        }

        /// <summary>
        /// Save failures are logged and converted into Result(false, message) instead of being
        /// rethrown.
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
                // Validation messages are joined with semicolons across all entities, so X and Y
                // on one plus Z on another become X;Y;Z.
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
        /// Empty; the context is not disposed here.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
