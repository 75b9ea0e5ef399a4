/*
 * Declares a delegate type that passes one log message string to a handler.
 */
namespace DAL
{
    public class AnyConnectionHelper
    {
        public delegate void dlgSchreibeLog(string sMessage);
    }
}
