namespace LansaTra
{
	partial class DeleteOptionalFieldsDlg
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DeleteOptionalFieldsDlg));
			this.dgvOptFlds = new System.Windows.Forms.DataGridView();
			this.selected = new System.Windows.Forms.DataGridViewCheckBoxColumn();
			this.name = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.description = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.btnDelete = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.lblAll = new System.Windows.Forms.Label();
			this.lblNone = new System.Windows.Forms.Label();
			this.lblSelectOptionalFields = new System.Windows.Forms.Label();
			this.chkDeleteDefn = new System.Windows.Forms.CheckBox();
			((System.ComponentModel.ISupportInitialize)(this.dgvOptFlds)).BeginInit();
			this.SuspendLayout();
			// 
			// dgvOptFlds
			// 
			this.dgvOptFlds.AllowUserToAddRows = false;
			this.dgvOptFlds.AllowUserToDeleteRows = false;
			this.dgvOptFlds.AllowUserToResizeColumns = false;
			this.dgvOptFlds.AllowUserToResizeRows = false;
			this.dgvOptFlds.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.dgvOptFlds.BackgroundColor = System.Drawing.SystemColors.ButtonFace;
			this.dgvOptFlds.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dgvOptFlds.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.selected,
            this.name,
            this.description});
			this.dgvOptFlds.Location = new System.Drawing.Point(12, 55);
			this.dgvOptFlds.MultiSelect = false;
			this.dgvOptFlds.Name = "dgvOptFlds";
			this.dgvOptFlds.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.dgvOptFlds.Size = new System.Drawing.Size(820, 269);
			this.dgvOptFlds.TabIndex = 3;
			// 
			// selected
			// 
			this.selected.HeaderText = " ";
			this.selected.Name = "selected";
			this.selected.Width = 50;
			// 
			// name
			// 
			this.name.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.name.FillWeight = 20F;
			this.name.HeaderText = "Name";
			this.name.Name = "name";
			this.name.ReadOnly = true;
			// 
			// description
			// 
			this.description.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.description.FillWeight = 80F;
			this.description.HeaderText = "Description";
			this.description.Name = "description";
			this.description.ReadOnly = true;
			// 
			// btnDelete
			// 
			this.btnDelete.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnDelete.Location = new System.Drawing.Point(676, 341);
			this.btnDelete.Name = "btnDelete";
			this.btnDelete.Size = new System.Drawing.Size(75, 23);
			this.btnDelete.TabIndex = 5;
			this.btnDelete.Text = "&Delete";
			this.btnDelete.UseVisualStyleBackColor = true;
			this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(757, 341);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 6;
			this.btnCancel.Text = "&Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			// 
			// lblAll
			// 
			this.lblAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.lblAll.AutoSize = true;
			this.lblAll.Location = new System.Drawing.Point(12, 39);
			this.lblAll.Name = "lblAll";
			this.lblAll.Size = new System.Drawing.Size(18, 13);
			this.lblAll.TabIndex = 1;
			this.lblAll.Text = "All";
			this.lblAll.Click += new System.EventHandler(this.lblAll_Click);
			this.lblAll.MouseEnter += new System.EventHandler(this.lblAll_MouseEnter);
			this.lblAll.MouseLeave += new System.EventHandler(this.lblAll_MouseLeave);
			// 
			// lblNone
			// 
			this.lblNone.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.lblNone.AutoSize = true;
			this.lblNone.Location = new System.Drawing.Point(36, 39);
			this.lblNone.Name = "lblNone";
			this.lblNone.Size = new System.Drawing.Size(33, 13);
			this.lblNone.TabIndex = 2;
			this.lblNone.Text = "None";
			this.lblNone.Click += new System.EventHandler(this.lblNone_Click);
			this.lblNone.MouseEnter += new System.EventHandler(this.lblNone_MouseEnter);
			this.lblNone.MouseLeave += new System.EventHandler(this.lblNone_MouseLeave);
			// 
			// lblSelectOptionalFields
			// 
			this.lblSelectOptionalFields.AutoSize = true;
			this.lblSelectOptionalFields.Location = new System.Drawing.Point(12, 12);
			this.lblSelectOptionalFields.Name = "lblSelectOptionalFields";
			this.lblSelectOptionalFields.Size = new System.Drawing.Size(166, 13);
			this.lblSelectOptionalFields.TabIndex = 0;
			this.lblSelectOptionalFields.Text = "Select the optional fields to delete";
			// 
			// chkDeleteDefn
			// 
			this.chkDeleteDefn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.chkDeleteDefn.AutoSize = true;
			this.chkDeleteDefn.Location = new System.Drawing.Point(12, 341);
			this.chkDeleteDefn.Name = "chkDeleteDefn";
			this.chkDeleteDefn.Size = new System.Drawing.Size(298, 17);
			this.chkDeleteDefn.TabIndex = 4;
			this.chkDeleteDefn.Text = "Delete the optional field definitions from Common Services";
			this.chkDeleteDefn.UseVisualStyleBackColor = true;
			// 
			// DeleteOptionalFieldsDlg
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(844, 376);
			this.Controls.Add(this.chkDeleteDefn);
			this.Controls.Add(this.lblSelectOptionalFields);
			this.Controls.Add(this.lblNone);
			this.Controls.Add(this.lblAll);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnDelete);
			this.Controls.Add(this.dgvOptFlds);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "DeleteOptionalFieldsDlg";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Delete Optional Fields";
			((System.ComponentModel.ISupportInitialize)(this.dgvOptFlds)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.DataGridView dgvOptFlds;
		private System.Windows.Forms.Button btnDelete;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Label lblAll;
		private System.Windows.Forms.Label lblNone;
		private System.Windows.Forms.Label lblSelectOptionalFields;
		private System.Windows.Forms.DataGridViewCheckBoxColumn selected;
		private System.Windows.Forms.DataGridViewTextBoxColumn name;
		private System.Windows.Forms.DataGridViewTextBoxColumn description;
		private System.Windows.Forms.CheckBox chkDeleteDefn;
	}
}
