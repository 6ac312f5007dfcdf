/*
 * Shows a small progress dialog that code running on the UI thread drives step by step. The
 * constructor hides the cancel button or the progress bar when the caller does not want them. The
 * caller then sets the title, message and percentage, and polls IsCancelled. SetMessage,
 * SetPercentageComplete and IsCancelled all call Application.DoEvents, so the window repaints and
 * pending clicks are handled while the caller's loop keeps the thread busy. A Cancel click sets
 * the cancelled flag and disables the button, but the form stays open.
 */
using System;
using System.Windows.Forms;

namespace LansaTra
{
    public partial class Meter : Form
    {
        private readonly bool _hasCancelButton;
        private readonly bool _hasProgressBar;
        private bool _cancelled;

        /// <summary>
        /// The progress range is fixed at 0 to 100, so SetPercentageComplete values map straight
        /// onto the bar.
        /// </summary>
        public Meter(bool hasCancelButton, bool hasProgressBar)
        {
            InitializeComponent();
            _hasCancelButton = hasCancelButton;
            if (!_hasCancelButton)
            {
                btnCancel.Visible = false;
            }
            _hasProgressBar = hasProgressBar;
            if (!_hasProgressBar)
            {
                progressBar1.Visible = false;
            }
            _cancelled = false;
            progressBar1.Minimum = 0;
            progressBar1.Maximum = 100;
            progressBar1.Value = 0;
        }

        public Meter(bool hasCancelButton, bool hasProgressBar, string title)
            : this(hasCancelButton, hasProgressBar)
        {
            SetTitle(title);
        }

        public void SetTitle(string title)
        {
            if (title == null)
            {
                title = string.Empty;
            }
            Text = title;
        }

        public void SetMessage(string msg)
        {
            if (msg == null)
            {
                msg = string.Empty;
            }
            lblMessage.Text = msg;
            // DoEvents lets the new label text paint even though the caller has not returned to
            // the message loop.
            Application.DoEvents();
        }

        public void SetPercentageComplete(int pct)
        {
            if (!_hasProgressBar)
            {
                throw new ApplicationException("meter does not have a gauge");
            }
            // These bounds match the Minimum and Maximum set in the constructor. For example, 150
            // is rejected here before it reaches the ProgressBar.
            if (pct < 0 || pct > 100)
            {
                throw new ArgumentException("pct must be in range 0 to 100");
            }
            progressBar1.Value = pct;
            progressBar1.Refresh();
            Application.DoEvents();
        }

        public bool IsCancelled
        {
            get
            {
                if (!_hasCancelButton)
                {
                    return false;
                }
                // Pumping messages here runs any queued Cancel click through btnCancel_Click
                // before the flag is read. Without it, a click would wait until the caller's work
                // ends.
                Application.DoEvents();
                return _cancelled;
            }
        }

        public void TestCancel()
        {
            // The handler ignores sender and args, so passing nulls goes through the same
            // visibility checks as a real click.
            btnCancel_Click(null, null);
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            if (!_hasCancelButton)
            {
                return;
            }
            if (!btnCancel.Visible)
            {
                return;
            }
            _cancelled = true;
            // The button is disabled so a second click cannot run again. Cancel only changes the
            // message and does not close the dialog.
            btnCancel.Enabled = false;
            Cancel();
        }

        public void Complete()
        {
            SetMessage(string.Format("Completing {0}...", Text));
        }

        public void Cancel()
        {
            SetMessage(string.Format("Cancelling {0}...", Text));
        }
    }
}
