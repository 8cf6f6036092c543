/*
 * Log levels ordered by rising severity, from All up to None.
 */
namespace BestHTTP.Logger
{
    public enum Loglevels : byte
    {
        All,
        Information,
        Warning,
        Error,
        Exception,
        None
    }
}
