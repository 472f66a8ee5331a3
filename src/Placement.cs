using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace PeriBoyHost {
  // Window size, position and state across launches. The remembered rectangle is physical pixels of the
  // monitor it was left on. Windows already remembers a minimised window's restored rectangle next to the
  // maximised flag, so round-tripping it restores the size without a second file.
  internal sealed class Placement {
    public Rectangle Bounds;
    public bool Maximized;

    // CSS pixels rather than device pixels.
    private const int DefaultW = 1440;
    private const int DefaultH = 900;
    private const int MinW = 1280;   // the bar, the tabs and the columns stop wrapping around here
    private const int MinH = 800;
    private const int Margin = 24;

    public static Placement Load(string file) {
      var p = Read(file);
      // A window left on a monitor that is no longer there must not come back off the desktop.
      if (p != null && OnAScreen(p.Bounds)) return p;
      return Default();
    }

    private static Placement Read(string file) {
      try {
        if (!File.Exists(file)) return null;
        var s = File.ReadAllText(file);
        Func<string, int> get = (k) => {
          // The file is read by pattern rather than parsed as JSON, so key order and whitespace do
          // not matter, but only integers are accepted.
          var m = Regex.Match(s, "\"" + k + "\"\\s*:\\s*(-?\\d+)");
          if (!m.Success) throw new FormatException(k);
          return int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
        };
        var p = new Placement { Bounds = new Rectangle(get("x"), get("y"), get("w"), get("h")),
                                Maximized = Regex.IsMatch(s, "\"max\"\\s*:\\s*true") };
        // Rejects rectangles too small to use; a missing key makes get throw, and the catch turns
        // that into the default placement too.
        if (p.Bounds.Width < 200 || p.Bounds.Height < 150) return null;
        return p;
      } catch (Exception e) { Log.Write("window.json ignored: " + e.Message); return null; }
    }

    private static bool OnAScreen(Rectangle r) {
      // Enough title bar to grab: a window with only its left edge still on the desktop is lost.
      var grab = new Rectangle(r.X, r.Y, r.Width, Math.Min(r.Height, 80));
      foreach (var s in Screen.AllScreens) {
        var i = Rectangle.Intersect(s.WorkingArea, grab);
        if (i.Width >= 160 && i.Height >= 40) return true;
      }
      return false;
    }

    public static Placement Default() {
      var wa = Screen.PrimaryScreen.WorkingArea;
      // DPI at the primary's centre, which is what the form gets after its first WM_DPICHANGED anyway.
      double scale = Native.DpiAt(wa.X + wa.Width / 2, wa.Y + wa.Height / 2) / 96.0;
      Func<int, int> px = (c) => (int)Math.Round(c * scale);
      int m = px(Margin);
      // Example: a 2560 by 1400 working area at 150% is about 1707 by 933 CSS pixels, so 1440 by
      // 900 plus 24 on each side does not fit and the margin-inset area is used.
      double cw = wa.Width / scale, ch = wa.Height / scale;   // the working area in CSS pixels
      var fit = Rectangle.Inflate(wa, -m, -m);
      if (cw >= DefaultW + 2 * Margin && ch >= DefaultH + 2 * Margin) {   // below, the default size no longer fits with the margin
        int w = px(DefaultW), h = px(DefaultH);
        return new Placement {
          Bounds = new Rectangle(wa.X + (wa.Width - w) / 2, wa.Y + (wa.Height - h) / 2, w, h) };
      }
      // Too small even for the minimum layout, the window starts maximised; Bounds still keeps the
      // inset rectangle to restore to.
      return new Placement { Bounds = fit, Maximized = cw < MinW || ch < MinH };
    }

    public void Save(string file) {
      try {
        // The invariant culture keeps negative and large numbers in a form the regex in Read can
        // match back.
        File.WriteAllText(file, string.Format(CultureInfo.InvariantCulture,
          "{{\"x\": {0}, \"y\": {1}, \"w\": {2}, \"h\": {3}, \"max\": {4}}}\r\n",
          Bounds.X, Bounds.Y, Bounds.Width, Bounds.Height, Maximized ? "true" : "false"));
      } catch (Exception e) { Log.Write("window.json not saved: " + e.Message); }
    }
  }
}
