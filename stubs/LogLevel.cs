// Stands in for EPNetUtils.Core.LogLevel (the maker's EPNetUtils.dll).
// The log levels the library's callers name; a plain enumeration, no behaviour.
namespace EPNetUtils.Core
{
    public enum LogLevel
    {
        Verbose,
        Debug,
        Info,
        Error,
        DEBUG,
        INFO,
        ERROR,
        DO_DEBUG,
        DO_ERROR
    }
}
