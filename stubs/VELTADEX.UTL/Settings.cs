// Stand-in for VELTADEX.UTL.Settings of the maker's VELTADEX.UTL library, which is not served: the
// running program's appSettings.
using System.Configuration;

namespace VELTADEX.UTL
{
    public static class Settings
    {
        public static string DataSource => ConfigurationManager.AppSettings["DataSource"];
    }
}
