namespace LansaTra
{
    partial class ReplaceOptionalFieldValuesDlg
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReplaceOptionalFieldValuesDlg));
            this.lblOptFld = new System.Windows.Forms.Label();
            this.cbOptFld = new System.Windows.Forms.ComboBox();
            this.lblTables = new System.Windows.Forms.Label();
            this.btnClose = new System.Windows.Forms.Button();
            this.btnProcess = new System.Windows.Forms.Button();
            this.dgvTables = new System.Windows.Forms.DataGridView();
            this.selected = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.locationDescription = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.tableDescription = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.lblValue = new System.Windows.Forms.Label();
            this.tbValue = new System.Windows.Forms.TextBox();
            this.cbValue = new System.Windows.Forms.ComboBox();
            this.lblType = new System.Windows.Forms.Label();
            this.tbType = new System.Windows.Forms.TextBox();
            this.lblLenOrDec = new System.Windows.Forms.Label();
            this.tbLenOrDec = new System.Windows.Forms.TextBox();
            this.lblFormat = new System.Windows.Forms.Label();
            this.lblNewFormat = new System.Windows.Forms.Label();
            this.cbNewValue = new System.Windows.Forms.ComboBox();
            this.tbNewValue = new System.Windows.Forms.TextBox();
            this.lblNewValue = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.dgvTables)).BeginInit();
            this.SuspendLayout();
            // 
            // lblOptFld
            // 
            this.lblOptFld.AutoSize = true;
            this.lblOptFld.Location = new System.Drawing.Point(12, 20);
            this.lblOptFld.Name = "lblOptFld";
            this.lblOptFld.Size = new System.Drawing.Size(71, 13);
            this.lblOptFld.TabIndex = 0;
            this.lblOptFld.Text = "Optional Field";
            // 
            // cbOptFld
            // 
            this.cbOptFld.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbOptFld.FormattingEnabled = true;
            this.cbOptFld.Location = new System.Drawing.Point(15, 36);
            this.cbOptFld.Name = "cbOptFld";
            this.cbOptFld.Size = new System.Drawing.Size(365, 21);
            this.cbOptFld.TabIndex = 1;
            this.cbOptFld.SelectedIndexChanged += new System.EventHandler(this.cbOptFld_SelectedIndexChanged);
            this.cbOptFld.Format += new System.Windows.Forms.ListControlConvertEventHandler(this.cbOptFld_Format);
            // 
            // lblTables
            // 
            this.lblTables.AutoSize = true;
            this.lblTables.CausesValidation = false;
            this.lblTables.Location = new System.Drawing.Point(12, 169);
            this.lblTables.Name = "lblTables";
            this.lblTables.Size = new System.Drawing.Size(39, 13);
            this.lblTables.TabIndex = 14;
            this.lblTables.Text = "Tables";
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClose.CausesValidation = false;
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnClose.Location = new System.Drawing.Point(624, 438);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 23);
            this.btnClose.TabIndex = 17;
            this.btnClose.Text = "&Cancel";
            this.btnClose.UseVisualStyleBackColor = true;
            // 
            // btnProcess
            // 
            this.btnProcess.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnProcess.Location = new System.Drawing.Point(543, 438);
            this.btnProcess.Name = "btnProcess";
            this.btnProcess.Size = new System.Drawing.Size(75, 23);
            this.btnProcess.TabIndex = 16;
            this.btnProcess.Text = "&Process";
            this.btnProcess.UseVisualStyleBackColor = true;
            this.btnProcess.Click += new System.EventHandler(this.btnProcess_Click);
            // 
            // dgvTables
            // 
            this.dgvTables.AllowUserToAddRows = false;
            this.dgvTables.AllowUserToDeleteRows = false;
            this.dgvTables.AllowUserToOrderColumns = true;
            this.dgvTables.AllowUserToResizeColumns = false;
            this.dgvTables.AllowUserToResizeRows = false;
            this.dgvTables.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dgvTables.BackgroundColor = System.Drawing.SystemColors.ButtonFace;
            this.dgvTables.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvTables.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.selected,
            this.locationDescription,
            this.tableDescription});
            this.dgvTables.Location = new System.Drawing.Point(15, 185);
            this.dgvTables.Name = "dgvTables";
            this.dgvTables.Size = new System.Drawing.Size(684, 244);
            this.dgvTables.TabIndex = 15;
            // 
            // selected
            // 
            this.selected.DataPropertyName = "selected";
            this.selected.HeaderText = "";
            this.selected.Name = "selected";
            this.selected.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.selected.Width = 50;
            // 
            // locationDescription
            // 
            this.locationDescription.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.locationDescription.DataPropertyName = "locationDescription";
            this.locationDescription.FillWeight = 50F;
            this.locationDescription.HeaderText = "Location";
            this.locationDescription.Name = "locationDescription";
            this.locationDescription.ReadOnly = true;
            // 
            // tableDescription
            // 
            this.tableDescription.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.tableDescription.DataPropertyName = "tableDescription";
            this.tableDescription.FillWeight = 50F;
            this.tableDescription.HeaderText = "Table";
            this.tableDescription.Name = "tableDescription";
            // 
            // lblValue
            // 
            this.lblValue.AutoSize = true;
            this.lblValue.Location = new System.Drawing.Point(12, 64);
            this.lblValue.Name = "lblValue";
            this.lblValue.Size = new System.Drawing.Size(71, 13);
            this.lblValue.TabIndex = 6;
            this.lblValue.Text = "Current Value";
            // 
            // tbValue
            // 
            this.tbValue.Location = new System.Drawing.Point(15, 80);
            this.tbValue.Name = "tbValue";
            this.tbValue.Size = new System.Drawing.Size(365, 20);
            this.tbValue.TabIndex = 7;
            this.tbValue.Validating += new System.ComponentModel.CancelEventHandler(this.tbValue_Validating);
            // 
            // cbValue
            // 
            this.cbValue.FormattingEnabled = true;
            this.cbValue.Location = new System.Drawing.Point(57, 89);
            this.cbValue.Name = "cbValue";
            this.cbValue.Size = new System.Drawing.Size(367, 21);
            this.cbValue.TabIndex = 9;
            this.cbValue.Format += new System.Windows.Forms.ListControlConvertEventHandler(this.cbValue_Format);
            this.cbValue.Validating += new System.ComponentModel.CancelEventHandler(this.cbValue_Validating);
            // 
            // lblType
            // 
            this.lblType.AutoSize = true;
            this.lblType.Location = new System.Drawing.Point(389, 39);
            this.lblType.Name = "lblType";
            this.lblType.Size = new System.Drawing.Size(31, 13);
            this.lblType.TabIndex = 2;
            this.lblType.Text = "Type";
            // 
            // tbType
            // 
            this.tbType.Location = new System.Drawing.Point(426, 37);
            this.tbType.Name = "tbType";
            this.tbType.ReadOnly = true;
            this.tbType.Size = new System.Drawing.Size(62, 20);
            this.tbType.TabIndex = 3;
            this.tbType.TabStop = false;
            // 
            // lblLenOrDec
            // 
            this.lblLenOrDec.AutoSize = true;
            this.lblLenOrDec.Location = new System.Drawing.Point(503, 40);
            this.lblLenOrDec.Name = "lblLenOrDec";
            this.lblLenOrDec.Size = new System.Drawing.Size(40, 13);
            this.lblLenOrDec.TabIndex = 4;
            this.lblLenOrDec.Text = "Length";
            this.lblLenOrDec.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // tbLenOrDec
            // 
            this.tbLenOrDec.Location = new System.Drawing.Point(558, 37);
            this.tbLenOrDec.Name = "tbLenOrDec";
            this.tbLenOrDec.ReadOnly = true;
            this.tbLenOrDec.Size = new System.Drawing.Size(40, 20);
            this.tbLenOrDec.TabIndex = 5;
            this.tbLenOrDec.TabStop = false;
            // 
            // lblFormat
            // 
            this.lblFormat.AutoSize = true;
            this.lblFormat.Location = new System.Drawing.Point(389, 83);
            this.lblFormat.Name = "lblFormat";
            this.lblFormat.Size = new System.Drawing.Size(103, 13);
            this.lblFormat.TabIndex = 8;
            this.lblFormat.Text = "Format: yyyy/mm/dd";
            // 
            // lblNewFormat
            // 
            this.lblNewFormat.AutoSize = true;
            this.lblNewFormat.Location = new System.Drawing.Point(389, 127);
            this.lblNewFormat.Name = "lblNewFormat";
            this.lblNewFormat.Size = new System.Drawing.Size(103, 13);
            this.lblNewFormat.TabIndex = 12;
            this.lblNewFormat.Text = "Format: yyyy/mm/dd";
            // 
            // cbNewValue
            // 
            this.cbNewValue.FormattingEnabled = true;
            this.cbNewValue.Location = new System.Drawing.Point(57, 133);
            this.cbNewValue.Name = "cbNewValue";
            this.cbNewValue.Size = new System.Drawing.Size(367, 21);
            this.cbNewValue.TabIndex = 13;
            this.cbNewValue.Format += new System.Windows.Forms.ListControlConvertEventHandler(this.cbNewValue_Format);
            this.cbNewValue.Validating += new System.ComponentModel.CancelEventHandler(this.cbNewValue_Validating);
            // 
            // tbNewValue
            // 
            this.tbNewValue.Location = new System.Drawing.Point(15, 124);
            this.tbNewValue.Name = "tbNewValue";
            this.tbNewValue.Size = new System.Drawing.Size(365, 20);
            this.tbNewValue.TabIndex = 11;
            this.tbNewValue.Validating += new System.ComponentModel.CancelEventHandler(this.tbNewValue_Validating);
            // 
            // lblNewValue
            // 
            this.lblNewValue.AutoSize = true;
            this.lblNewValue.Location = new System.Drawing.Point(12, 108);
            this.lblNewValue.Name = "lblNewValue";
            this.lblNewValue.Size = new System.Drawing.Size(59, 13);
            this.lblNewValue.TabIndex = 10;
            this.lblNewValue.Text = "New Value";
            // 
            // ReplaceOptionalFieldValuesDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnClose;
            this.ClientSize = new System.Drawing.Size(714, 470);
            this.Controls.Add(this.lblNewFormat);
            this.Controls.Add(this.cbNewValue);
            this.Controls.Add(this.tbNewValue);
            this.Controls.Add(this.lblNewValue);
            this.Controls.Add(this.lblFormat);
            this.Controls.Add(this.tbLenOrDec);
            this.Controls.Add(this.lblLenOrDec);
            this.Controls.Add(this.tbType);
            this.Controls.Add(this.lblType);
            this.Controls.Add(this.cbValue);
            this.Controls.Add(this.tbValue);
            this.Controls.Add(this.lblValue);
            this.Controls.Add(this.dgvTables);
            this.Controls.Add(this.btnProcess);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.lblTables);
            this.Controls.Add(this.cbOptFld);
            this.Controls.Add(this.lblOptFld);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ReplaceOptionalFieldValuesDlg";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Replace Optional Field Values";
            ((System.ComponentModel.ISupportInitialize)(this.dgvTables)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblOptFld;
        private System.Windows.Forms.ComboBox cbOptFld;
        private System.Windows.Forms.Label lblTables;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.Button btnProcess;
        private System.Windows.Forms.DataGridView dgvTables;
        private System.Windows.Forms.Label lblValue;
        private System.Windows.Forms.TextBox tbValue;
        private System.Windows.Forms.ComboBox cbValue;
        private System.Windows.Forms.DataGridViewCheckBoxColumn selected;
        private System.Windows.Forms.DataGridViewTextBoxColumn locationDescription;
        private System.Windows.Forms.DataGridViewTextBoxColumn tableDescription;
        private System.Windows.Forms.Label lblType;
        private System.Windows.Forms.TextBox tbType;
        private System.Windows.Forms.Label lblLenOrDec;
        private System.Windows.Forms.TextBox tbLenOrDec;
        private System.Windows.Forms.Label lblFormat;
        private System.Windows.Forms.Label lblNewFormat;
        private System.Windows.Forms.ComboBox cbNewValue;
        private System.Windows.Forms.TextBox tbNewValue;
        private System.Windows.Forms.Label lblNewValue;
    }
}
