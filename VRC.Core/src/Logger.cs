/*
 * The two WithCategory methods format the text first, then add the prefix; LogErrorFormat hands
 * format and args to Unity unformatted and without a category.
 */
using UnityEngine;

namespace VRC.Core
{
    /// <summary>
    /// The library's log, written to the engine's console. A category, when given, prefixes the
    /// message; every category is enabled.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// Always true, so the category checks below never drop a message.
        /// </summary>
        public static bool CategoryIsEnabled(string category) => true;

        /// <summary>
        /// Only this method passes a context object, which Unity's console links the entry to.
        /// </summary>
        public static void Log(string message, string category = null, Object context = null)
        {
            Debug.Log(WithCategory(category, message), context);
        }

        public static void LogError(string message, string category = null)
        {
            Debug.LogError(WithCategory(category, message));
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
            Debug.LogErrorFormat(format, args);
        }

        public static void LogFormatWithCategory(string category, string format, params object[] args)
        {
            // string.Format runs here, so a format string that does not match args throws
            // FormatException from this call.
            if (CategoryIsEnabled(category)) Debug.Log(WithCategory(category, string.Format(format, args)));
        }

        public static void LogErrorFormatWithCategory(string category, string format, params object[] args)
        {
            if (CategoryIsEnabled(category)) Debug.LogError(WithCategory(category, string.Format(format, args)));
        }

        /// <summary>
        /// A null category leaves the message unchanged; an empty category still gives "[]
        /// message".
        /// </summary>
        private static string WithCategory(string category, string message) => category == null ? message : $"[{category}] {message}";
    }
}
