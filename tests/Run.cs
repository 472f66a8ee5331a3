using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace PeriBoyHost.Tests
{
    // The app's server stand-in, stubs/server.py, on a free loopback port.
    sealed class Server : IDisposable
    {
        readonly Process p;
        public readonly string Url;             // http://127.0.0.1:PORT/

        public Server(string name)
        {
            p = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(Host.Root, "stubs", "server.py") + "\" 0 " + name)
            { UseShellExecute = false, RedirectStandardOutput = true });
            Url = p.StandardOutput.ReadLine().Substring("serving ".Length);
        }

        public void Dispose() { if (!p.HasExited) p.Kill(); p.WaitForExit(); }
    }

    // The built PeriBoyHost.exe started as the README starts it. The page's side goes to its standard input,
    // and what the host posts comes back on its standard output (stubs/WebView2).
    sealed class Host : IDisposable
    {
        readonly Process p;
        readonly BlockingCollection<string> output = new BlockingCollection<string>();
        public readonly string Data;

        public static string Root
        {
            get
            {
                string d = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(d, "stubs", "server.py"))) d = Path.GetDirectoryName(d.TrimEnd('/'));
                return d;
            }
        }

        // A data folder of its own, inside a folder of its own, as the launcher lays them out.
        public static string NewData()
        {
            string d = Path.Combine(Path.GetTempPath(), "periboy-" + Guid.NewGuid().ToString("N"), "data");
            Directory.CreateDirectory(d);
            return d;
        }

        public Host(string url, string data)
        {
            Data = data;
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PeriBoyHost.exe");
            p = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" --url " + url + " --data \"" + data + "\"")
            { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
            p.OutputDataReceived += (s, e) => { if (e.Data != null) output.Add(e.Data); };
            p.BeginOutputReadLine();
        }

        public string Log { get { return File.ReadAllText(Path.Combine(Data, "host.log")); } }

        public void Send(string line) { p.StandardInput.WriteLine(line); p.StandardInput.Flush(); }

        // The next line of standard output that starts with start; the lines before it are passed over.
        public string Next(string start)
        {
            string line;
            while (output.TryTake(out line, 15000)) if (line.StartsWith(start, StringComparison.Ordinal)) return line;
            throw new TimeoutException("no output line starting with " + start);
        }

        public void WaitLog(string text)
        {
            for (int i = 0; i < 150 && !Log.Contains(text); i++) Thread.Sleep(100);
            Assert.Contains(text, Log);
        }

        public int Exit(int ms = 15000)
        {
            Assert.True(p.WaitForExit(ms), "the host did not exit");
            return p.ExitCode;
        }

        public void Dispose()
        {
            if (!p.HasExited) p.Kill();
            try { Directory.Delete(Path.GetDirectoryName(Data), true); } catch (IOException) { }
        }
    }
}
