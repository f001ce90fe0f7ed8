// Stand-in for the host SDK's SxL.Common logging: writes each line to the console.
using System;

namespace SxL.Common
{
    public enum LogCategory
    {
        Api,
        Processor
    }

    public static class Logger
    {
        public static void LogInfo(LogCategory category, string message)
        {
            Write("INFO", category, message);
        }

        public static void LogDebug(LogCategory category, string message)
        {
            Write("DEBUG", category, message);
        }

        public static void LogError(LogCategory category, string message)
        {
            Write("ERROR", category, message);
        }

        public static void LogError(LogCategory category, Exception exception)
        {
            Write("ERROR", category, exception.ToString());
        }

        private static void Write(string level, LogCategory category, string message)
        {
            Console.WriteLine("{0:HH:mm:ss} {1} {2}: {3}", DateTime.Now, level, category, message);
        }
    }
}
