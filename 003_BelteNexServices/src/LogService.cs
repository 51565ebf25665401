/*
 * Defines log types and a logger that takes the current page, previous page, stack and message.
 */
namespace BelteNex.Services
{
    public enum LogType
    {
        INFO,
        WARNING,
        EXCEPTION,
        ERROR,
        /// <summary>
        /// This is a separate value from ERROR.
        /// </summary>
        Error,
        CatchError,
        DART_ERROR,
        Ios
    }

    public interface ILoggerService
    {
        void Log(string currentPage, string prevPage, string logStack, string message, LogType type);
    }
}
