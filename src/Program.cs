using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace PeriBoyHost {
  internal static class Program {
    public const int ExitOk = 0;
    public const int ExitUsage = 2;
    public const int ExitNoRuntime = 3;
    public const int ExitInitFailed = 4;
    public const int ExitHandoffFailed = 5;

    [STAThread]
    private static int Main(string[] args) {
      var opt = Options.Parse(args);
      if (opt == null) return ExitUsage;   // the launcher always passes --url and --data; this is a bug, not a user state

      // Before the mutex decision: the second process's handoff lines must not overwrite
      // the first one's, which is most likely the one that explains a broken first start.
      Log.Init(opt.DataDir);
      Log.Write("start url=" + opt.Url + " os=" + Environment.OSVersion.Version);

      string installed = null;
      try { installed = CoreWebView2Environment.GetAvailableBrowserVersionString(); }
      catch (Exception e) { Log.Write("WebView2 runtime check failed: " + e.Message); }
      if (string.IsNullOrEmpty(installed)) { Log.Write("no WebView2 runtime; exit " + ExitNoRuntime); return ExitNoRuntime; }
      Log.Write("WebView2 runtime " + installed);

      // Local\, per user: two Windows accounts on one PC must not see each other's window.
      bool first;
      using (var mutex = new Mutex(true, MutexName(opt.DataDir), out first)) {
        // The mutex is held for the whole life of the window and released only when Main returns.
        if (!first) return Handoff(opt) ? ExitOk : ExitHandoffFailed;

        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        var form = new HostForm(opt);
        Application.Run(form);
        Log.Write("exit " + form.ExitCode);
        return form.ExitCode;
      }
    }

    // Per data directory rather than one for every install: two checkouts on one PC must both work.
    private static string MutexName(string dataDir) {
      using (var sha = SHA256.Create()) {
        // Lower-cased because Windows paths ignore case; eight hash bytes give a sixteen-character
        // hex name with no path separators.
        byte[] h = sha.ComputeHash(Encoding.UTF8.GetBytes(dataDir.ToLowerInvariant()));
        return "Local\\PeriBoy.Host." + BitConverter.ToString(h, 0, 8).Replace("-", "");
      }
    }

    public static string HwndFile(string dataDir) { return Path.Combine(dataDir, "host.hwnd"); }

    // The retry covers the short gap while the first process is still starting up.
    private static bool Handoff(Options opt) {
      // Twenty tries 250 ms apart give the first process about five seconds to write its window
      // handle.
      for (int i = 0; i < 20; i++) {
        try {
          string text = File.ReadAllText(HwndFile(opt.DataDir)).Trim();
          // A missing file, a half-written number or a stale handle throws or fails IsWindow and
          // simply leads to another try.
          IntPtr hwnd = new IntPtr(long.Parse(text));
          if (Native.IsWindow(hwnd)) {
            // The receiving process may take the foreground only if this one allows it first.
            int pid;
            Native.GetWindowThreadProcessId(hwnd, out pid);
            Native.AllowSetForegroundWindow(pid);

            // UTF-16 with a terminating null, so the receiver can read the text as a wide string;
            // the length sent includes the terminator.
            byte[] b = Encoding.Unicode.GetBytes(opt.Url + "\0");
            IntPtr hg = Marshal.AllocHGlobal(b.Length);
            try {
              Marshal.Copy(b, 0, hg, b.Length);
              // The dwData tag lets the receiver tell this message from other WM_COPYDATA traffic.
              var cds = new Native.COPYDATASTRUCT { dwData = new IntPtr(HostForm.CopyDataUrl), cbData = b.Length, lpData = hg };
              // SendMessage blocks until the receiver has handled the message, so the buffer may
              // be freed straight after.
              Native.SendMessage(hwnd, Native.WM_COPYDATA, IntPtr.Zero, ref cds);
            } finally { Marshal.FreeHGlobal(hg); }
            Log.Write("handed the URL to the open window " + text);
            return true;
          }
        } catch (Exception) { }   // no window on the first try or two is the normal start-up gap
        Thread.Sleep(250);
      }
      Log.Write("another host holds the mutex but its window was not found; exit " + ExitHandoffFailed);
      return false;
    }
  }
}
