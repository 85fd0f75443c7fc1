// Stand-in for VELTADEX.UTL.Helper.Result of the maker's VELTADEX.UTL library, which is not served:
// the outcome of a write, with the message of a failure.
namespace VELTADEX.UTL.Helper
{
    public class Result
    {
        public Result(bool success, string message = null)
        {
            Success = success;
            Message = message;
        }

        public bool Success { get; }

        public string Message { get; }
    }
}
