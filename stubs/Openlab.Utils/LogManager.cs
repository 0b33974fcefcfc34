// Stand-in for the maker's Openlab.Utils library, which can't be had here: the error log, a text
// file beside the program.
using System;
using System.IO;

namespace Openlab.Utils
{
    public static class LogManager
    {
        private static readonly object sync = new object();

        public static void Error(string message)
        {
            Error(message, null);
        }

        public static void Error(string message, Exception ex)
        {
            lock (sync)
            {
                File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "error.log"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + message + (ex == null ? string.Empty : " " + ex) + Environment.NewLine);
            }
        }
    }
}
