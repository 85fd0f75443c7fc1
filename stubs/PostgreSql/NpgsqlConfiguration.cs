// Stands in for SQL Server and its EF6 provider: registers the PostgreSQL provider under the
// invariant name "Npgsql". A program names this class in its config (entityFramework
// codeConfigurationType) and gives its connection string providerName="Npgsql".
using System.Data.Entity;
using Npgsql;

namespace PostgreSql
{
    public class NpgsqlConfiguration : DbConfiguration
    {
        public NpgsqlConfiguration()
        {
            SetProviderFactory("Npgsql", NpgsqlFactory.Instance);
            SetProviderServices("Npgsql", NpgsqlServices.Instance);
            SetMigrationSqlGenerator("Npgsql", () => new NpgsqlMigrationSqlGenerator());
        }
    }
}
