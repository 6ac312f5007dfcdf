/*
 * Shows a dialog that lists the company's active applications that have optional fields set up,
 * and recomputes the stored optional-field counts for the ones the user ticks. The constructor
 * fills the grid. Update checks that something is ticked, asks for confirmation and opens a Meter
 * progress window. It then runs one SQL transaction per selected module, with one UPDATE per
 * descriptor table. Cancelling on the Meter rolls back the module in progress and stops the loop.
 * An exception shows an error and stops at that module, while modules already done stay committed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;
using LansaTra.DBToolsLib;
using LansaTra.Properties;

namespace LansaTra
{
    public class UpdateOptionalFieldCountsDlg : Form
    {
        #region private variables

        /// <summary>
        /// Each module's transaction begins on this connection, so it must already be open when
        /// Update is clicked.
        /// </summary>
        private readonly SqlConnection _conn;

        private readonly Company _company;

        /// <summary>
        /// Loaded once in the constructor and used both to filter the grid and to find a module's
        /// tables at update time.
        /// </summary>
        private readonly OptFldDescriptor _optFldDescriptor;

        /// <summary>
        /// Non-null only between MeterOpen and MeterClose. UpdateOptionalFieldCount and
        /// UpdateTableCount read it without a null check, so they may only run inside that window.
        /// </summary>
        private Meter _meter;

        private IContainer components;
        private DataGridView dgvOptFlds;
        private Button btnUpdate;
        private Button btnCancel;
        private Label lblAll;
        private Label lblNone;
        private Label lblSelectOptionalFields;
        private DataGridViewCheckBoxColumn selected;
        private DataGridViewTextBoxColumn name;
        private DataGridViewTextBoxColumn description;
        #endregion

        #region constructors

        public UpdateOptionalFieldCountsDlg(SqlConnection conn, Company company)
        {
            if (conn == null)
            {
                throw new ArgumentNullException("conn");
            }

            if (company == null)
            {
                throw new ArgumentNullException("company");
            }

            _conn = conn;
            _company = company;
            _optFldDescriptor = OptFldDescriptor.LoadDescriptor();

            InitializeComponent();
            // Taken after InitializeComponent, so the designer's size becomes the smallest size
            // the user can shrink the dialog to.
            MinimumSize = this.Size;

            dgvOptFlds.AutoGenerateColumns = false;
            ShowOptionalFields();
        }

        #endregion

        #region private methods

        /// <summary>
        /// Adds a row only when the application has a setup entry, its header table exists in the
        /// company, and it has a module descriptor. The name cell holds the module Id that Update
        /// later passes to UpdateOptionalFieldCount.
        /// </summary>
        private void ShowOptionalFields()
        {
            dgvOptFlds.Rows.Clear();

            foreach (AccpacApp app in _company.ActiveApps)
            {
                OptionalFieldsSetupElement setup = _optFldDescriptor.GetSetup(app.Id);
                if (setup == null || !_company.TableExists(setup.HeaderName)) continue;

                ModuleElement mod = _optFldDescriptor.GetModule(app.Id);
                if (mod == null) continue;

                int iRow = dgvOptFlds.Rows.Add();
                // Set explicitly because btnUpdate_Click casts this cell's Value to bool, which
                // would fail on a null value.
                dgvOptFlds.Rows[iRow].Cells["selected"].Value = false;
                dgvOptFlds.Rows[iRow].Cells["name"].Value = mod.Id;
                dgvOptFlds.Rows[iRow].Cells["description"].Value = mod.Name;
            }
        }

        /// <summary>
        /// Backs the All and None labels. The current cell is cleared and then restored so the new
        /// checkbox values show without moving the user's position.
        /// </summary>
        private void dgvOptFlds_setSelected(bool bChecked)
        {
            // save position of current cell
            DataGridViewCell ctCell = dgvOptFlds.CurrentCell;

            // remove current cell so checkbox-events work
            if (ctCell != null)
            {
                dgvOptFlds.CurrentCell = null;
            }

            // select or deselect all checkboxes
            foreach (DataGridViewRow row in dgvOptFlds.Rows)
            {
                row.Cells["selected"].Value = bChecked;
            }

            // restore position of current cell
            if (ctCell != null)
            {
                dgvOptFlds.CurrentCell = ctCell;
            }
        }

        private void lblAll_Click(object sender, EventArgs e)
        {
            dgvOptFlds_setSelected(true);
        }

        /// <summary>
        /// Underlines the label while the pointer is over it so it reads as a link. The font is
        /// rebuilt keeping only its name and size.
        /// </summary>
        private void lblAll_MouseEnter(object sender, EventArgs e)
        {
            Label lbl = (Label)sender;
            lbl.Font = new Font(lbl.Font.Name, lbl.Font.SizeInPoints, FontStyle.Underline);
        }

        private void lblAll_MouseLeave(object sender, EventArgs e)
        {
            Label lbl = (Label)sender;
            lbl.Font = new Font(lbl.Font.Name, lbl.Font.SizeInPoints, FontStyle.Regular);
        }

        private void lblNone_Click(object sender, EventArgs e)
        {
            dgvOptFlds_setSelected(false);
        }

        private void lblNone_MouseEnter(object sender, EventArgs e)
        {
            Label lbl = (Label)sender;
            lbl.Font = new Font(lbl.Font.Name, lbl.Font.SizeInPoints, FontStyle.Underline);
        }

        private void lblNone_MouseLeave(object sender, EventArgs e)
        {
            Label lbl = (Label)sender;
            lbl.Font = new Font(lbl.Font.Name, lbl.Font.SizeInPoints, FontStyle.Regular);
        }

        /// <summary>
        /// Returns false only when an exception was caught. An unknown module, a module with no
        /// tables, a cancel and a commit all return true. Cancel is checked between tables, so a
        /// table already running finishes before the rollback.
        /// </summary>
        private bool UpdateOptionalFieldCount(string sModule)
        {
            SqlTransaction sqlTran = null;

            ModuleElement modDesc = _optFldDescriptor.GetModule(sModule);
            if (modDesc?.Tables == null) return true;

            try
            {
                sqlTran = _conn.BeginTransaction();

                //processes the tables from OptFldDescriptors.xml
                foreach (TableElement optFldTable in modDesc.Tables)
                {
                    if (_meter.IsCancelled) break;

                    UpdateTableCount(sqlTran, optFldTable);
                }

                if (!_meter.IsCancelled)
                {
                    MeterSetMessage($"Completing {Text} for {modDesc.Name}...");
                    sqlTran.Commit();
                    sqlTran.Dispose();
                    // Nulling the transaction after Commit or Rollback stops the finally block
                    // from rolling it back a second time.
                    sqlTran = null;
                }
                else
                {
                    MeterSetMessage($"Cancelling {Text} for {modDesc.Name}...");
                    sqlTran.Rollback();
                    sqlTran.Dispose();
                    sqlTran = null;
                }

                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("The following error occured:" + Environment.NewLine + Environment.NewLine + ex.Message + Environment.NewLine + Environment.NewLine + ex.StackTrace + Environment.NewLine + Environment.NewLine + "No applications have been updated.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            finally
            {
                // Reached with a live transaction only when an exception left it open, such as a
                // failed UPDATE or a failed Commit.
                if (sqlTran != null)
                {
                    sqlTran.Rollback();
                    sqlTran.Dispose();
                }
            }
        }

        /// <summary>
        /// Sets the parent's count column for every parent row, because the UPDATE has no outer
        /// WHERE. A ParentCountField of NULL in any letter case skips the table. Fields are paired
        /// by the same segment index in both tables: segments [0,1], parent fields A,B and info
        /// fields X,Y give [Info].[X]=[Parent].[A] and [Info].[Y]=[Parent].[B].
        /// </summary>
        private void UpdateTableCount(SqlTransaction sqlTran, TableElement optFldTable)
        {
            _meter.SetMessage($"Updating table {optFldTable.Parent}...");

            DCTTABLE parentTable = _company.TableDictionary(optFldTable.Parent);
            DCTTABLE infoTable = _company.TableDictionary(optFldTable.Name);

            if (!optFldTable.ParentCountField.Equals("NULL", StringComparison.InvariantCultureIgnoreCase))
            {
                //sets up the WHERE clause
                string sWhere = "";

                //generates the SELECT ... FROM and WHERE...
                foreach (int iSeg in parentTable.keys[0].segments)
                {
                    if (sWhere.Length > 0)
                    {
                        sWhere += " and ";
                    }
                    sWhere += $"[{optFldTable.Name}].[{infoTable.fields[iSeg].fieldName}]=[{optFldTable.Parent}].[{parentTable.fields[iSeg].fieldName}]";
                }

                //updates LINECNT, if there's a ParentCountField
                if (!optFldTable.ParentCountField.Equals("NULL", StringComparison.InvariantCultureIgnoreCase))
                {
                    string cmd = $"UPDATE [{optFldTable.Parent}] SET [{optFldTable.ParentCountField}]=(SELECT COUNT(*) FROM [{optFldTable.Name}] WHERE {sWhere})";
                    ExecuteCommand(sqlTran, cmd);
                }
            }
        }

        /// <summary>
        /// Runs one statement inside the given transaction. The command's Transaction must be set
        /// because ADO.NET refuses to run a command on a connection with an open local transaction
        /// otherwise. The SQL text is also written to the console.
        /// </summary>
        private void ExecuteCommand(SqlTransaction sqlTran, string command)
        {
            using (SqlCommand sqlComm = sqlTran.Connection.CreateCommand())
            {
                sqlComm.CommandText = command;
                sqlComm.CommandTimeout = 0; //wait forever
                sqlComm.Transaction = sqlTran;

                Console.WriteLine(sqlComm.CommandText);

                sqlComm.ExecuteNonQuery();
            }
        }

        private void btnUpdate_Click(object sender, EventArgs e)
        {
            // check if any optional fields are selected
            bool bSelected = false;

            foreach (DataGridViewRow row in dgvOptFlds.Rows)
            {
                // The cast is safe only because every row's value is set to a bool in
                // ShowOptionalFields and dgvOptFlds_setSelected.
                if ((bool)row.Cells["selected"].Value)
                {
                    bSelected = true; 
                    break;
                }
            }

            if (!bSelected)
            {
                MessageBox.Show("You have not selected any applications to update.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            using (ConfirmUpdateDlg dlgConfirmUpdate = new ConfirmUpdateDlg())
            {
                if (dlgConfirmUpdate.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
            }

            MeterOpen();
            bool bFailed = false;
            // Processes the ticked rows in grid order. The loop stops on a cancel or on the first
            // module that returns false.
            foreach (DataGridViewRow row in dgvOptFlds.Rows)
            {
                if (_meter.IsCancelled) break;

                if ((bool)row.Cells["selected"].Value)
                {
                    bFailed = !UpdateOptionalFieldCount((string)row.Cells["name"].Value);
                    if (bFailed) break;
                }
            }

            // MeterClose returns true when the user cancelled. A failure has shown its error.
            if (!MeterClose())
            {
                // On failure the error box has already been shown, so no success message is added.
                if (!bFailed)
                    MessageBox.Show("Optional field counts have been updated for the selected Applications.", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                MessageBox.Show($"{Text} canceled.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        private void MeterOpen()
        {
            // Shown non-modally so this thread keeps running the update loop while the Meter is
            // visible.
            _meter = new Meter(true, false, Text);
            _meter.SetMessage(string.Empty);
            _meter.Show();
        }

        /// <summary>
        /// Reads the cancel flag before closing, returns it, and always resets _meter to null. It
        /// is safe to call when no Meter is open.
        /// </summary>
        private bool MeterClose()
        {
            bool bCancelled = false;

            if (_meter != null)
            {
                bCancelled = _meter.IsCancelled;
                _meter.Close();
            }

            _meter = null;

            return bCancelled;
        }

        private void MeterSetMessage(string message)
        {
            // The null-conditional call lets messages be sent when no Meter is open, unlike the
            // direct _meter calls in UpdateTableCount.
            _meter?.SetMessage(message);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The column Name values "selected", "name" and "description" are the keys the code uses
        /// to index cells. Setting CancelButton to btnCancel, whose DialogResult is Cancel, makes
        /// Esc close the dialog. Fill weights 20 and 80 split the width left after the checkbox
        /// column 1:4 between Application and Name.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(UpdateOptionalFieldCountsDlg));
            this.dgvOptFlds = new DataGridView();
            this.selected = new DataGridViewCheckBoxColumn();
            this.name = new DataGridViewTextBoxColumn();
            this.description = new DataGridViewTextBoxColumn();
            this.btnUpdate = new Button();
            this.btnCancel = new Button();
            this.lblAll = new Label();
            this.lblNone = new Label();
            this.lblSelectOptionalFields = new Label();
            ((ISupportInitialize)(this.dgvOptFlds)).BeginInit();
            this.SuspendLayout();

            this.dgvOptFlds.AllowUserToAddRows = false;
            this.dgvOptFlds.AllowUserToDeleteRows = false;
            this.dgvOptFlds.AllowUserToResizeColumns = false;
            this.dgvOptFlds.AllowUserToResizeRows = false;
            this.dgvOptFlds.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left)
            | AnchorStyles.Right)));
            this.dgvOptFlds.BackgroundColor = SystemColors.ButtonFace;
            this.dgvOptFlds.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvOptFlds.Columns.AddRange(new DataGridViewColumn[] {
            this.selected,
            this.name,
            this.description});
            this.dgvOptFlds.Location = new Point(12, 55);
            this.dgvOptFlds.MultiSelect = false;
            this.dgvOptFlds.Name = "dgvOptFlds";
            this.dgvOptFlds.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.dgvOptFlds.Size = new Size(820, 269);
            this.dgvOptFlds.TabIndex = 3;

            this.selected.HeaderText = " ";
            this.selected.Name = "selected";
            this.selected.Width = 50;

            this.name.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            this.name.FillWeight = 20F;
            this.name.HeaderText = "Application";
            this.name.Name = "name";
            this.name.ReadOnly = true;

            this.description.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            this.description.FillWeight = 80F;
            this.description.HeaderText = "Name";
            this.description.Name = "description";
            this.description.ReadOnly = true;

            this.btnUpdate.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.btnUpdate.Location = new Point(676, 341);
            this.btnUpdate.Name = "btnUpdate";
            this.btnUpdate.Size = new Size(75, 23);
            this.btnUpdate.TabIndex = 5;
            this.btnUpdate.Text = "&Update";
            this.btnUpdate.UseVisualStyleBackColor = true;
            this.btnUpdate.Click += new EventHandler(this.btnUpdate_Click);

            this.btnCancel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(757, 341);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 6;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;

            this.lblAll.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.lblAll.AutoSize = true;
            this.lblAll.Location = new Point(12, 39);
            this.lblAll.Name = "lblAll";
            this.lblAll.Size = new Size(18, 13);
            this.lblAll.TabIndex = 1;
            this.lblAll.Text = "All";
            this.lblAll.Click += new EventHandler(this.lblAll_Click);
            this.lblAll.MouseEnter += new EventHandler(this.lblAll_MouseEnter);
            this.lblAll.MouseLeave += new EventHandler(this.lblAll_MouseLeave);

            this.lblNone.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.lblNone.AutoSize = true;
            this.lblNone.Location = new Point(36, 39);
            this.lblNone.Name = "lblNone";
            this.lblNone.Size = new Size(33, 13);
            this.lblNone.TabIndex = 2;
            this.lblNone.Text = "None";
            this.lblNone.Click += new EventHandler(this.lblNone_Click);
            this.lblNone.MouseEnter += new EventHandler(this.lblNone_MouseEnter);
            this.lblNone.MouseLeave += new EventHandler(this.lblNone_MouseLeave);

            this.lblSelectOptionalFields.AutoSize = true;
            this.lblSelectOptionalFields.Location = new Point(12, 12);
            this.lblSelectOptionalFields.Name = "lblSelectOptionalFields";
            this.lblSelectOptionalFields.Size = new Size(163, 13);
            this.lblSelectOptionalFields.TabIndex = 0;
            this.lblSelectOptionalFields.Text = "Select the Applications to update";

            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(844, 376);
            this.Controls.Add(this.lblSelectOptionalFields);
            this.Controls.Add(this.lblNone);
            this.Controls.Add(this.lblAll);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnUpdate);
            this.Controls.Add(this.dgvOptFlds);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Name = "UpdateOptionalFieldCountsDlg";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Update Optional Field Counts";
            ((ISupportInitialize)(this.dgvOptFlds)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

    }
}
