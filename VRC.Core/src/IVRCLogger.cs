/*
 * A logging contract with plain and format forms for messages, warnings and errors, plus
 * rate-limited forms that take a period in seconds.
 */
namespace VRC.Core
{
    public interface IVRCLogger
    {
        bool IsEnabled { get; }

        void LogOnceEvery(float seconds, string format);
        void LogOnceEveryFormat(float seconds, string format, params object[] args);

        void Log(string message);

        void LogFormat(string format, params object[] args);

        void LogWarning(string message);

        void LogWarningFormat(string format, params object[] args);

        void LogError(string message);

        void LogErrorFormat(string format, params object[] args);
    }
}
