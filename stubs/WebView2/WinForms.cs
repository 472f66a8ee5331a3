// Stand-in for the WebView2 WinForms control (see Core.cs): paints the current page's address and title on
// DefaultBackgroundColor.
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : Control
    {
        Color background = Color.White;
        Uri source;

        public CoreWebView2 CoreWebView2 { get; private set; }

        public Color DefaultBackgroundColor
        {
            get { return background; }
            set { background = value; Invalidate(); }
        }

        // Setting it loads the page once the runtime is there.
        public Uri Source
        {
            get { return source; }
            set { source = value; if (CoreWebView2 != null) CoreWebView2.Navigate(value.AbsoluteUri); }
        }

        public Task EnsureCoreWebView2Async(CoreWebView2Environment environment)
        {
            if (CoreWebView2 == null) CoreWebView2 = new CoreWebView2(Invalidate);
            return Task.FromResult(0);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(background);
            if (CoreWebView2 != null)
                TextRenderer.DrawText(e.Graphics, CoreWebView2.Address + "\n" + CoreWebView2.Title, Font, ClientRectangle,
                    Color.Black, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }
    }
}
