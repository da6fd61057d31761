/*
 * Shared test utilities: finding a free loopback TCP port, and closing a WinForms dialog of a
 * given type as soon as it opens while handing its texts to the caller.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;

namespace ALVITIA.Tests
{
    internal static class Helpers
    {
        public static int FreePort()
        {
            // Port 0 asks the system for any free port; the listener stops at once so the caller
            // can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Closes the dialog of type T once it is shown, handing on the texts of its controls.
        /// </summary>
        public static Timer CloseWhenShown<T>(Action<string> shown) where T : Form
        {
            // A WinForms timer ticks through the UI thread's message loop, so it still fires while
            // a modal dialog runs its own loop.
            var timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                var dialog = Application.OpenForms.OfType<T>().FirstOrDefault();
                if (dialog == null) return;
                // Texts of the dialog's top-level controls are joined with '|' so callers can
                // search one string.
                shown(string.Join("|", dialog.Controls.Cast<Control>().Select(c => c.Text)));
                dialog.Close();
            };
            timer.Start();
            return timer;
        }
    }
}
