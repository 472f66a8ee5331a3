// Stand-in for the WebView2 runtime (a renderer, not rebuilt): the members of Microsoft.Web.WebView2.Core that
// the host calls. A page is fetched with an HTTP GET and shown as its address and title; nothing runs in it.
// The page's side arrives on standard input, one line each:
//   post TEXT   the page calls chrome.webview.postMessage(TEXT); "\n" in TEXT stands for a line break
//   click URL   the page follows a link
//   open URL    the page calls window.open
// What the host posts to the page leaves on standard output as "posted JSON", and each completed navigation
// as "loaded URL ok" or "loaded URL failed STATUS".
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2Environment
    {
        public static string GetAvailableBrowserVersionString() { return "0.0.0.0 (stand-in, stubs/WebView2)"; }

        // The user data folder is made as the runtime makes it; a folder that cannot be made fails the start.
        public static Task<CoreWebView2Environment> CreateAsync(string browserExecutableFolder, string userDataFolder)
        {
            return Task.Run(() => { Directory.CreateDirectory(userDataFolder); return new CoreWebView2Environment(); });
        }
    }

    public class CoreWebView2Settings
    {
        public bool IsNonClientRegionSupportEnabled { get; set; }
        public bool IsStatusBarEnabled { get; set; }
        public bool AreDevToolsEnabled { get; set; }
        public bool IsPasswordAutosaveEnabled { get; set; }
    }

    public class CoreWebView2
    {
        readonly SynchronizationContext ui = SynchronizationContext.Current;
        readonly Action repaint;
        readonly List<string> scripts = new List<string>();
        internal string Address;                 // the current page
        internal string Title = "";

        public event EventHandler<CoreWebView2WebMessageReceivedEventArgs> WebMessageReceived;
        public event EventHandler<CoreWebView2NavigationStartingEventArgs> NavigationStarting;
        public event EventHandler<CoreWebView2NewWindowRequestedEventArgs> NewWindowRequested;
        public event EventHandler<CoreWebView2DOMContentLoadedEventArgs> DOMContentLoaded;
        public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;
        public event EventHandler<CoreWebView2ProcessFailedEventArgs> ProcessFailed { add { } remove { } }

        // Made on the UI thread; every event is raised there.
        internal CoreWebView2(Action repaint)
        {
            this.repaint = repaint;
            Settings = new CoreWebView2Settings();
            new Thread(ReadPage) { IsBackground = true }.Start();
        }

        public CoreWebView2Settings Settings { get; private set; }

        public Task<string> AddScriptToExecuteOnDocumentCreatedAsync(string javaScript)
        {
            scripts.Add(javaScript);
            return Task.FromResult(scripts.Count.ToString());
        }

        public void Navigate(string uri) { OnUi(() => Load(uri)); }

        public void PostWebMessageAsJson(string webMessageAsJson) { Console.Out.WriteLine("posted " + webMessageAsJson); }

        // Once the window is gone the UI thread takes nothing more, and what is left is dropped.
        void OnUi(Action a)
        {
            try { ui.Post(_ => a(), null); }
            catch (InvalidOperationException) { }
        }

        void ReadPage()
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                string[] verb = line.Split(new[] { ' ' }, 2);
                string arg = verb.Length > 1 ? verb[1] : "";
                switch (verb[0])
                {
                    case "post":
                        OnUi(() =>
                        {
                            if (WebMessageReceived != null)
                                WebMessageReceived(this, new CoreWebView2WebMessageReceivedEventArgs(Address, arg.Replace("\\n", "\n")));
                        });
                        break;
                    case "click": Navigate(arg); break;
                    case "open":
                        OnUi(() => { if (NewWindowRequested != null) NewWindowRequested(this, new CoreWebView2NewWindowRequestedEventArgs(arg)); });
                        break;
                }
            }
        }

        void Load(string uri)
        {
            var starting = new CoreWebView2NavigationStartingEventArgs(uri);
            if (NavigationStarting != null) NavigationStarting(this, starting);
            if (starting.Cancel) return;
            Address = uri;
            Title = "";
            repaint();
            ThreadPool.QueueUserWorkItem(_ => Fetch(uri));
        }

        void Fetch(string uri)
        {
            var status = CoreWebView2WebErrorStatus.Unknown;
            bool ok = false;
            string html = "";
            try
            {
                var r = WebRequest.Create(uri);
                r.Proxy = null;
                using (var resp = r.GetResponse())
                using (var s = new StreamReader(resp.GetResponseStream())) html = s.ReadToEnd();
                ok = true;
            }
            catch (WebException e)
            {
                if (e.Status == WebExceptionStatus.ConnectFailure) status = CoreWebView2WebErrorStatus.CannotConnect;
                else if (e.Status == WebExceptionStatus.Timeout) status = CoreWebView2WebErrorStatus.Timeout;
                else if (e.Status == WebExceptionStatus.NameResolutionFailure) status = CoreWebView2WebErrorStatus.HostNameNotResolved;
            }
            catch (Exception) { }
            Match title = Regex.Match(html, "<title>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            OnUi(() =>
            {
                if (uri != Address) return;      // a later navigation took its place
                Title = WebUtility.HtmlDecode(title.Groups[1].Value.Trim());
                repaint();
                if (DOMContentLoaded != null) DOMContentLoaded(this, new CoreWebView2DOMContentLoadedEventArgs());
                Console.Out.WriteLine("loaded " + uri + (ok ? " ok" : " failed " + status));
                if (NavigationCompleted != null) NavigationCompleted(this, new CoreWebView2NavigationCompletedEventArgs(ok, status));
            });
        }
    }

    public enum CoreWebView2WebErrorStatus { Unknown, Timeout, CannotConnect, HostNameNotResolved }

    public enum CoreWebView2ProcessFailedKind { BrowserProcessExited }

    public class CoreWebView2WebMessageReceivedEventArgs : EventArgs
    {
        readonly string message;
        internal CoreWebView2WebMessageReceivedEventArgs(string source, string message) { Source = source; this.message = message; }
        public string Source { get; private set; }
        public string TryGetWebMessageAsString() { return message; }
    }

    public class CoreWebView2NavigationStartingEventArgs : EventArgs
    {
        internal CoreWebView2NavigationStartingEventArgs(string uri) { Uri = uri; }
        public string Uri { get; private set; }
        public bool Cancel { get; set; }
    }

    public class CoreWebView2NewWindowRequestedEventArgs : EventArgs
    {
        internal CoreWebView2NewWindowRequestedEventArgs(string uri) { Uri = uri; }
        public string Uri { get; private set; }
        public bool Handled { get; set; }
    }

    public class CoreWebView2DOMContentLoadedEventArgs : EventArgs { }

    public class CoreWebView2NavigationCompletedEventArgs : EventArgs
    {
        internal CoreWebView2NavigationCompletedEventArgs(bool isSuccess, CoreWebView2WebErrorStatus status)
        { IsSuccess = isSuccess; WebErrorStatus = status; }
        public bool IsSuccess { get; private set; }
        public CoreWebView2WebErrorStatus WebErrorStatus { get; private set; }
    }

    public class CoreWebView2ProcessFailedEventArgs : EventArgs
    {
        public CoreWebView2ProcessFailedKind ProcessFailedKind { get; private set; }
    }
}
