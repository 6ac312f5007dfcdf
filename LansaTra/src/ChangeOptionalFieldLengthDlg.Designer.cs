namespace LansaTra
{
    partial class ChangeOptionalFieldLengthDlg
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChangeOptionalFieldLengthDlg));
            this.tbLenOrDec = new System.Windows.Forms.TextBox();
            this.lblLenOrDec = new System.Windows.Forms.Label();
            this.tbType = new System.Windows.Forms.TextBox();
            this.lblType = new System.Windows.Forms.Label();
            this.cbOptFld = new System.Windows.Forms.ComboBox();
            this.lblOptFld = new System.Windows.Forms.Label();
            this.btnProcess = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.txtValue = new System.Windows.Forms.TextBox();
            this.lblNewLength = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // tbLenOrDec
            // 
            this.tbLenOrDec.Location = new System.Drawing.Point(555, 24);
            this.tbLenOrDec.Name = "tbLenOrDec";
            this.tbLenOrDec.ReadOnly = true;
            this.tbLenOrDec.Size = new System.Drawing.Size(40, 20);
            this.tbLenOrDec.TabIndex = 5;
            // 
            // lblLenOrDec
            // 
            this.lblLenOrDec.AutoSize = true;
            this.lblLenOrDec.Location = new System.Drawing.Point(500, 27);
            this.lblLenOrDec.Name = "lblLenOrDec";
            this.lblLenOrDec.Size = new System.Drawing.Size(40, 13);
            this.lblLenOrDec.TabIndex = 4;
            this.lblLenOrDec.Text = "Length";
            this.lblLenOrDec.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // tbType
            // 
            this.tbType.Location = new System.Drawing.Point(423, 24);
            this.tbType.Name = "tbType";
            this.tbType.ReadOnly = true;
            this.tbType.Size = new System.Drawing.Size(62, 20);
            this.tbType.TabIndex = 3;
            // 
            // lblType
            // 
            this.lblType.AutoSize = true;
            this.lblType.Location = new System.Drawing.Point(386, 26);
            this.lblType.Name = "lblType";
            this.lblType.Size = new System.Drawing.Size(31, 13);
            this.lblType.TabIndex = 2;
            this.lblType.Text = "Type";
            // 
            // cbOptFld
            // 
            this.cbOptFld.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbOptFld.FormattingEnabled = true;
            this.cbOptFld.Location = new System.Drawing.Point(12, 23);
            this.cbOptFld.Name = "cbOptFld";
            this.cbOptFld.Size = new System.Drawing.Size(365, 21);
            this.cbOptFld.TabIndex = 1;
            this.cbOptFld.SelectedIndexChanged += new System.EventHandler(this.cbOptFld_SelectedIndexChanged);
            this.cbOptFld.Format += new System.Windows.Forms.ListControlConvertEventHandler(this.cbOptFld_Format);
            // 
            // lblOptFld
            // 
            this.lblOptFld.AutoSize = true;
            this.lblOptFld.Location = new System.Drawing.Point(9, 7);
            this.lblOptFld.Name = "lblOptFld";
            this.lblOptFld.Size = new System.Drawing.Size(121, 13);
            this.lblOptFld.TabIndex = 0;
            this.lblOptFld.Text = "Optional Field  to Resize";
            // 
            // btnProcess
            // 
            this.btnProcess.Location = new System.Drawing.Point(438, 139);
            this.btnProcess.Name = "btnProcess";
            this.btnProcess.Size = new System.Drawing.Size(75, 23);
            this.btnProcess.TabIndex = 10;
            this.btnProcess.Text = "&Process";
            this.btnProcess.UseVisualStyleBackColor = true;
            this.btnProcess.Click += new System.EventHandler(this.btnProcess_Click);
            // 
            // btnClose
            // 
            this.btnClose.CausesValidation = false;
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnClose.Location = new System.Drawing.Point(519, 139);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 23);
            this.btnClose.TabIndex = 11;
            this.btnClose.Text = "&Cancel";
            this.btnClose.UseVisualStyleBackColor = true;
            // 
            // txtValue
            // 
            this.txtValue.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.txtValue.Location = new System.Drawing.Point(12, 72);
            this.txtValue.MaxLength = 2;
            this.txtValue.Name = "txtValue";
            this.txtValue.Size = new System.Drawing.Size(40, 20);
            this.txtValue.TabIndex = 7;
            // 
            // lblNewLength
            // 
            this.lblNewLength.AutoSize = true;
            this.lblNewLength.Location = new System.Drawing.Point(9, 56);
            this.lblNewLength.Name = "lblNewLength";
            this.lblNewLength.Size = new System.Drawing.Size(65, 13);
            this.lblNewLength.TabIndex = 6;
            this.lblNewLength.Text = "New Length";
            // 
            // ChangeOptionalFieldLengthDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnClose;
            this.ClientSize = new System.Drawing.Size(606, 168);
            this.Controls.Add(this.lblNewLength);
            this.Controls.Add(this.txtValue);
            this.Controls.Add(this.btnProcess);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.tbLenOrDec);
            this.Controls.Add(this.lblLenOrDec);
            this.Controls.Add(this.tbType);
            this.Controls.Add(this.lblType);
            this.Controls.Add(this.cbOptFld);
            this.Controls.Add(this.lblOptFld);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ChangeOptionalFieldLengthDlg";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Change Optional Field Length (Text fields only)";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.TextBox tbLenOrDec;
        private System.Windows.Forms.Label lblLenOrDec;
        private System.Windows.Forms.TextBox tbType;
        private System.Windows.Forms.Label lblType;
        private System.Windows.Forms.ComboBox cbOptFld;
        private System.Windows.Forms.Label lblOptFld;
        private System.Windows.Forms.Button btnProcess;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.TextBox txtValue;
        private System.Windows.Forms.Label lblNewLength;
    }
}
