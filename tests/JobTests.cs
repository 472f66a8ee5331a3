using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

namespace PeriBoyHost.Tests
{
    // The jobs of shared/JOBS.md, each through the built program against the server stand-in.
    public class JobTests
    {
        const string Ready = "post window:ready", Close = "post window:close";

        // Jobs 1 and 13: the page loads, window:close ends the run with 0, and host.log, dropped at start
        // once over 256 KiB, has "date pid +ms text" lines.
        [Fact]
        public void StartLoadsThePageAndClosesOnWindowClose()
        {
            using (var server = new Server("Office"))
            {
                string data = Host.NewData();
                File.WriteAllText(Path.Combine(data, "host.log"), new string('x', 256 * 1024 + 1));
                using (var host = new Host(server.Url, data))
                {
                    host.Next("loaded " + server.Url + " ok");
                    host.Send(Close);
                    Assert.Equal(0, host.Exit());
                    string[] lines = host.Log.Split(new[] { "\r\n" }, System.StringSplitOptions.RemoveEmptyEntries);
                    Assert.Contains(" start url=" + server.Url + " os=", lines[0]);
                    Assert.Contains(lines, l => l.Contains("page loaded ok=True"));
                    Assert.All(lines, l => Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3} pid \d+ \+\d+ ms  \S", l));
                }
            }
        }

        [Fact]
        public void BadArgumentsExitWithTwoAndNoWindow()
        {
            string data = Host.NewData();
            using (var host = new Host("ftp://127.0.0.1/", data))
            {
                Assert.Equal(2, host.Exit());
                Assert.False(File.Exists(Path.Combine(data, "host.log")));
            }
        }

        // Job 4: the rectangle of window.json is where the window opens and what it saves on close; an
        // off-screen one gives the centred default (the tests' display has room for 1440x900 and the margin).
        [Fact]
        public void PlacementIsSavedOnCloseAndUsedAtTheNextStart()
        {
            using (var server = new Server("Office"))
            {
                string data = Host.NewData(), file = Path.Combine(data, "window.json");
                const string Kept = "{\"x\": 100, \"y\": 120, \"w\": 1000, \"h\": 700, \"max\": false}";
                File.WriteAllText(file, Kept);
                StartAndClose(server, data);
                Assert.Equal(Kept, File.ReadAllText(file).Trim());

                File.WriteAllText(file, Kept.Replace("\"x\": 100", "\"x\": -9000"));
                StartAndClose(server, data);
                var wa = Screen.PrimaryScreen.WorkingArea;
                Assert.Equal(string.Format("{{\"x\": {0}, \"y\": {1}, \"w\": 1440, \"h\": 900, \"max\": false}}",
                    wa.X + (wa.Width - 1440) / 2, wa.Y + (wa.Height - 900) / 2), File.ReadAllText(file).Trim());
            }
        }

        static void StartAndClose(Server server, string data)
        {
            var host = new Host(server.Url, data);
            host.Next("loaded");
            host.Send(Close);
            Assert.Equal(0, host.Exit());
        }

        // Job 5: a page that says nothing gets the title bar 400 ms after DOMContentLoaded; window:ready
        // then makes the window frameless and posts its state.
        [Fact]
        public void FrameFollowsThePage()
        {
            using (var server = new Server("Office"))
            using (var host = new Host(server.Url, Host.NewData()))
            {
                host.Next("loaded");
                host.WaitLog("page has no caption buttons: normal title bar");
                host.Send(Ready);
                host.WaitLog("page draws the caption buttons: frameless");
                Assert.StartsWith("posted {\"periboyWindow\": 1, ", host.Next("posted"));
                host.Send(Close);
                Assert.Equal(0, host.Exit());
            }
        }

        // Jobs 6 and 8: minimise and maximise are taken (with no window manager nothing grants them, so the
        // window stays normal), the state posted on ready says so, and window:close ends the run.
        [Fact]
        public void WindowCommandsAndTheStatePostedToThePage()
        {
            using (var server = new Server("Office"))
            using (var host = new Host(server.Url, Host.NewData()))
            {
                host.Next("loaded");
                host.Send("post window:minimize");
                host.Send("post window:maximize");
                host.Send(Ready);
                Assert.Matches("^posted \\{\"periboyWindow\": 1, \"maximized\": false, \"active\": (true|false), \"maxHover\": false\\}$",
                    host.Next("posted"));
                host.Send(Close);
                Assert.Equal(0, host.Exit());
            }
        }

        // Job 9: the home page names the site's printers (the name cut at 80 characters, at most 32 origins);
        // one of them loads in the window and learns where home is, and its own site: message changes nothing.
        [Fact]
        public void SitePrintersLoadInTheWindowAndLearnWhereHomeIs()
        {
            using (var home = new Server("Office"))
            using (var annex = new Server("Annex"))
            using (var host = new Host(home.Url, Host.NewData()))
            {
                host.Next("loaded " + home.Url + " ok");
                string name = "Office" + new string('-', 80), others = "";
                for (int port = 2; port < 42; port++) others += "\\nhttp://127.0.0.1:" + port;
                host.Send("post site:" + name + "\\n" + annex.Url.TrimEnd('/') + others);   // 41 origins, 32 kept
                host.Send(Ready);
                Assert.StartsWith("posted {\"periboyWindow\"", host.Next("posted"));
                host.Send("click " + annex.Url);
                Assert.Equal("loaded " + annex.Url + " ok", host.Next(""));   // home is not told where home is
                host.Send("post site:Annex\\nhttp://127.0.0.1:1");
                host.Send(Ready);
                Assert.Equal("posted {\"periboyHome\": {\"url\": \"" + home.Url + "\", \"name\": \"" + name.Substring(0, 80) + "\"}}",
                    host.Next("posted {\"periboyHome\""));
                host.Send(Close);
                Assert.Equal(0, host.Exit());
                Assert.Single(Regex.Matches(host.Log, "site printers allowed in the window: 32").Cast<Match>());
            }
        }

        // Job 10: a link to another origin and window.open of a web address go to the browser, not the
        // window (Mono's shell execute finds none here: "could not open"); other schemes are not opened.
        [Fact]
        public void ForeignLinksLeaveForTheBrowser()
        {
            using (var server = new Server("Office"))
            using (var host = new Host(server.Url, Host.NewData()))
            {
                host.Next("loaded");
                host.Send("click http://example.invalid/page");
                host.Send("open http://example.invalid/popup");
                host.Send("open mailto:someone@example.invalid");
                host.Send("open file:///etc/hostname");
                host.Send(Close);
                Assert.Equal(0, host.Exit());
                string log = host.Log;
                Assert.Single(Regex.Matches(log, "page loaded").Cast<Match>());
                Assert.Contains("could not open http://example.invalid/page", log);
                Assert.Contains("could not open http://example.invalid/popup", log);
                Assert.Contains("not opened in the browser (not a web link): mailto:someone@example.invalid", log);
                Assert.Contains("not opened in the browser (not a web link): file:///etc/hostname", log);
            }
        }
    }
}
