/*
 * Logger that discards every message and reports itself disabled, for places that need an
 * IVRCLogger but want no output.
 */
using UnityEngine;

namespace VRC.Core
{
    public class NullLogger : IVRCLogger
    {
        public bool IsEnabled => false;

        public void LogOnceEvery(float seconds, string format) { }
        public void LogOnceEveryFormat(float seconds, string format, params object[] args) { }

        public void Log(string message) { }

        public void LogFormat(string format, params object[] args) { }

        public void LogWarning(string message) { }

        public void LogWarningFormat(string format, params object[] args) { }

        public void LogError(string message) { }

        public void LogErrorFormat(string format, params object[] args) { }
    }
}
