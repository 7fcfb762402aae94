/*
 * Contract that reports an error's class, message, severity and stack trace, and gives its own
 * name.
 */
namespace Jalbelio.Crash
{
    public interface ICrashReporter
    {
        void Report(string errorClass, string message, string severity, string stackTrace);

        string GetName();
    }
}
