using System;

namespace Geometry
{
    /// <summary>
    /// Writes each message, formatted with its arguments, as one line to the console.
    /// </summary>
    public static class Logger
    {
        public static void Log(string message)
        {
            Console.WriteLine(message);
        }

        /// <summary>
        /// string.Format throws FormatException when format refers to more arguments than args
        /// holds.
        /// </summary>
        public static void Log(string format, object[] args)
        {
            Console.WriteLine(string.Format(format, args));
        }

        public static void Write(string message)
        {
            Log(message);
        }
    }
}
