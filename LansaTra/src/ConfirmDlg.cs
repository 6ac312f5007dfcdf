/*
 * Modal OK/Cancel dialogs asked before a tool changes the company database. The base form puts the
 * caller's change text above a fixed warning and backup reminder. Each subclass only supplies that
 * text, and the caller reads the result of ShowDialog.
 */
using System.Drawing;
using System.Windows.Forms;

namespace LansaTra
{
    /// <summary>
    /// Modal confirmation before a change to the company database: OK goes on, Cancel stops.
    /// </summary>
    public class ConfirmDlg : Form
    {
        /// <summary>
        /// The label is 380 by 100 pixels and does not grow, so a change text of more than a few
        /// lines gets cut off at the bottom.
        /// </summary>
        public ConfirmDlg(string change)
        {
            Label lblMessage = new Label();
            lblMessage.Size = new Size(380, 100);
            lblMessage.Location = new Point(12, 15);
            lblMessage.Text = change + "\n\nThis cannot be undone. Make sure you have a backup of the company database.\n\nDo you want to continue?";

            Button btnOK = new Button();
            btnOK.Text = "OK";
            // With DialogResult set on each button, a click closes the modal form and returns that
            // value from ShowDialog, so neither button needs a Click handler.
            btnOK.DialogResult = DialogResult.OK;
            btnOK.Location = new Point(236, 125);

            Button btnCancel = new Button();
            btnCancel.Text = "Cancel";
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(317, 125);

            this.Text = "Confirm";
            this.ClientSize = new Size(404, 160);
            this.Controls.Add(lblMessage);
            this.Controls.Add(btnOK);
            this.Controls.Add(btnCancel);
            // Enter chooses OK and Esc chooses Cancel. Closing the window with its close box also
            // returns Cancel.
            this.AcceptButton = btnOK;
            this.CancelButton = btnCancel;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            // CenterParent only takes effect when the caller passes an owner to ShowDialog.
            this.StartPosition = FormStartPosition.CenterParent;
        }
    }

    /// <summary>
    /// Each subclass is the base dialog with one fixed change text, one per tool that changes data.
    /// </summary>
    public class ConfirmAddDlg : ConfirmDlg
    {
        public ConfirmAddDlg() : base("The optional field value will be added to every record of the selected tables that does not have the optional field.") { }
    }

    public class ConfirmChangeDlg : ConfirmDlg
    {
        public ConfirmChangeDlg() : base("The new value will be set in the selected tables, or the new length in Common Services and in every table that uses the optional field.") { }
    }

    public class ConfirmDeleteDlg : ConfirmDlg
    {
        public ConfirmDeleteDlg() : base("The selected optional fields will be deleted from every table that holds them, and from Common Services if ticked.") { }
    }

    public class ConfirmRenameDlg : ConfirmDlg
    {
        public ConfirmRenameDlg() : base("The optional field will be renamed in Common Services and in every table that uses it.") { }
    }

    public class ConfirmUpdateDlg : ConfirmDlg
    {
        public ConfirmUpdateDlg() : base("The optional field counts of the records of the selected applications will be updated.") { }
    }
}
