/*
 * Appends lines to host.log in the data folder, each with local time, process id, milliseconds
 * since the process started, and the text. Before Init, or after Init fails, Write does nothing,
 * and write errors are dropped.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace PeriBoyHost
{
    static class Log
    {
        static readonly DateTime Started = Process.GetCurrentProcess().StartTime;
        static string path;

        public static void Init(string dataDir)
        {
            try
            {
                Directory.CreateDirectory(dataDir);
                path = Path.Combine(dataDir, "host.log");
                // Over 256 KiB the file is deleted, and only here at start.
                if (File.Exists(path) && new FileInfo(path).Length > 262144) File.Delete(path);
            }
            catch { path = null; }
        }

        public static void Write(string line)
        {
            if (path == null) return;
            int ms = (int)(DateTime.Now - Started).TotalMilliseconds;
            try
            {
                File.AppendAllText(path, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} pid {1} +{2} ms  {3}\r\n",
                    DateTime.Now, Process.GetCurrentProcess().Id, ms, line));
            }
            catch { }
        }
    }
}
