// Stand-in for VELTADEX.UTL.ConnectionTools of the maker's VELTADEX.UTL library, which is not
// served. It writes the keywords of Npgsql, the provider that runs here in place of SQL Server.
using System.Configuration;
using System.Data.Entity;
using Npgsql;

namespace VELTADEX.UTL
{
    public static class ConnectionTools
    {
        /// <summary>
        /// Rewrites the context's connection string before use: a value passed empty (or false)
        /// keeps what the configured connection string holds, any other replaces it.
        /// </summary>
        public static void ChangeDatabase(this DbContext source, string initialCatalog = "", string dataSource = "",
            string userId = "", string password = "", bool integratedSecurity = false, string configConnectionStringName = "")
        {
            var connection = source.Database.Connection;
            var builder = new NpgsqlConnectionStringBuilder(string.IsNullOrEmpty(configConnectionStringName)
                ? connection.ConnectionString
                : ConfigurationManager.ConnectionStrings[configConnectionStringName].ConnectionString);
            if (!string.IsNullOrEmpty(initialCatalog)) builder.Database = initialCatalog;
            if (!string.IsNullOrEmpty(dataSource)) builder.Host = dataSource;
            if (!string.IsNullOrEmpty(userId)) builder.Username = userId;
            if (!string.IsNullOrEmpty(password)) builder.Password = password;
            // Npgsql has no Integrated Security keyword: without a user and password it signs in as
            // the system's user, through GSS where the server asks for it.
            if (integratedSecurity) builder.Username = builder.Password = null;
            connection.ConnectionString = builder.ConnectionString;
        }
    }
}
