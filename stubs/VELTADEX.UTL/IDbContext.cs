// Stand-in for VELTADEX.UTL.Interfaces.IDbContext of the maker's VELTADEX.UTL library, which is
// not served: only the members that VELTADEX.Maintenance calls.
using System.Data.Entity.Infrastructure;
using System.Threading.Tasks;

namespace VELTADEX.UTL.Interfaces
{
    public interface IDbContext
    {
        DbEntityEntry<TEntity> Entry<TEntity>(TEntity entity) where TEntity : class;

        Task<int> SaveChangesAsync();
    }
}
