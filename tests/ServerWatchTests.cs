using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace PeriBoyHost.Tests
{
    public class ServerWatchTests
    {
        // Job 11: with the server stopped, the window closes itself once 20 s have gone without an answer.
        [Fact]
        public void WindowClosesWhenTheServerStopsAnswering()
        {
            var server = new Server("Office");
            using (var host = new Host(server.Url, Host.NewData()))
            {
                host.Next("loaded");
                server.Dispose();
                var gone = Stopwatch.StartNew();
                Assert.Equal(0, host.Exit(45000));
                Assert.InRange(gone.Elapsed.TotalSeconds, 17.5, 45);    // the last answer came up to 2 s before the stop
                Assert.Contains("closing the window", host.Log);
            }
        }

        // A 200 that does not say "periboy" is somebody else's server: silence. The ping goes to /api/ping of
        // the page's origin.
        [Fact]
        public async Task OnlyAnAnswerSayingPeriboyCounts()
        {
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            string origin = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/";
            port.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add(origin + "api/ping/");
            listener.Start();
            try
            {
                var answers = typeof(ServerWatch).GetMethod("Answers", BindingFlags.NonPublic | BindingFlags.Static);
                foreach (string body in new[] { "{\"app\": \"periboy-lookalike\"}", "{\"app\": \"periboy\"}" })
                {
                    Task<bool> asked = Task.Run(() => (bool)answers.Invoke(null, new object[] { new Uri(origin + "printers/3?tab=jobs") }));
                    HttpListenerContext c = listener.GetContext();
                    Assert.Equal("/api/ping", c.Request.Url.AbsolutePath);
                    byte[] b = Encoding.UTF8.GetBytes(body);
                    c.Response.OutputStream.Write(b, 0, b.Length);
                    c.Response.Close();
                    Assert.Equal(body.Contains("\"periboy\""), await asked);
                }
            }
            finally { listener.Close(); }
        }

        // The update marker sits in the data folder's parent, however the folder is spelt, and counts only
        // while under three minutes old.
        [Fact]
        public void UpdateMarkerCountsOnlyWhileFresh()
        {
            string data = Host.NewData();
            string marker = Path.Combine(Path.GetDirectoryName(data), "_update", "restart-pending");
            Directory.CreateDirectory(Path.GetDirectoryName(marker));
            File.WriteAllText(marker, "");
            var present = typeof(ServerWatch).GetMethod("UpdateMarkerPresent", BindingFlags.NonPublic | BindingFlags.Instance);
            using (var watch = new ServerWatch(() => new Uri("http://127.0.0.1:1/"), data + "/", () => { }))
            {
                Assert.True((bool)present.Invoke(watch, null));
                File.SetLastWriteTimeUtc(marker, DateTime.UtcNow.AddMinutes(-4));
                Assert.False((bool)present.Invoke(watch, null));
            }
            Directory.Delete(Path.GetDirectoryName(data), true);
        }
    }
}
