using System;
using System.IO;

namespace PeriBoyHost {
  // What the launcher handed us. The host never computes a URL, and nothing here waits or retries.
  internal sealed class Options {
    public string Url;
    public string DataDir;
    public bool Dev;

    public static Options Parse(string[] args) {
      var o = new Options();
      for (int i = 0; i < args.Length; i++) {
        switch (args[i]) {
          // A flag given last with no value is dropped, and the null check below then rejects the
          // arguments.
          case "--url":  if (++i < args.Length) o.Url = args[i]; break;
          case "--data": if (++i < args.Length) o.DataDir = args[i]; break;
          case "--dev":  o.Dev = true; break;
        }
      }
      if (string.IsNullOrEmpty(o.Url) || string.IsNullOrEmpty(o.DataDir)) return null;
      Uri u;
      // Only absolute http or https addresses are accepted, since the page is shown in a browser
      // and pinged over HTTP.
      if (!Uri.TryCreate(o.Url, UriKind.Absolute, out u) || (u.Scheme != "http" && u.Scheme != "https")) return null;
      // Made absolute so the mutex name and the hwnd file agree however the folder was spelt.
      o.DataDir = Path.GetFullPath(o.DataDir);
      return o;
    }
  }
}
