using System;
using System.Drawing;
using System.Windows.Forms;

namespace Calranex.Unity.Connection
{
    /// <summary>
    /// the "fetching data" form shown while a background fetch runs.  ShowDialog answers Cancel only when the user
    /// pressed the Cancel button; a fetch that ends closes it, even when it ended before the dialog was shown.
    /// </summary>
    public class FrmSplashScreen : Form
    {
        /// <summary>
        /// the timer ticks on the form's thread, so DialogResult is never set from the fetch's
        /// thread
        /// </summary>
        private readonly Timer _closeTimer = new Timer { Interval = 100 };
        private volatile bool _fetchFinished;

        public FrmSplashScreen()
        {
            Text = "Fetching data";
            ClientSize = new Size(280, 90);
            StartPosition = FormStartPosition.CenterScreen;
            Controls.Add(new Label { Text = "Fetching data, please wait...", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
            Controls.Add(new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom });
            _closeTimer.Tick += (sender, e) =>
            {
                if (!_fetchFinished) return;
                // cleared so the same form shown again waits for its own fetch to end
                _fetchFinished = false;
                DialogResult = DialogResult.OK;
            };
            Disposed += (sender, e) => _closeTimer.Dispose();
        }

        /// <summary>
        /// called when the fetch has ended: the dialog closes as soon as it is shown
        /// </summary>
        public new void Close()
        {
            _fetchFinished = true;
        }

        /// <summary>
        /// Close only marks the fetch as ended, which is safe from any thread, so the fetch's thread need not invoke
        /// it on the form's thread (under Mono, a call invoked there before the dialog shows never runs)
        /// </summary>
        public new bool InvokeRequired
        {
            get { return false; }
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            // runs only while shown; a Close before showing stays in the flag and closes the
            // dialog at the first tick
            _closeTimer.Enabled = Visible;
        }
    }
}
