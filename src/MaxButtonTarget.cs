/*
 * A child control laid over the page's maximise button answers every hit test as HTMAXBUTTON, so
 * the system treats that area as the window's maximise button. Non-client mouse messages drive it.
 * The first move starts leave tracking and turns the form's hover flag on, and leaving turns it
 * off. A press followed by a release inside the control toggles maximise through the form.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PeriBoyHost
{
    // A nearly invisible layered control over the page's maximise button that hit-tests
    // as the window's maximise button. Alpha 1: every pixel still hit-tests.
    sealed class MaxButtonTarget : Control
    {
        readonly HostForm form;
        bool tracking;
        bool pressed;

        public MaxButtonTarget(HostForm form)
        {
            this.form = form;
            // Drawn at alpha 1 of 255, so this colour barely shows.
            BackColor = Color.FromArgb(31, 36, 33);
            TabStop = false;
            SetStyle(ControlStyles.Selectable, false);
        }

        protected override CreateParams CreateParams
        {
            get { CreateParams p = base.CreateParams; p.ExStyle |= 0x00080000; return p; }   // WS_EX_LAYERED
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            Native.SetLayeredWindowAttributes(Handle, 0, 1, 2 /* LWA_ALPHA */);
        }

        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case Native.WM_NCHITTEST:
                    m.Result = (IntPtr)Native.HTMAXBUTTON;
                    return;
                case Native.WM_NCMOUSEMOVE:
                    // Leave tracking lasts for one entry, so it is requested again after each
                    // WM_NCMOUSELEAVE resets the flag.
                    if (!tracking)
                    {
                        Native.TRACKMOUSEEVENT t = new Native.TRACKMOUSEEVENT
                        {
                            cbSize = Marshal.SizeOf(typeof(Native.TRACKMOUSEEVENT)),
                            dwFlags = 0x2 | 0x10,                // TME_LEAVE | TME_NONCLIENT
                            hwnd = Handle
                        };
                        Native.TrackMouseEvent(ref t);
                        tracking = true;
                        form.SetMaxHover(true);
                    }
                    m.Result = IntPtr.Zero;
                    return;
                case Native.WM_NCMOUSELEAVE:
                    tracking = false;
                    pressed = false;
                    form.SetMaxHover(false);
                    return;
                case Native.WM_NCLBUTTONDOWN:
                    // Default handling of the press is skipped, and the toggle happens on release
                    // instead.
                    pressed = true;
                    m.Result = IntPtr.Zero;
                    return;
                case Native.WM_NCLBUTTONDBLCLK:
                    // A double-click is swallowed. Down, up, double-click, up therefore toggles
                    // once, since the double-click does not set pressed.
                    m.Result = IntPtr.Zero;
                    return;
                case Native.WM_NCLBUTTONUP:
                    if (pressed) form.ToggleMaximize();
                    pressed = false;
                    m.Result = IntPtr.Zero;
                    return;
            }
            base.WndProc(ref m);
        }
    }
}
