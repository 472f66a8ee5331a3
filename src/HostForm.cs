/*
 * Hosts a WebView2 page in a WinForms window that is frameless while the page draws its own
 * caption buttons, and gets a normal title bar when the page does not report ready. The page sends
 * "window:" commands and "site:" lists as web messages, and the host answers with JSON window
 * state and the home address. The window procedure stretches the client area over the top frame,
 * adds a resize strip, sets the minimum size and takes URLs handed over by WM_COPYDATA. Web links
 * outside the home printer and the listed site printers go to the default browser. Placement is
 * loaded in the constructor and saved on closing. InitAsync, run on Load, sets the first page
 * before it starts the server watch.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace PeriBoyHost
{
    sealed class HostForm : Form
    {
        public const int CopyDataUrl = 0x50420001;   // WM_COPYDATA dwData of a second launch's URL

        const int MinWidthCss = 900;                 // minimum printer window, CSS px at 96 dpi
        const int MinHeightCss = 560;
        const int TopEdgeCss = 4;                    // resize strip above the page, frameless only
        const int ReadyGraceMs = 400;                // page ready but no caption buttons: framed

        readonly Options opt;
        readonly WebView2 web = new WebView2();
        ServerWatch watch;
        readonly MaxButtonTarget maxTarget;
        readonly string placementFile;
        /// <summary>
        /// Replaced by TakeHandoff when a second launch names another host or port. ServerWatch
        /// reads it through a lambda, so it sees the current value.
        /// </summary>
        Uri home;
        /// <summary>
        /// Origins in GetLeftPart(Authority) form, compared without regard to case. SetSite
        /// rebuilds the set and keeps at most 32.
        /// </summary>
        readonly HashSet<string> siteOrigins = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        string homeName = "";
        /// <summary>
        /// False means frameless, with the page drawing the caption. The window starts that way
        /// until the page fails to report ready.
        /// </summary>
        bool framed;
        bool pageReady;
        double[] maxRect;                            // CSS: x y width height dpr, or null
        bool maxHover;
        readonly bool startMaximized;
        /// <summary>
        /// Set whenever WndProc sees the window zoomed or iconic. It is cleared after the first
        /// WM_WINDOWPOSCHANGED that is handled once the window is normal again. While that message
        /// is handled, SetBoundsCore drops the bounds WinForms tries to apply, so they do not
        /// replace the position the system gave the restored window.
        /// </summary>
        bool wasMinOrMax;
        int curMsg;

        public int ExitCode { get; private set; }    // main() returns this

        public HostForm(Options opt)
        {
            this.opt = opt;
            this.home = new Uri(opt.Url);
            this.placementFile = Path.Combine(opt.DataDir, "window.json");
            Text = "PeriBoy";
            try { Icon = System.Drawing.Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch { }
            BackColor = Color.FromArgb(236, 235, 230);
            FormBorderStyle = FormBorderStyle.Sizable;
            StartPosition = FormStartPosition.Manual;
            // StartPosition is Manual, so these saved bounds are kept as given. The maximised flag
            // waits until Shown, so the window's normal bounds remain the saved ones.
            Placement pl = Placement.Load(placementFile);
            Bounds = pl.Bounds;
            startMaximized = pl.Maximized;
            web.DefaultBackgroundColor = BackColor;
            Controls.Add(web);
            maxTarget = new MaxButtonTarget(this) { Visible = false };
            Controls.Add(maxTarget);
            maxTarget.BringToFront();
            Load += async delegate { await InitAsync(); };
            Shown += delegate
            {
                if (startMaximized) WindowState = FormWindowState.Maximized;
                Log.Write("window shown" + (startMaximized ? ", maximized" : ""));
            };
            Resize += delegate { LayoutWeb(); SendState(); };
            Activated += delegate { SendState(); };
            Deactivate += delegate { SendState(); };
            DpiChanged += delegate { LayoutWeb(); };
            FormClosing += delegate
            {
                if (watch != null) watch.Dispose();
                SavePlacement();
            };
            LayoutWeb();
        }

        /// <summary>
        /// Converts CSS pixels at 96 dpi to device pixels, rounded: 4 at 144 dpi gives 6, and 12 at
        /// 120 dpi gives 15.
        /// </summary>
        int Px(double css) { return (int)Math.Round(css * DeviceDpi / 96.0); }

        bool Maxed { get { return IsHandleCreated ? Native.IsZoomed(Handle) : WindowState == FormWindowState.Maximized; } }
        bool Iconic { get { return IsHandleCreated && Native.IsIconic(Handle); } }
        /// <summary>
        /// The resize strip exists only while frameless and not maximised: 4 CSS px, which is 8
        /// device pixels at 192 dpi.
        /// </summary>
        int TopEdge { get { return (framed || Maxed) ? 0 : Px(TopEdgeCss); } }

        void LayoutWeb()
        {
            if (Iconic)
            {
                if (web.CoreWebView2 != null) web.Visible = false;
                return;
            }
            if (!web.Visible) web.Visible = true;
            // Frameless and maximised, the browser starts 2 pixels above the client and is 2 wider
            // and taller, so a 1920 by 1040 client gives 0, -2, 1922, 1042. Otherwise it sits
            // below TopEdge, so a frameless 1000 by 600 client at 96 dpi gives 0, 4, 1000, 596.
            if (Maxed && !framed)
            {
                // The maximised frame is a few pixels more than the screen; a page on the
                // same background shows that sliver as a ghost edge. Let it overflow.
                int over = 2;
                web.SetBounds(0, -over, ClientSize.Width + over, Math.Max(0, ClientSize.Height + over));
            }
            else web.SetBounds(0, TopEdge, ClientSize.Width, Math.Max(0, ClientSize.Height - TopEdge));
            PlaceMaxTarget();
        }

        /// <summary>
        /// Hidden when there is a title bar, no rectangle, or zero width or height. The page's CSS
        /// values are scaled by its dpr and offset by web.Top: 800 0 46 32 at dpr 1.5 with web.Top
        /// 6 gives 1200, 6, 69, 48.
        /// </summary>
        void PlaceMaxTarget()
        {
            if (framed || maxRect == null || maxRect[2] <= 0 || maxRect[3] <= 0) { maxTarget.Visible = false; return; }
            double dpr = maxRect[4];                 // the page reported these at its own zoom
            maxTarget.SetBounds((int)Math.Round(maxRect[0] * dpr), web.Top + (int)Math.Round(maxRect[1] * dpr),
                (int)Math.Round(maxRect[2] * dpr), (int)Math.Round(maxRect[3] * dpr));
            maxTarget.Visible = true;
            maxTarget.BringToFront();
        }

        /// <summary>
        /// Nothing happens when the state is unchanged. SWP_FRAMECHANGED makes the system send
        /// WM_NCCALCSIZE again without moving or sizing the window, so the frame appears or goes at
        /// once. The layout follows because TopEdge and the target's visibility depend on framed.
        /// </summary>
        void SetFramed(bool on)
        {
            if (framed == on) return;
            framed = on;
            Log.Write(on ? "page has no caption buttons: normal title bar" : "page draws the caption buttons: frameless");
            if (IsHandleCreated) Native.SetWindowPos(Handle, IntPtr.Zero, 0, 0, 0, 0,
                Native.SWP_NOMOVE | Native.SWP_NOSIZE | Native.SWP_NOZORDER | Native.SWP_FRAMECHANGED);
            LayoutWeb();
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            int round = Native.DWMWCP_ROUND;         // rounded on Windows 11; Windows 10 has no rounding
            Native.DwmSetWindowAttribute(Handle, Native.DWMWA_WINDOW_CORNER_PREFERENCE, ref round, sizeof(int));
            // Forces WM_NCCALCSIZE as soon as the handle exists, so the frameless client area
            // applies from the start.
            Native.SetWindowPos(Handle, IntPtr.Zero, 0, 0, 0, 0,
                Native.SWP_NOMOVE | Native.SWP_NOSIZE | Native.SWP_NOZORDER | Native.SWP_FRAMECHANGED);
            try { File.WriteAllText(Program.HwndFile(opt.DataDir),
                Handle.ToInt64().ToString(CultureInfo.InvariantCulture)); }
            catch (Exception x) { Log.Write("host.hwnd not written: " + x.Message); }
        }

        /// <summary>
        /// Returning without calling base leaves both the window and the bounds WinForms recorded
        /// unchanged for that call. This happens while the first WM_WINDOWPOSCHANGED after leaving
        /// the minimised or maximised state is handled.
        /// </summary>
        protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
        {
            if (wasMinOrMax && curMsg == Native.WM_WINDOWPOSCHANGED && IsHandleCreated && !Maxed && !Iconic)
                return;
            base.SetBoundsCore(x, y, width, height, specified);
        }

        // Once the page draws the caption buttons the window becomes frameless: WM_NCCALCSIZE
        // makes the whole frame the client area (the resize border stays, as invisible hit
        // testing), WM_NCHITTEST turns the strip across the top into a resize edge, and the
        // maximised inset is worked out so the window does not cover the task bar.
        protected override void WndProc(ref Message m)
        {
            int was = curMsg;
            curMsg = m.Msg;
            bool dropStale = false;
            if (IsHandleCreated)
            {
                if (Native.IsZoomed(Handle) || Native.IsIconic(Handle)) wasMinOrMax = true;
                else dropStale = wasMinOrMax;
            }
            try { HandleMessage(ref m); }
            finally
            {
                // Restoring in finally keeps curMsg right even if handling throws. The flag is
                // cleared only after the message, so SetBoundsCore still sees it during
                // WM_WINDOWPOSCHANGED.
                curMsg = was;
                if (dropStale && m.Msg == Native.WM_WINDOWPOSCHANGED) wasMinOrMax = false;
            }
        }

        void HandleMessage(ref Message m)
        {
            switch (m.Msg)
            {
                case Native.WM_NCCALCSIZE:
                    // With wParam nonzero, lParam holds NCCALCSIZE_PARAMS. The first rectangle's
                    // top is read before default processing turns it into the client rectangle,
                    // then written back. A proposed top of 100 therefore stays 100 instead of
                    // moving down by the caption, while the other edges keep the default insets.
                    if (m.WParam != IntPtr.Zero && !framed)
                    {
                        var p = (Native.NCCALCSIZE_PARAMS)Marshal.PtrToStructure(m.LParam, typeof(Native.NCCALCSIZE_PARAMS));
                        int top = p.r0.T;
                        base.WndProc(ref m);
                        p = (Native.NCCALCSIZE_PARAMS)Marshal.PtrToStructure(m.LParam, typeof(Native.NCCALCSIZE_PARAMS));
                        p.r0.T = top;
                        if (Native.IsZoomed(Handle)) p.r0 = MaximizedClient(p.r0);
                        Marshal.StructureToPtr(p, m.LParam, false);
                        m.Result = IntPtr.Zero;
                        return;
                    }
                    break;
                case Native.WM_NCHITTEST:
                    if (framed) break;
                    base.WndProc(ref m);
                    // The strip above the page resizes; within 12px of a corner it resizes diagonally.
                    if (m.Result.ToInt32() == Native.HTCLIENT && !Maxed)
                    {
                        // lParam packs signed screen coordinates, which are negative on monitors
                        // left of or above the primary one, so signed words are taken before
                        // converting to client coordinates.
                        Point c = PointToClient(new Point(Native.LoWordSigned(m.LParam), Native.HiWordSigned(m.LParam)));
                        if (c.Y < TopEdge)
                        {
                            // Px(12) is 18 at 144 dpi. With a 1350-pixel client, x below 18
                            // resizes top-left, x from 1332 up resizes top-right, and anything
                            // between resizes straight up.
                            int grip = Px(12);
                            m.Result = (IntPtr)(c.X < grip ? Native.HTTOPLEFT
                                          : c.X >= ClientSize.Width - grip ? Native.HTTOPRIGHT : Native.HTTOP);
                        }
                    }
                    return;
                case Native.WM_GETMINMAXINFO:
                    base.WndProc(ref m);                 // it sets the screen size and the origin
                    if (!IsHandleCreated) return;
                    uint dpi = Native.GetDpiForWindow(Handle);
                    if (dpi == 0) dpi = 96;
                    int frame = Native.GetSystemMetricsForDpi(Native.SM_CXFRAME, dpi) + Native.GetSystemMetricsForDpi(Native.SM_CXPADDEDBORDER, dpi);
                    var mmi = (Native.MINMAXINFO)Marshal.PtrToStructure(m.LParam, typeof(Native.MINMAXINFO));
                    // At 96 dpi with frame f, the minimum window is 900 + 2f by 560 + f. At 144
                    // dpi the CSS part becomes 1350 by 840.
                    mmi.minTrackSize.X = (int)Math.Round((double)MinWidthCss * dpi / 96) + 2 * frame;
                    mmi.minTrackSize.Y = (int)Math.Round((double)MinHeightCss * dpi / 96) + frame;
                    Marshal.StructureToPtr(mmi, m.LParam, false);
                    m.Result = IntPtr.Zero;
                    return;
                case Native.WM_COPYDATA:
                {
                    var cds = (Native.COPYDATASTRUCT)Marshal.PtrToStructure(m.LParam, typeof(Native.COPYDATASTRUCT));
                    if ((long)cds.dwData == CopyDataUrl && cds.cbData > 0)
                    {
                        // cbData counts bytes, so it is halved for UTF-16 characters: 10 bytes
                        // give 5 characters. Trailing NULs are then trimmed.
                        string url = Marshal.PtrToStringUni(cds.lpData, cds.cbData / 2).TrimEnd('\0');
                        // The string is copied here, while the sender's buffer is valid.
                        // Navigation and activation run later through BeginInvoke, after this
                        // message has returned.
                        BeginInvoke(new Action(() => TakeHandoff(url)));
                        m.Result = (IntPtr)1;
                        return;
                    }
                }
                    break;
            }
            base.WndProc(ref m);
        }

        // A maximised frameless window gets the monitor's work area, so the task bar stays
        // visible; an edge with an auto-hide task bar is left one pixel free so the bar can
        // still be summoned. Without monitor info the frame code's rect is moved down by the frame.
        Native.RECT MaximizedClient(Native.RECT fallback)
        {
            var mi = new Native.MONITORINFO { cbSize = Marshal.SizeOf(typeof(Native.MONITORINFO)) };
            if (!Native.GetMonitorInfo(Native.MonitorFromWindow(Handle, 2 /* MONITOR_DEFAULTTONEAREST */), ref mi))
            {
                uint dpi = Native.GetDpiForWindow(Handle);
                fallback.T += Native.GetSystemMetricsForDpi(Native.SM_CYFRAME, dpi) + Native.GetSystemMetricsForDpi(Native.SM_CXPADDEDBORDER, dpi);
                return fallback;
            }
            Native.RECT r = mi.rcWork;
            // Example: an auto-hide bar at the bottom of a monitor 1080 pixels high turns a
            // work-area bottom of 1080 into 1079.
            if (Native.AutoHideBarOn(mi.rcMonitor, Native.ABE_TOP)) r.T += 1;
            if (Native.AutoHideBarOn(mi.rcMonitor, Native.ABE_BOTTOM)) r.B -= 1;
            if (Native.AutoHideBarOn(mi.rcMonitor, Native.ABE_LEFT)) r.L += 1;
            if (Native.AutoHideBarOn(mi.rcMonitor, Native.ABE_RIGHT)) r.R -= 1;
            return r;
        }

        // A second launch found the server already running. It handed over the new URL.
        void TakeHandoff(string url)
        {
            Log.Write("second launch: " + url);
            Uri u;
            if (Uri.TryCreate(url, UriKind.Absolute, out u) && web.CoreWebView2 != null)
            {
                // A URL on home's host and port only raises the window, even with another path.
                // home is replaced first, so OnNavigationStarting treats the new address as home
                // and lets it load.
                if (u.Host != home.Host || u.Port != home.Port)
                {
                    home = u;
                    web.CoreWebView2.Navigate(u.ToString());
                }
            }
            if (Iconic) Native.ShowWindow(Handle, Native.SW_RESTORE);   // keeps the maximised size
            Activate();
            Native.SetForegroundWindow(Handle);
        }

        async Task InitAsync()
        {
            try
            {
                // Uses a null browser folder and opt.DataDir as the user data folder. A failure
                // here or in any later step lands in the catch and closes the form.
                CoreWebView2Environment env = await CoreWebView2Environment.CreateAsync(null, opt.DataDir);
                await web.EnsureCoreWebView2Async(env);
                CoreWebView2 core = web.CoreWebView2;
                Log.Write("WebView2 ready");
                ActiveControl = web;
                CoreWebView2Settings set = core.Settings;
                // Lets the page mark regions such as its caption with app-region CSS, so they act
                // as the window's non-client area.
                set.IsNonClientRegionSupportEnabled = true;
                set.IsStatusBarEnabled = false;
                set.AreDevToolsEnabled = opt.Dev;
                set.IsPasswordAutosaveEnabled = false;
                // Added before the first navigation, so every document starts with a frozen marker
                // of version 1 that it can test for.
                await core.AddScriptToExecuteOnDocumentCreatedAsync("window.__periboyHost = Object.freeze({ version: 1 });");
                core.WebMessageReceived += OnMessage;
                core.NavigationStarting += OnNavigationStarting;
                core.NewWindowRequested += delegate (object s, CoreWebView2NewWindowRequestedEventArgs e)
                {
                    e.Handled = true;                            // discard the window it asked for
                    OpenOutside(e.Uri);
                };
                core.DOMContentLoaded += async delegate
                {
                    // If the page has not sent "window:ready" 400 ms after DOMContentLoaded, the
                    // title bar is shown. A later ready still switches back to frameless.
                    await Task.Delay(ReadyGraceMs);
                    if (!pageReady) SetFramed(true);             // no buttons came: it draws none
                };
                core.NavigationCompleted += delegate (object s, CoreWebView2NavigationCompletedEventArgs e)
                {
                    Log.Write("page loaded ok=" + e.IsSuccess + " status=" + e.WebErrorStatus);
                    if (!e.IsSuccess) SetFramed(true);           // the caption buttons may not be there
                };
                core.ProcessFailed += delegate (object s, CoreWebView2ProcessFailedEventArgs e)
                { Log.Write("WebView2 process failed: " + e.ProcessFailedKind); };
                web.Source = home;
                watch = new ServerWatch(() => home, opt.DataDir, () => BeginInvoke(new Action(Close)));
            }
            catch (Exception e)
            {
                Log.Write("WebView2 failed to start: " + e.GetType().Name + ": " + e.Message);
                ExitCode = Program.ExitInitFailed;
                Close();
            }
        }

        // Web links that leave the printers open in the default browser.
        void OnNavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            Uri u;
            if (!Uri.TryCreate(e.Uri, UriKind.Absolute, out u)) return;
            // Web links to any other origin are cancelled and opened in the default browser, and
            // the current page keeps its ready state and rectangle. Other schemes, such as about:,
            // load in the window.
            if (u.Scheme == Uri.UriSchemeHttp || u.Scheme == Uri.UriSchemeHttps)
            {
                if (!IsPeriBoy(u)) { e.Cancel = true; OpenOutside(e.Uri); return; }
            }
            // The page being loaded has not reported ready yet, and the old
            // rectangle is not its own.
            pageReady = false;
            maxRect = null;
            PlaceMaxTarget();
        }

        bool IsHome(Uri u) { return (u.Host == home.Host || u.IsLoopback) && u.Port == home.Port; }
        bool IsPeriBoy(Uri u) { return IsHome(u) || siteOrigins.Contains(Origin(u)); }
        static string Origin(Uri u) { return u.GetLeftPart(UriPartial.Authority); }

        // "Printer name\nhttp://host:81\nhttp://localhost:81": the home screen's name and
        // the other printers' web addresses, replaced on every load of the home screen.
        void SetSite(string body)
        {
            // Lines may end with \r, which Trim removes. An empty body leaves an empty name and no
            // site printers, and a name over 80 characters is cut to 80.
            string[] parts = body.Split('\n');
            homeName = parts[0].Trim();
            if (homeName.Length > 80) homeName = homeName.Substring(0, 80);
            siteOrigins.Clear();
            // Lines that fail to parse, use another scheme or point at home are skipped.
            for (int i = 1; i < parts.Length && siteOrigins.Count < 32; i++)
            {
                Uri u;
                if (Uri.TryCreate(parts[i].Trim(), UriKind.Absolute, out u))
                {
                    if (u.Scheme != Uri.UriSchemeHttp && u.Scheme != Uri.UriSchemeHttps) continue;
                    if (!IsHome(u)) siteOrigins.Add(Origin(u));
                }
            }
            Log.Write("site printers allowed in the window: " + siteOrigins.Count);
        }

        // Tells a page other than the home screen where home is and what it is called.
        void SendHome(Uri src)
        {
            if (web.CoreWebView2 == null || IsHome(src)) return;
            web.CoreWebView2.PostWebMessageAsJson("{\"periboyHome\": {\"url\": " + JsonString(Origin(home) + "/")
                + ", \"name\": " + JsonString(homeName) + "}}");
        }

        // Minimal JSON string literal.
        static string JsonString(string s)
        {
            var b = new StringBuilder("\"");
            string t = s ?? "";
            for (int i = 0; i < t.Length; i++)
            {
                char c = t[i];
                if (c == '"' || c == '\\') b.Append('\\').Append(c);
                else if (c < 0x20) b.Append("\\u").Append(((int)c).ToString("x4"));
                else b.Append(c);
            }
            return b.Append('"').ToString();
        }

        static void OpenOutside(string uri)
        {
            Uri u;
            // Only absolute http and https links reach the shell, passed as their normalised
            // AbsoluteUri. A start that fails is only logged.
            if (!Uri.TryCreate(uri, UriKind.Absolute, out u)
                || (u.Scheme != Uri.UriSchemeHttp && u.Scheme != Uri.UriSchemeHttps))
            {
                Log.Write("not opened in the browser (not a web link): " + uri);
                return;
            }
            try { Process.Start(new ProcessStartInfo(u.AbsoluteUri) { UseShellExecute = true }); }
            catch (Exception e) { Log.Write("could not open " + uri + ": " + e.Message); }
        }

        // Only pages of the home printer or the site's printers may drive the window,
        // and only the home screen may set the site.
        void OnMessage(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            Uri u; if (!Uri.TryCreate(e.Source, UriKind.Absolute, out u) || !IsPeriBoy(u)) return;
            string body;
            try { body = e.TryGetWebMessageAsString(); }
            catch { return; }
            if (body == null) return;
            if (body.StartsWith("site:", StringComparison.Ordinal)) { if (IsHome(u)) SetSite(body.Substring(5)); return; }
            if (!body.StartsWith("window:", StringComparison.Ordinal)) return;
            // The command and its arguments are split on single spaces, as in "window:maxrect 800
            // 0 46 32 1.5". Unknown commands are ignored.
            string[] parts = body.Substring(7).Split(' ');
            switch (parts[0])
            {
                case "ready":
                    pageReady = true;
                    SetFramed(false);                    // its frame, the page's buttons
                    SendState();
                    SendHome(u);
                    break;
                case "minimize": WindowState = FormWindowState.Minimized; break;
                case "maximize": ToggleMaximize(); break;
                case "close": Close(); break;
                case "maxrect":                          // where the page draws its maximise button
                    // Exactly five numbers are needed, and one that fails to parse leaves the old
                    // rectangle in place.
                    if (parts.Length == 6)
                    {
                        double[] r = new double[5];
                        for (int i = 0; i < 5; i++)
                            if (!double.TryParse(parts[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out r[i])) return;
                        maxRect = r;
                        PlaceMaxTarget();
                    }
                    break;
            }
        }

        public void ToggleMaximize() { WindowState = Maxed ? FormWindowState.Normal : FormWindowState.Maximized; }
        public void SetMaxHover(bool on) { if (maxHover != on) { maxHover = on; SendState(); } }

        void SendState()
        {
            if (web.CoreWebView2 == null || Iconic) return;
            // Every comparison is spelled out because the clause is interpolated
            // straight into JSON, where "True" is not true.
            web.CoreWebView2.PostWebMessageAsJson("{\"periboyWindow\": 1, \"maximized\": " + (Maxed ? "true" : "false")
                + ", \"active\": " + (Form.ActiveForm == this ? "true" : "false")
                + ", \"maxHover\": " + (maxHover ? "true" : "false") + "}");
        }

        void SavePlacement()
        {
            // When minimised or maximised, RestoreBounds gives the normal bounds to save. A window
            // closed while minimised is saved as not maximised.
            Rectangle r = WindowState == FormWindowState.Normal ? Bounds : RestoreBounds;
            new Placement { Bounds = r, Maximized = WindowState == FormWindowState.Maximized }.Save(placementFile);
            try { if (File.Exists(Program.HwndFile(opt.DataDir))) File.Delete(Program.HwndFile(opt.DataDir)); }
            catch { }
        }
    }
}
