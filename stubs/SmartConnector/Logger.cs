// Stand-in for the integration host's logger: writes each entry to standard error. See README.md.
using System;

namespace SxL.Common
{
    public enum LogCategory
    {
        Processor
    }

    public static class Logger
    {
        public static void LogInfo(string message) => Write("INFO", null, message);

        public static void LogInfo(LogCategory category, string message) => Write("INFO", category, message);

        public static void LogDebug(string message) => Write("DEBUG", null, message);

        public static void LogDebug(LogCategory category, string message) => Write("DEBUG", category, message);

        public static void LogError(string message) => Write("ERROR", null, message);

        /// <summary>
        /// The message is written as it stands, followed by the details; it is not a format string.
        /// </summary>
        public static void LogError(LogCategory category, string message, params object[] details) => Write("ERROR", category, string.Join(" ", message, string.Join(" ", details)));

        public static void LogError(LogCategory category, Exception exception) => Write("ERROR", category, exception.ToString());

        private static void Write(string level, LogCategory? category, string message)
        {
            Console.Error.WriteLine($"{DateTime.Now:O} {level} {category} {message}");
        }
    }
}
