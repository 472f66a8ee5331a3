// Stand-in, compiled only off Windows: Mono's Form lacks the two .NET Framework 4.7 members that HostForm
// uses, and HostForm derives from this class there. Mono draws at 96 dpi and never changes it, so the
// DPI is fixed and DpiChanged is never raised.
using System;

namespace PeriBoyHost
{
    class Form : System.Windows.Forms.Form
    {
        public new int DeviceDpi { get { return 96; } }

        public new event EventHandler DpiChanged { add { } remove { } }
    }
}
