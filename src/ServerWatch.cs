using System;
using System.IO;
using System.Net;
using System.Threading;

namespace PeriBoyHost {
  // Checks that it is still the same server answering, and closes the window once it is clear that it
  // is not. A reply that is not ours counts the same as silence; after GoneAfter without an answer the
  // window closes.
  // An "update pending" marker extends the wait to two minutes so an update or a repair does not end
  // with the window taken away mid-install. The marker ages out, so a hard kill of the updater does not
  // disable this for the next start.
  internal sealed class ServerWatch : IDisposable {
    public static readonly TimeSpan GoneAfter = TimeSpan.FromSeconds(20);
    public static readonly TimeSpan UpdateGoneAfter = TimeSpan.FromSeconds(120);
    private static readonly TimeSpan MarkerMaxAge = TimeSpan.FromSeconds(180);
    public const int PollMs = 2000;
    public const int RequestTimeoutMs = 3000;

    private readonly Func<Uri> address;     // read on every poll
    private readonly string marker;
    private readonly Action onGone;
    private readonly Timer timer;
    private bool down, updating, gone;
    private int busy;                       // the 3 s request is slower than the 2 s tick
    private DateTime lastAnswer = DateTime.UtcNow;

    public ServerWatch(Func<Uri> address, string dataDir, Action onGone) {
      this.address = address; this.onGone = onGone;
      // The marker sits next to the data folder, in its parent, not inside it; a trailing
      // separator is trimmed so the parent is found correctly.
      string root = Path.GetDirectoryName(Path.GetFullPath(dataDir).TrimEnd('\\', '/'));
      marker = Path.Combine(root ?? dataDir, "_update", "restart-pending");
      timer = new Timer(_ => Tick(), null, PollMs, PollMs);
    }

    private void Tick() {
      // Once closing has been requested no further tick runs, so onGone is called at most once;
      // the exchange skips ticks while a slow request is still open.
      if (gone || Interlocked.Exchange(ref busy, 1) == 1) return;
      try {
        var now = DateTime.UtcNow;
        if (Answers(address())) {
          if (down) Log.Write("server answers again after " + (now - lastAnswer).TotalSeconds.ToString("0") + " s");
          // Any good answer resets the clock and the update allowance, so only a continuous outage
          // counts.
          lastAnswer = now;
          down = updating = false;
          return;
        }
        if (!down) { down = true; Log.Write("server not answering"); }
        // Checked only while down, and once seen it stays in effect until the server answers
        // again, even if the marker ages out meanwhile.
        if (!updating && UpdateMarkerPresent()) {
          updating = true;
          Log.Write("an update is installing; waiting up to " + UpdateGoneAfter.TotalSeconds + " s");
        }
        var gap = updating ? UpdateGoneAfter : GoneAfter;
        // With a 2 s tick and a 3 s timeout, the close comes some seconds after the 20 s or 120 s
        // limit, not exactly on it.
        if (now - lastAnswer >= gap) {
          gone = true;
          Log.Write("server gone for " + (now - lastAnswer).TotalSeconds.ToString("0") + " s; closing the window");
          // Runs on a thread-pool thread, so onGone must marshal to the UI thread itself.
          onGone();
        }
      } catch (Exception e) { Log.Write("server watch: " + e.GetType().Name + ": " + e.Message); } finally { Interlocked.Exchange(ref busy, 0); }
    }

    // "periboy" in the reply is the cheap answer to "is it PeriBoy that is listening".
    private static bool Answers(Uri page) {
      try {
        // Only scheme, host and port of the current page are kept; its path and query are replaced
        // by the ping path.
        var r = (HttpWebRequest)WebRequest.Create(new UriBuilder(page.Scheme, page.Host, page.Port,
                                                                 "/api/ping").Uri);
        r.Timeout = RequestTimeoutMs; r.ReadWriteTimeout = RequestTimeoutMs;
        r.Proxy = null;                     // a corporate proxy must not be asked about 127.0.0.1
        r.KeepAlive = false;
        r.UserAgent = "PeriBoyHost";
        using (var resp = (HttpWebResponse)r.GetResponse())
        using (var s = new StreamReader(resp.GetResponseStream())) {
          return resp.StatusCode == HttpStatusCode.OK && s.ReadToEnd().Contains("\"periboy\"");
        }
      } catch (Exception) { return false; }
    }

    private bool UpdateMarkerPresent() {
      // A marker older than three minutes counts as absent, so one left behind by a killed updater
      // stops taking effect.
      try { return File.Exists(marker) && DateTime.UtcNow - File.GetLastWriteTimeUtc(marker) < MarkerMaxAge; }
      catch (Exception) { return false; }
    }

    public void Dispose() { timer.Dispose(); }
  }
}
