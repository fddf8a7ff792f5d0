// Stand-in for Unity's UnityEngine.Debug: each call writes one line to standard output.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(string message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(string message)
        {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogError(string message)
        {
            Console.WriteLine("Error: " + message);
        }
    }
}
